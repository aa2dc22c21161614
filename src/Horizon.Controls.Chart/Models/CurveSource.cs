namespace Horizon.Controls.Chart.Models
{
    /// <summary>
    /// Data source
    /// </summary>
    internal class CurveSource
    {
        /// <summary>
        /// Data series
        /// </summary>
        public DataSeries DataSeries { get; set; }

        /// <summary>
        /// Chart type
        /// </summary>
        public ChartType ChartType { get { return DataSeries.ChartType; } }
    }
}
