/*
 * X axes that map values linearly to horizontal pixels and fit their range to the data.
 * UpdateRange leaves a Fixed axis alone. FixedLatest keeps a window FixedRange wide that ends at
 * the largest end value. Other modes take min and max from each series' first and last points,
 * keep any bound the mode flags as fixed, and then recompute tick units. Numeric axes read XValue,
 * while date axes convert X to an OLE Automation date, and each sets its matching default format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Horizon.Controls.Chart.AxisAlgorithms;

namespace Horizon.Controls.Chart
{
    /// <summary>
    /// X axis
    /// </summary>
    public abstract class XAxis : Axis
    {
        /// <summary>
        /// Created lazily by Algorithm as a LinearAlgorithm.
        /// </summary>
        private IAxisAlgorithm algorithm;

        /// <summary>
        /// Check if the given axis isXAxis
        /// </summary>
        /// <param name="axis">Axis to test</param>
        /// <returns></returns>
        public static bool IsKindOf(Axis axis)
        {
            // True only for instances of classes derived from XAxis; a null axis throws
            // NullReferenceException.
            return axis.GetType().IsSubclassOf(typeof(XAxis));
        }

        /// <summary>
        /// Calclate pixel position from the value given
        /// </summary>
        /// <param name="value">Given value</param>
        /// <returns></returns>
        public override double ToPixel(double value)
        {
            // Example: minimum 0, maximum 100, PixelLength 400, value 25 gives fraction 0.25 and
            // 100 pixels; a zero span gives null and so NaN.
            var result = Algorithm.Calculate(value, Minimum, Maximum);
            if (result != null && !double.IsNaN((double)result))
            {
                return this.PixelLength * (double)result;
            }
            return double.NaN;
        }

        /// <summary>
        /// Calculate value from the pixel position given
        /// </summary>
        /// <param name="pixel">Given pixel</param>
        /// <returns></returns>
        public override double FromPixel(double pixel)
        {
            // Inverse of ToPixel: pixel 100 of 400 gives 0.25, so with range 0 to 100 the value is
            // 25.
            var result = Algorithm.Calculate(pixel, 0, this.PixelLength);
            if (result != null && !double.IsNaN((double)result))
            {
                return Minimum + (Maximum - Minimum) * (double)result;
            }
            return double.NaN;
        }

        public override double ToDouble(IDataPoint pt)
        {
            // A null point gives NaN, which the range code below skips.
            return (pt == null) ? double.NaN : pt.XValue;
        }

        protected IAxisAlgorithm Algorithm
        {
            get { if (algorithm == null) { algorithm = new LinearAlgorithm(); } return algorithm; }
        }

        /// <summary>
        /// Update maximum and minimum value of the axis
        /// </summary>
        /// <param name="dataSeries">Query collection</param>
        public override void UpdateRange(ICollection<DataSeries> dataSeries)
        {
            double min = double.NaN; ;
            double max = double.NaN;

            // A Fixed axis keeps its bounds and its tick units unchanged.
            if (RangeMode == AxisRangeMode.Fixed)
            {
                return;
            }

            if (RangeMode == AxisRangeMode.FixedLatest)
            {
                // Example: FixedRange 60 and largest end value 1000 give maximum 1000 and minimum
                // 940; with no data the window is 0 to FixedRange.
                CalculateRange(dataSeries, out min, out max);
                Maximum = double.IsNaN(max) ? FixedRange : max;
                Minimum = Maximum - FixedRange;
            }
            else
            {
                CalculateRange(dataSeries, out min, out max);

                // Modes are tested as flags here, so a mode carrying FixedMaximum keeps its
                // maximum; with no data the free bounds default to 0 and 1.
                if (!RangeMode.HasFlag(AxisRangeMode.FixedMaximum))
                {
                    Maximum = double.IsNaN(max) ? 1 : max;
                }
                if (!RangeMode.HasFlag(AxisRangeMode.FixedMinimum))
                {
                    Minimum = double.IsNaN(min) ? 0 : min;
                }
            }

            // Tick units follow the new span, so they must be recomputed after both bounds are
            // set.
            Tick.CalculateUnit((Maximum - Minimum), ref majorUnit, ref minorUnit);
            System.Diagnostics.Trace.WriteLine(string.Format("Maxmum={0}, Minimun={1}, Range ={2}, Major={3}, Minor={4}",
                Maximum, Minimum, (Maximum - Minimum), majorUnit, minorUnit));
        }

        /// <summary>
        /// Reads only the first and last point of each series, so the result is the full extent
        /// only when each series is ordered by X: series 5..20 and 10..30 give 5 and 30.
        /// </summary>
        protected void CalculateRange(ICollection<DataSeries> dataSeries, out double min, out double max)
        {
            min = double.NaN;
            max = double.NaN;

            double value;
            foreach (var it in dataSeries)
            {
                // A null Points makes the comparison false, so such series are skipped like empty
                // ones.
                if (it.Points?.Count > 0)
                {
                    value = ToDouble(it.Points.LastOrDefault());
                    if (!double.IsNaN(value))
                    {
                        if (double.IsNaN(max) || max < value)
                        {
                            max = value;
                        }

                        if (double.IsNaN(min) || min > value)
                        {
                            min = value;
                        }
                    }

                    value = ToDouble(it.Points.FirstOrDefault());
                    if (!double.IsNaN(value))
                    {
                        if (double.IsNaN(max) || max < value)
                        {
                            max = value;
                        }

                        if (double.IsNaN(min) || min > value)
                        {
                            min = value;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Numeric X axis
    /// </summary>
    public class NumericXAxis<TValue> : XAxis
    {
        public NumericXAxis()
        {
            Format = new Horizon.Controls.Chart.Models.DataFormats.NumericFormat();
        }

        /// <summary>
        /// Calclate pixel position from the value given
        /// </summary>
        /// <param name="value">Given value</param>
        /// <returns></returns>
        public override double ToPixel(double value)
        {
            var result = Algorithm.Calculate(value, Minimum, Maximum);
            if (result != null && !double.IsNaN((double)result))
            {
                return this.PixelLength * (double)result;
            }
            return double.NaN;
        }

        /// <summary>
        /// Calculate value from the pixel position given
        /// </summary>
        /// <param name="pixel">Given pixel</param>
        /// <returns></returns>
        public override double FromPixel(double pixel)
        {
            var result = Algorithm.Calculate(pixel, 0, this.PixelLength);
            if (result != null && !double.IsNaN((double)result))
            {
                return Minimum + (Maximum - Minimum) * (double)result;
            }
            return double.NaN;
        }

        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new NumericXAxis<TValue>();
        }
    }

    /// <summary>
    /// Date X axis
    /// </summary>
    public class DateTimeXAxis : XAxis
    {
        public DateTimeXAxis()
        {
            Format = new Horizon.Controls.Chart.Models.DataFormats.DateTimeFormat();
        }

        public override double ToDouble(IDataPoint pt)
        {
            if (pt == null) { return double.NaN; }
            // X must convert to DateTime; OLE Automation dates count days, so one hour spans 1/24
            // on this axis.
            return Convert.ToDateTime(pt.X).ToOADate();
        }

        public DateTime ToDateTime(double value)
        {
            return DateTime.FromOADate(value);
        }

        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new DateTimeXAxis();
        }
    }
}
