namespace Horizon.Controls.Chart
{
    /// <summary>
    /// Turns an axis or series value into its text.
    /// </summary>
    public interface IDataFormat
    {
        string Format(string parameter, double value);

        /// <summary>
        /// refValue is the axis' major step, which may choose the pattern when parameter is null.
        /// </summary>
        string Format(string parameter, double value, double refValue);
    }
}
