/*
 * Hosts one ChartAxisDrawingVisual as its only visual child and sizes itself to that drawing's
 * ActualWidth and ActualHeight, whatever space it is offered. The drawing is built for a single
 * orientation, so an Orientation change swaps in a new drawing and asks for a new measure. Setting
 * Axis asks for a measure through its metadata.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Horizon.Controls.Chart.Elements
{
    /// <summary>
    /// The element that hosts the drawing of one axis; it takes its size from what the drawing
    /// measured.
    /// </summary>
    public class ChartAxis : FrameworkElement
    {
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register("Axis", typeof(Axis), typeof(ChartAxis),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ChartAxis),
            new FrameworkPropertyMetadata(Orientation.Horizontal, OnOrientationChanged));

        /// <summary>
        /// Replaced, never edited, when Orientation changes; it is always the element's one child.
        /// </summary>
        private ChartAxisDrawingVisual visual;

        public ChartAxis()
        {
            // No value can be set before the constructor runs, so Orientation still holds its
            // default, Horizontal, here; any later value arrives through OnOrientationChanged.
            this.visual = new ChartAxisDrawingVisual(this.Orientation);
            this.AddVisualChild(this.visual);
        }

        public Axis Axis
        {
            get { return (Axis)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// The drawing's orientation is fixed when it is made, so a new orientation takes a new one.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chartAxis = (ChartAxis)d;
            // The old drawing leaves before the new one joins, so the element never holds two
            // children while VisualChildrenCount reports one.
            chartAxis.RemoveVisualChild(chartAxis.visual);
            chartAxis.visual = new ChartAxisDrawingVisual((Orientation)e.NewValue);
            chartAxis.AddVisualChild(chartAxis.visual);
            chartAxis.InvalidateMeasure();
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// index is not checked, because the count above is always one.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return this.visual;
        }

        /// <summary>
        /// availableSize is ignored: the axis asks for exactly what its drawing measured.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(this.visual.ActualWidth, this.visual.ActualHeight);
        }
    }
}
