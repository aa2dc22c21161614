using System;

namespace Horizon.Controls.Chart
{
    /// <summary>
    /// Where the tick marks of an axis stand against its line.
    /// </summary>
    public enum AxisTickType
    {
        None,
        Inside,
        Outside,
        Cross,
    }

    /// <summary>
    /// Which ends of an axis' range stay as set; the others follow the data.
    /// </summary>
    [Flags]
    public enum AxisRangeMode
    {
        Auto = 0,
        FixedMinimum = 1,
        FixedMaximum = 2,
        Fixed = FixedMinimum | FixedMaximum,

        /// <summary>
        /// A window of FixedRange that ends at the latest value.
        /// </summary>
        FixedLatest = 4,
    }

    /// <summary>
    /// How a data series is drawn.
    /// </summary>
    public enum ChartType
    {
        Line,
    }
}
