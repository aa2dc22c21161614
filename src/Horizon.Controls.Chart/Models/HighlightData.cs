using System.Collections.Generic;
using System.Text;
using Horizon.Common.MVVM;

namespace Horizon.Controls.Chart.Models
{
    /// <summary>
    /// Data to display highlight information.
    /// Usage:
    ///   <Setter Value="{Binding Model.Highlight}" Property="Chart.Tootip" />
    /// or
    ///   <Setter Value="{Binding Model.Highlight}" Property="ChartHighlight.Tootip" />
    /// </summary>
    public class HighlightData : ObservableObject
    {
        private string x = string.Empty;

        /// <summary>
        /// X coordinate, usually representing as time.
        /// </summary>
        public string X
        {
            get { return x; }
            set { SetProperty(ref x, value, () => this.X); }
        }

        private IList<HighlightPoint> points;

        /// <summary>
        /// List of highlight points.
        /// </summary>
        /// <value>
        /// The points.
        /// </value>
        public IList<HighlightPoint> Points
        {
            get { return points; }
            set { SetProperty(ref points, value, () => this.Points); }
        }

        /// <summary>
        /// Gives only X while Points is null, which is its initial value.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(X))
            {
                builder.AppendLine(X);
            }

            foreach (var pt in Points ?? new List<HighlightPoint>())
            {
                // One line per series in the form "Label: value".
                builder.AppendLine($"{pt.SeriesName}: {pt.Y}");
            }

            return builder.ToString();
        }
    }
}
