/*
 * Maps a Performance's Level to its localized title text from the resource strings, for one-way
 * display. A null input gives null, and a level outside the four cases gives an empty string.
 */
using Horizon.Agent.Performance;
using Horizon.PerformanceTracker.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Horizon.PerformanceTracker.Converters {
    [ValueConversion(typeof(Performance), typeof(string))]
    public class ConvertPerformanceToTitle : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var performance = value as Performance;
            if (performance == null) { return null; }

            var title = string.Empty;
            // Good is shown as the "Good" text from Performance_Level_Good.
            switch (performance.Level) {
                case PerformanceLevel.Unknown:
                    title = Resources.Performance_Level_Unknown;
                    break;
                case PerformanceLevel.Good:
                    title = Resources.Performance_Level_Good;
                    break;
                case PerformanceLevel.Warning:
                    title = Resources.Performance_Level_Warning;
                    break;
                case PerformanceLevel.Error:
                    title = Resources.Performance_Level_Error;
                    break;
            }

            return title;
        }

        /// <summary>
        /// Only display is supported, so converting back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
