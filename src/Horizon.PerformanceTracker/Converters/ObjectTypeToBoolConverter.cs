/*
 * Tells a binding whether the bound object's runtime type is exactly the Type passed as converter
 * parameter. Converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Horizon.PerformanceTracker.Converters
{
    /// <summary>
    /// Convert object type to bool
    /// </summary>
    [ValueConversion(typeof(object), typeof(bool))]
    public class ObjectTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Only an exact match gives true, so a subclass instance gives false. A null value
            // with a null or non-Type parameter compares null to null and gives true.
            return value?.GetType() == (parameter as Type);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException();
        }
    }
}
