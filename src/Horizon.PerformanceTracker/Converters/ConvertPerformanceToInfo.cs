/*
 * Turns the flags set in a Performance's Item into one comma-separated line of localized labels,
 * such as "bandwidth label, round-trip label" when Bandwidth and RoundTrip are set. GetItemInfo
 * supplies each label. A null input returns null, and ConvertBack throws.
 */
using Horizon.Agent.Performance;
using Horizon.PerformanceTracker.Properties;
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace Horizon.PerformanceTracker.Converters {
    [ValueConversion(typeof(Performance), typeof(string))]
    public class ConvertPerformanceToInfo : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            var performance = value as Performance;
            if (performance == null) { return null; }

            var builder = new StringBuilder();
            // Labels come out in the order Enum.GetValues gives, so the text order follows the
            // enum values and not the order the flags were set.
            foreach (PerformanceItem item in Enum.GetValues(typeof(PerformanceItem))) {
                // None is never listed, since every value has its flag.
                if (item == PerformanceItem.None) { continue; }

                if (performance.Item.HasFlag(item)) {
                    builder.Append(GetItemInfo(item) + ", ");
                }
            }

            // This strips the last ", " separator. The length check keeps Remove from throwing
            // when no flag matched, and in that case an empty string is returned.
            if (builder.Length >= 2) {
                builder.Remove(builder.Length - 2, 2);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Flag values other than the three listed get an empty label.
        /// </summary>
        private string GetItemInfo(PerformanceItem item) {
            switch (item) {
                case PerformanceItem.Bandwidth: return Resources.Performance_Item_EstimatedBandwidth;
                case PerformanceItem.PacketLoss: return Resources.Performance_Item_PacketLoss;
                case PerformanceItem.RoundTrip: return Resources.Performance_Item_RoundTrip;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
