using System;
using System.Globalization;
using System.Windows.Data;
using Horizon.Controls.Chart;
using Horizon.PerformanceTracker.Properties;

namespace Horizon.PerformanceTracker.Converters
{
    /// <summary>
    /// Shows a bit rate in the unit that Throughput picks for it, for example 1500000 as "1.5 Mbps",
    /// on chart axes and in bindings.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class ThroughputFormat : IDataFormat, IValueConverter
    {
        public string Format(string parameter, double value)
        {
            var unit = Throughput.GetBestUnit(value);
            return string.Format("{0:0.##} {1}", Throughput.Convert(value, unit), unit);
        }

        public string Format(string parameter, double value, double refValue)
        {
            return Format(parameter, value);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double rate ? Format(null, rate) : Resources.NotAvailable;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
