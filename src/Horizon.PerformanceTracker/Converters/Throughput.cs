/*
 * Helpers that scale a bits-per-second value by powers of 1000 through the Unit ladder, from bps
 * to Tbps.
 */
using System;

namespace Horizon.PerformanceTracker.Converters {
    public class Throughput {
        public enum Unit {
            Auto = -1,
            bps,
            Kbps,
            Mbps,
            Gbps,
            Tbps
        }

        internal static Unit GetBestUnit(double value) {
            var currentUnit = Unit.bps;
            // Rounding before the compare lets 999.6 bps count as 1000, so it moves up to Kbps.
            // For example, 1,500,000 becomes 1500 and then 1.5, which gives Mbps.
            while(Math.Round(value) >= 1000) {
                value = value / 1000;
                currentUnit += 1;
            }
            return currentUnit;
        }

        internal static double Convert(double value, Unit toUnit) {
            // The unit's ordinal is the number of 1000 steps, so 1,500,000 converted to Mbps (2)
            // gives 1,500,000 × 0.001² = 1.5.
            return value * Math.Pow(0.001, (int)toUnit);
        }
    }
}
