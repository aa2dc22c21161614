/*
 * Computes tick spacing and tick positions for one axis. CalculateUnit picks major and minor steps
 * from a value span. CalculateTicks walks from the first multiple of a step at or above the axis
 * minimum up to its maximum, mapping each value to a pixel and, if asked, to text through the
 * axis.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Horizon.Controls.Chart.Models
{
    internal class ChartTick
    {
        public Axis Axis { get; private set; }

        public ChartTick(Axis axis)
        {
            this.Axis = axis;
        }

        /// <summary>
        /// Example: range 30 gives log 1.477, integer part 1, mantissa 3.0, so the step is 0.5 and
        /// 0.1 scaled by 10, which is 5 and 1.
        /// </summary>
        public void CalculateUnit(double range, ref double major, ref double minor)
        {
            // rougy 10 to 1
            double log10x = Math.Log(range) / Math.Log(10);
            // For negative logs, 1 is subtracted before truncating, so the mantissa stays at 1 or
            // more: range 0.3 gives log -0.523, integer part -1, mantissa 3.
            int intlog10x = (int)(log10x < 0 ? log10x - 1 : log10x);
            major = Math.Pow(10, (log10x - intlog10x));
            if (major <= 2.5)
            {
                major = 0.2; minor = 0.05;
            }
            else if (major <= 5)
            {
                major = 0.5; minor = 0.1;
            }
            else if (major <= 7.5)
            {
                major = 1; minor = 0.2;
            }
            else
            {
                major = 2; minor = 0.5;
            }

            major = major * Math.Pow(10, intlog10x);
            minor = minor * Math.Pow(10, intlog10x);
        }

        public AxisTick[] CalculateTicks(double unit, bool withText)
        {
            // A step of zero or less would never advance the loop, so null is returned.
            if (unit <= 0) { return null; }

            List<AxisTick> ticks = new List<AxisTick>();

            // Rounds up to the first multiple at or above the minimum: minimum 3, unit 2 gives 4.
            var value = Math.Ceiling(this.Axis.Minimum / unit) * unit;
            if (value < this.Axis.Minimum) { value += unit; }

            double pixel;
            while (value <= this.Axis.Maximum)
            {
                pixel = this.Axis.ToPixel(value);
                // Values whose pixel is NaN, for instance on a zero-span axis, get no tick.
                if (!double.IsNaN(pixel))
                {
                    ticks.Add(new AxisTick(value, pixel, withText ? this.Axis.ToText(value) : null));
                }
                value += unit;
            }

            return ticks.ToArray();
        }
    }
}
