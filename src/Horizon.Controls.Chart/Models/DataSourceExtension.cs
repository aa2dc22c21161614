using System;
using System.Collections.Generic;
using System.Linq;

namespace Horizon.Controls.Chart.Models
{
    internal static class DataSourceExtension
    {
        /// <summary>
        /// Axis values within 1e-8 of each other count as equal, so tiny floating error still finds
        /// an exact point.
        /// </summary>
        static double DELTA = 0.00000001;

        /// <summary>
        /// Search data point for the 'value' in the series.
        /// If not found, then return the nearest point.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TT"></typeparam>
        /// <param name="items"></param>
        /// <param name="value"></param>
        /// <param name="compare"></param>
        /// <returns></returns>
        internal static int BinarySearch<T, TT>(this IList<T> list, TT value, Func<T, TT, int> comparer)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            // Requires the list to be ascending under the comparer; an empty list gives hi -1,
            // skips the loop and returns ~0.
            int lo = 0;
            var hi = list.Count - 1;
            while (lo <= hi)
            {
                // Adding half the difference to lo keeps the midpoint from overflowing the way lo
                // + hi could.
                var i = lo + ((hi - lo) >> 1);
                var order = comparer(list[i], value);
                if (order == 0)
                {
                    return i;
                }

                if (order < 0)
                {
                    lo = i + 1;
                }
                else
                {
                    hi = i - 1;
                }
            }

            // Complement of the first index whose element is greater: searching 4 in [1, 3, 5]
            // returns ~2, which is -3.
            return ~lo;
        }

        internal static T BinarySearch<T>(this IList<T> points, double value, Axis xAxis, bool allowOutside)
            where T : IDataPoint
        {
            var index = points.BinarySearch(value, (p, v) =>
            {
                var pvalue = xAxis.ToDouble(p);
                if (Math.Abs(pvalue - v) <= DELTA)
                {
                    return 0;
                }
                else if (pvalue < v)
                {
                    return -1;
                }
                return 1;
            });

            var result = default(T);
            if (index >= 0)
            {
                result = points.ElementAt(index);
            }
            else
            {
                // convert to insert point
                index = ~index;

                // Index 0 means the value lies before the first point; without allowOutside the
                // result is default(T), null for reference types.
                if (index == 0) // the left outside
                {
                    result = allowOutside ? points.First() : default(T);
                }
                else if (index >= points.Count) // the right outside
                {
                    result = allowOutside ? points.Last() : default(T);
                }
                else
                {
                    //  Check which point is the nearest. Note that index is the inner insert point
                    if (Math.Abs(xAxis.ToDouble(points.ElementAt(index - 1)) - value) <= Math.Abs(xAxis.ToDouble(points.ElementAt(index)) - value))
                    {
                        // Ties go to the left neighbour: points at 2 and 4 with value 3 give the
                        // point at 2.
                        result = points.ElementAt(index - 1);
                    }
                    else
                    {
                        result = points.ElementAt(index);
                    }
                }
            }

            return result;
        }
    }
}
