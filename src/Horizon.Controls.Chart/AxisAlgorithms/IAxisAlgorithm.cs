namespace Horizon.Controls.Chart.AxisAlgorithms
{
    /// <summary>
    /// Maps a value in minimum..maximum to a fraction, 0 at minimum and 1 at maximum; null when it
    /// cannot.
    /// </summary>
    public interface IAxisAlgorithm
    {
        double? Calculate(double value, double minimum, double maximum);
    }
}
