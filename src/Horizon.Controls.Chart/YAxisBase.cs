/*
 * Y axes that read YValue and fit their range to the visible series assigned to them. They map
 * values to vertical pixels with larger values nearer the top. UpdateRange gets padded bounds from
 * CalculateRange, sets the bounds the range mode leaves free, and recomputes tick units. The
 * generic subclass supplies the algorithm, created on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Horizon.Controls.Chart.AxisAlgorithms;

namespace Horizon.Controls.Chart
{
    public abstract class YAxis : Axis
    {
        public YAxis()
        {
            Format = new Horizon.Controls.Chart.Models.DataFormats.NumericFormat();
        }

        /// <summary>
        /// Check if the given axis is YAxis
        /// </summary>
        /// <param name="axis">Axis to test</param>
        /// <returns></returns>
        public static bool IsKindOf(Axis axis)
        {
            return axis.GetType().IsSubclassOf(typeof(YAxis));
        }

        public override double ToDouble(IDataPoint pt)
        {
            return (pt == null) ? double.NaN : pt.YValue;
        }

        public override void UpdateRange(ICollection<DataSeries> dataSeries)
        {
            if (RangeMode == AxisRangeMode.Fixed)
            {
                return;
            }

            // Both bounds start at 0 rather than NaN, so zero always lies inside the result:
            // values 5..10 give min 0 and max 10 before padding.
            double max = 0, min = 0;
            CalculateRange(dataSeries, ref max, ref min);

            // Modes are compared by equality here, not as flags; any mode other than Fixed,
            // FixedMinimum or FixedMaximum sets both bounds.
            if (RangeMode == AxisRangeMode.FixedMinimum)
            {
                Maximum = max;
                // A 0..0 range has zero span, where the algorithm returns null and pixels become
                // NaN, so one bound is moved away from zero.
                if (Maximum == 0 && Minimum == 0) { Maximum = 1; }
            }
            else if (RangeMode == AxisRangeMode.FixedMaximum)
            {
                Minimum = min;
                if (Maximum == 0 && Minimum == 0) { Minimum = -1; }
            }
            else
            {
                Maximum = max;
                Minimum = min;
                if (Maximum == 0 && Minimum == 0) { Maximum = 1; }
            }

            Tick.CalculateUnit((Maximum - Minimum), ref majorUnit, ref minorUnit);
            System.Diagnostics.Trace.WriteLine(string.Format("Maxmum={0}, Minimun={1}, Range ={2}, Major={3}, Minor={4}",
                Maximum, Minimum, (Maximum - Minimum), majorUnit, minorUnit));
        }

        private void CalculateRange(ICollection<DataSeries> dataSeries, ref double max, ref double min)
        {
            foreach (var it in dataSeries)
            {
                // Only visible series that resolve to this axis as their Y axis count.
                if (this.Equals(it.YAxis) && it.Visible)
                {
                    if (it.Points?.Count > 0)
                    {
                        foreach (var pt in it.Points)
                        {
                            var value = ToDouble(pt);
                            if (!double.IsNaN(value))
                            {
                                if (double.IsNaN(max) || (value > max))
                                {
                                    max = value;
                                }

                                if (double.IsNaN(min) || (value < min))
                                {
                                    min = value;
                                }
                            }
                        }
                    }
                }
            }

            // To prevent that raw data display exactly on the boundary of axis, extend range
            if (max == min)
            {
                max = max * 1.05;
                min = min * 0.95;
            }

            var range = max - min;
            // Pads each nonzero bound outward by 5% of the span but never across zero. For
            // example, -4..10 gives span 14, maximum 10.7 and minimum -4.7; a bound at 0 stays 0.
            if (max > 0)
            {
                max = max + range * 0.05;
            }
            else if (max < 0)
            {
                max = Math.Min(max + range * 0.05, 0.0);
            }

            if (min > 0)
            {
                min = Math.Max(min - range * 0.05, 0.0);
            }
            else if (min < 0)
            {
                min = min - range * 0.05;
            }

            System.Diagnostics.Trace.WriteLine(string.Format("max={0}, min={1}", max, min));
        }
    }

    public class YAxis<TAlgorithm> : YAxis where TAlgorithm : IAxisAlgorithm, new()
    {
        private TAlgorithm algorithm;

        /// <summary>
        /// The new() constraint lets the algorithm be created on first use.
        /// </summary>
        protected IAxisAlgorithm Algorithm
        {
            get { if (algorithm == null) { algorithm = new TAlgorithm(); } return algorithm; }
        }

        /// <summary>
        /// Calculate value from the pixel position given
        /// </summary>
        /// <param name="pixel">Given pixel</param>
        /// <returns></returns>
        public override double FromPixel(double pixel)
        {
            // Pixel 0 is the top, so the pixel is flipped first: length 200 and pixel 50 give
            // 150/200 = 0.75, that is, minimum plus 75% of the span.
            var result = Algorithm.Calculate(this.PixelLength - pixel, 0, this.PixelLength);
            if (result != null)
            {
                return Minimum + (Maximum - Minimum) * (double)result;
            }
            return double.NaN;
        }

        /// <summary>
        /// Calclate pixel position from the value given
        /// </summary>
        /// <param name="value">Given value</param>
        /// <returns></returns>
        public override double ToPixel(double value)
        {
            var result = Algorithm.Calculate(value, Minimum, Maximum);
            if (result != null)
            {
                // Flips the fraction so larger values sit higher: range 0 to 10, length 200, value
                // 2.5 gives 0.25 and pixel 150.
                return this.PixelLength * ((double)(1 - result));
            }
            return double.NaN;
        }

        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new YAxis<TAlgorithm>();
        }
    }

    /// <summary>
    /// Linear Y axis
    /// </summary>
    public class LinearYAxis : YAxis<LinearAlgorithm>
    { }
}
