namespace Horizon.Controls.Chart.Models.DataFormats
{
    /// <summary>
    /// Numeric class
    /// </summary>
    public class NumericFormat : IDataFormat
    {
        /// <summary>
        /// Format Text
        /// </summary>
        /// <param name="point">data point to format</param>
        /// <returns>formatted value</returns>
        public string Format(string parameter, double value)
        {
            // Null uses three significant digits, so 1234.5 shows as 1.23E+03.
            return value.ToString(parameter ?? "G3");
        }

        public string Format(string parameter, double value, double refValue)
        {
            return Format(parameter, value);
        }
    }
}
