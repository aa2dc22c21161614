/*
 * Maps a value to its fraction of the span from minimum to maximum, or null when that span is
 * zero.
 */
namespace Horizon.Controls.Chart.AxisAlgorithms
{
    public class LinearAlgorithm : IAxisAlgorithm
    {
        public double? Calculate(double value, double minimum, double maximum)
        {
            double range = maximum - minimum;
            if (range == 0) { return null; }
            return (value - minimum) / range;
        }
    }
}
