/*
 * Binding converter that shows an element only when the bound value is a non-empty string; null,
 * empty or non-string values collapse it. Converting back is not supported and throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Horizon.Controls.Chart.Elements
{
    /// <summary>
    /// Convert from string to visibility
    /// </summary>
    [ValueConversion(typeof(string), typeof(Visibility))]
    class ConvertStringToVisibility : IValueConverter
    {
        public object Convert(object value,
            Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ?
                Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
