/*
 * Loads a named XAML resource dictionary from the Themes folder and installs it as the
 * application's sole merged dictionary.
 */
using System;
using System.Windows;

namespace Horizon.PerformanceTracker
{
    public static class ThemeManager
    {
        public static ResourceDictionary GetThemeResourceDictionary(string theme)
        {
            return theme == null ? null : Application.LoadComponent(new Uri(string.Format("/Themes/{0}.xaml", theme), UriKind.Relative)) as ResourceDictionary;
        }

        public static void ApplyTheme(this Application app, string theme)
        {
            ResourceDictionary resourceDictionary = GetThemeResourceDictionary(theme);
            // A null name or a resource that is not a dictionary leaves the existing resources
            // untouched.
            if (resourceDictionary != null)
            {
                app.Resources.MergedDictionaries.Clear();
                app.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

    }
}
