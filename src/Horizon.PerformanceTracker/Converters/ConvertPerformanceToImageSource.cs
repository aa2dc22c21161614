/*
 * Picks the tray icon for a Performance value in a WPF binding: Unknown and Good map to the plain
 * icon, and Warning and Error map to the "_on" icon. The chosen pack URI string goes to
 * ImageUtility.GetAppropriateImage, which builds the result. A null or non-Performance input
 * returns null. The binding can only run one way, because ConvertBack throws.
 */
using Horizon.Agent.Performance;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Horizon.PerformanceTracker.Converters {
    [ValueConversion(typeof(Performance), typeof(ImageSource))]
    public class ConvertPerformanceToImageSource : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var performance = value as Performance;
            if (performance == null) { return null; }

            // If Level matches none of the four cases, this empty path is what goes to
            // GetAppropriateImage.
            var path = string.Empty;
            // Unknown and Good share the plain icon, and Warning and Error share the "_on"
            // icon. Only the split between those two groups is visible.
            switch (performance.Level) {
                case PerformanceLevel.Unknown:
                    path = "pack://application:,,,/Horizon.PerformanceTracker;component/Resources/Horizon_Performance.ico";
                    break;
                case PerformanceLevel.Good:
                    path = "pack://application:,,,/Horizon.PerformanceTracker;component/Resources/Horizon_Performance.ico";
                    break;
                case PerformanceLevel.Warning:
                    path = "pack://application:,,,/Horizon.PerformanceTracker;component/Resources/Horizon_Performance_on.ico";
                    break;
                case PerformanceLevel.Error:
                    path = "pack://application:,,,/Horizon.PerformanceTracker;component/Resources/Horizon_Performance_on.ico";
                    break;
            }

            // Every branch only chooses a URI, and this single call turns it into the returned
            // image.
            return ImageUtility.GetAppropriateImage(path);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
