/*
 * Returns the runtime type of a bound object, or null for null, so bindings or triggers can react
 * to the concrete type. Converting back throws.
 */
using Horizon.Common.MVVM;
using Horizon.PerformanceTracker.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Horizon.PerformanceTracker.Converters
{
    /// <summary>
    /// ObjectToTypeConverter gets the runtime type of the bound object.
    /// </summary>
    [ValueConversion(typeof(object), typeof(Type))]
    public class ObjectToTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;

            // This is the exact runtime type, so a derived class yields its own type and not a
            // base type.
            return value.GetType();
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException();
        }
    }
}
