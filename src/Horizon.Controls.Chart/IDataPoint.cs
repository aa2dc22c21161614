namespace Horizon.Controls.Chart
{
    /// <summary>
    /// One point of a data series: its X and Y as given, and as doubles for the axes.
    /// </summary>
    public interface IDataPoint
    {
        object X { get; }
        object Y { get; }
        double XValue { get; }
        double YValue { get; }
    }
}
