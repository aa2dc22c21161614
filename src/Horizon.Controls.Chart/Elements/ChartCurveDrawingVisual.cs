using System.Linq;
using System.Windows;
using System.Windows.Media;
using Horizon.Controls.Chart.Models;

namespace Horizon.Controls.Chart.Elements
{
    /// <summary>
    /// Draws one data series as a line through its pixel points.
    /// </summary>
    internal class ChartCurveDrawingVisual : DrawingVisual
    {
        public DataSeries DataSeries { get; set; }

        /// <summary>
        /// RenderOpen replaces the previous drawing; a hidden series leaves it empty.
        /// </summary>
        internal void Draw()
        {
            using (DrawingContext dc = this.RenderOpen())
            {
                var series = this.DataSeries;
                if (series == null || !series.Visible)
                {
                    return;
                }

                var points = series.GetPixelPoints().Where(p => !double.IsNaN(p.X) && !double.IsNaN(p.Y)).ToList();
                if (points.Count == 0)
                {
                    return;
                }

                var geometry = new StreamGeometry();
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    ctx.BeginFigure(points[0], true, false);
                    ctx.PolyLineTo(points.Skip(1).ToList(), true, true);
                }
                geometry.Freeze();
                dc.DrawGeometry(series.Fill, series.Pen, geometry);
            }
        }
    }

    /// <summary>
    /// The element of the chart's curve list that hosts the drawing of the series of its
    /// CurveSource (its DataContext).
    /// </summary>
    public class ChartCurve : FrameworkElement
    {
        private readonly ChartCurveDrawingVisual visual = new ChartCurveDrawingVisual();

        public ChartCurve()
        {
            this.AddVisualChild(this.visual);
            this.DataContextChanged += (s, e) =>
            {
                this.visual.DataSeries = (e.NewValue as CurveSource)?.DataSeries;
                this.visual.Draw();
            };
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.visual;
        }
    }
}
