/*
 * Formats numbers as OLE Automation dates using a date format string. When no format is given, one
 * is picked from a reference span measured in days. A value or format that cannot be converted
 * yields "N/A".
 */
using System;

namespace Horizon.Controls.Chart.Models.DataFormats
{
    /// <summary>
    /// Date time class
    /// </summary>
    public class DateTimeFormat : IDataFormat
    {
        /// <summary>
        /// Format Text
        /// </summary>
        /// <param name="point">Point to format</param>
        /// <returns>Formatted value</returns>
        public string Format(string parameter, double value)
        {
            try
            {
                // FromOADate throws for values outside the date range, and ToString throws for a
                // bad format; both end in the catch below.
                var dt = DateTime.FromOADate(value);
                return dt.ToString(parameter);
            }
            catch
            {
                return "N/A";
            }
        }

        public string Format(string parameter, double value, double refValue)
        {
            if (parameter == null)
            {
                // Converts days to seconds: a span of 0.01 day is 864 seconds, which falls under
                // 3600 and selects "HH:mm:ss".
                refValue *= 86400;
                if (refValue < 1)
                {
                    parameter = "ss.fff";
                }
                else if (refValue < 60)
                {
                    parameter = "mm:ss";
                }
                else if (refValue < 3600)
                {
                    parameter = "HH:mm:ss";
                }
                else if (refValue < 86400)
                {
                    parameter = "MM/dd HH:mm:ss";
                }
                else
                {
                    parameter = "yyyy/MM/dd HH:mm:ss";
                }
            }
            return Format(parameter, value);
        }
    }
}
