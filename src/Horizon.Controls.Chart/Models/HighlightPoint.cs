using System.Windows.Media;

namespace Horizon.Controls.Chart.Models
{
    /// <summary>
    /// Point to show highlight
    /// </summary>
    public struct HighlightPoint
    {
        /// <summary>
        /// Series name, usually nt used.
        /// </summary>
        public string SeriesName { get; set; }

        /// <summary>
        /// X coordinate
        /// </summary>
        public string X { get; set; }

        /// <summary>
        /// Y coordinate
        /// </summary>
        public string Y { get; set; }

        /// <summary>
        /// Pen to draw line
        /// </summary>
        public Pen Pen { get; set; }
    }
}
