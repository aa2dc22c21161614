namespace Horizon.Controls.Chart.Elements
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Class ChartAxisDrawingVisual.
    /// Implements the <see cref="System.Windows.Media.DrawingVisual" />
    /// </summary>
    /// <seealso cref="System.Windows.Media.DrawingVisual" />
    internal class ChartAxisDrawingVisual : DrawingVisual
    {
        // Detail parameter
        private static Dictionary<AxisTickType, Point> tickFactors = new Dictionary<AxisTickType, Point>()
        {
            { AxisTickType.None, new Point(0, 0) },
            { AxisTickType.Inside, new Point(0, -1) },
            { AxisTickType.Outside, new Point(0, 1) },
            { AxisTickType.Cross, new Point(0.5, -0.5) },
        };

        // Format parameter
        private Orientation orientation;
        /// <summary>
        /// Width is the horizontal gap used for vertical axes; Height is the vertical gap used for
        /// horizontal axes.
        /// </summary>
        private Size margin = new Size(6, 2);

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartAxisDrawingVisual"/> class.
        /// </summary>
        /// <param name="orientation">The orientation.</param>
        public ChartAxisDrawingVisual(Orientation orientation)
        {
            this.orientation = orientation;
            // Starting size until the first Draw measures the labels.
            this.ActualHeight = 5;
            this.ActualWidth = 5;
        }

        /// <summary>
        /// Gets or sets the actual width.
        /// </summary>
        /// <value>The actual width.</value>
        public double ActualWidth { get; set; }

        /// <summary>
        /// Gets or sets the actual height.
        /// </summary>
        /// <value>The actual height.</value>
        public double ActualHeight { get; set; }

        /// <summary>
        /// Gets the chart axis.
        /// </summary>
        /// <value>The chart axis.</value>
        private ChartAxis ChartAxis { get => this.Parent as ChartAxis; }

        /// <summary>
        /// Gets the axis.
        /// </summary>
        /// <value>The axis.</value>
        private Axis Axis { get => this.ChartAxis?.Axis; }

        /// <summary>
        /// Draws the ticks.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="axis">The axis.</param>
        protected void DrawTicks(DrawingContext drawingContext, Axis axis)
        {
            if (axis == null)
                return;

            if (this.orientation == Orientation.Horizontal)
                drawingContext.DrawLine(axis.Pen, new Point(0, 0), new Point(axis.PixelLength, 0));
            else
                drawingContext.DrawLine(axis.Pen, new Point(ChartAxis.ActualWidth, 0), new Point(
                    ChartAxis.ActualWidth, axis.PixelLength));

            AxisTick[] majorTicks = null;

            if (axis.IsShowTicks)
            {
                majorTicks = axis.GetMajorTicks();

                // Labels are measured and drawn before any tick so that ActualWidth, which
                // vertical ticks use as their anchor, already holds the label width plus margin.
                DrawLabels(drawingContext, majorTicks, new Typeface(axis.FontFamily, axis.FontStyle, axis.FontWeight, axis.FontStretch),
                    axis.FontSize, axis.Brush);

                if (axis.MajorTick != AxisTickType.None)
                    DrawTicks(drawingContext, majorTicks, axis.MajorTick, axis.Pen, 4);

                if (axis.MinorTick != AxisTickType.None)
                    DrawTicks(drawingContext, axis.GetMinorTicks(), axis.MinorTick, axis.Pen, 2);
            }
        }

        /// <summary>
        /// Draws the ticks.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="ticks">The ticks.</param>
        /// <param name="tickType">Type of the tick.</param>
        /// <param name="tickPen">The tick pen.</param>
        /// <param name="tickLength">Length of the tick.</param>
        private void DrawTicks(DrawingContext drawingContext, AxisTick[] ticks, AxisTickType tickType, Pen tickPen, double tickLength)
        {
            if (tickType == AxisTickType.None || ticks == null)
                return;

            // Throws KeyNotFoundException for any AxisTickType value not in tickFactors; callers
            // already return on None.
            var tickFactor = tickFactors[tickType];

            if (this.orientation == Orientation.Horizontal)
            {
                // Keeps the strip at least 4 units tall (2 * margin.Height) so ticks still get
                // room when labels are very short.
                if (this.ActualHeight < margin.Height * 2)
                    this.ActualHeight = margin.Height * 2;

                // Each tick runs from length*X to length*Y below the axis line at y=0. For a major
                // Cross tick of length 4 that is y=2 to y=-2; Inside draws upward from 0 to -4.
                foreach (var tick in ticks)
                    drawingContext.DrawLine(tickPen, new Point(tick.Pixel, tickLength * tickFactor.X),
                        new Point(tick.Pixel, tickLength * tickFactor.Y));
            }
            else
            {
                // Keeps the strip at least 12 units wide (2 * margin.Width) so ticks still get
                // room when labels are narrow.
                if (this.ActualWidth < margin.Width * 2)
                    this.ActualWidth = margin.Width * 2;

                // Vertical ticks are measured leftward from ActualWidth, so Outside (factor 1)
                // extends into the label area. With length 4 and Cross, lines run from
                // ActualWidth-2 to ActualWidth+2.
                foreach (var tick in ticks)
                    drawingContext.DrawLine(tickPen, new Point(this.ActualWidth - tickLength * tickFactor.X, tick.Pixel),
                        new Point(this.ActualWidth - tickLength * tickFactor.Y, tick.Pixel));
            }
        }

        /// <summary>
        /// Draws the labels.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="ticks">The ticks.</param>
        /// <param name="typeface">The typeface.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="foreground">The foreground.</param>
        private void DrawLabels(DrawingContext drawingContext, AxisTick[] ticks, Typeface typeface, double fontSize, Brush foreground)
        {
            if (ticks == null)
            {
                // With no major ticks the strip collapses to zero, so the later minimum in
                // DrawTicks never runs for these.
                ActualHeight = 0;
                ActualWidth = 0;
                return;
            }

            var labels = CalculateLabels(ticks, typeface, fontSize, foreground);

            if (labels == null)
                return;

            if (this.orientation == Orientation.Horizontal)
                foreach (var label in labels)
                    drawingContext.DrawText(label.Text, new Point(label.X, label.Y));
            else
            {
                // Labels are placed right-aligned: X stores each text width, so right - X puts
                // every label's right edge at margin.Width before the axis line.
                var right = this.ActualWidth - margin.Width;
                foreach (var label in labels)
                    drawingContext.DrawText(label.Text, new Point(right - label.X, label.Y));
            }
        }

        /// <summary>
        /// Calculates the labels.
        /// </summary>
        /// <param name="ticks">The ticks.</param>
        /// <param name="typeface">The typeface.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="foreground">The foreground.</param>
        private IList<Label> CalculateLabels(AxisTick[] ticks, Typeface typeface, double fontSize, Brush foreground)
        {
            if (ticks == null)
                return null;

            var labels = new List<Label>();
            double labelWidth = 0;

            if (this.orientation == Orientation.Horizontal)
            {
                foreach (var tick in ticks)
                {
                    var text = new FormattedText(tick.Text, CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, typeface, fontSize, foreground);

                    labels.Add(new Label()
                    {
                        X = tick.Pixel - text.Width * 0.5,
                        Y = this.margin.Height,
                        Text = text
                    });

                    // For a horizontal axis, labelWidth holds the tallest text height, since
                    // height sets the strip size.
                    if (labelWidth < text.Height)
                        labelWidth = text.Height;
                }

                // Strip height is the tallest label plus the top gap; for text 14 high that gives
                // 16.
                ActualHeight = labelWidth + margin.Height;
            }
            else
            {
                foreach (var tick in ticks)
                {
                    var text = new FormattedText(tick.Text, CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, typeface, fontSize, foreground);

                    labels.Add(new Label()
                    {
                        X = text.Width,
                        Y = tick.Pixel - text.Height * 0.5,
                        Text = text
                    });

                    if (labelWidth < text.Width)
                        labelWidth = text.Width;
                }

                // Strip width is the widest label plus the gap before the axis line; for text 30
                // wide that gives 36.
                this.ActualWidth = labelWidth + this.margin.Width;
            }

            return labels;
        }

        /// <summary>
        /// Draws this instance.
        /// </summary>
        internal void Draw()
        {
            // RenderOpen replaces the previous drawing, so each Draw fully redraws the axis.
            this.Children.Clear();

            using (DrawingContext dc = this.RenderOpen())
            {
                var axis = this.Axis;

                // Returning inside the using still closes the context, leaving an empty drawing
                // when there is no parent axis.
                if (axis == null)
                    return;

                DrawTicks(dc, axis);
            }
        }

        /// <summary>
        /// The label data
        /// </summary>
        private struct Label
        {
            /// <summary>
            /// Gets or sets the x.
            /// </summary>
            /// <value>The x.</value>
            public double X { get; set; }

            /// <summary>
            /// Gets or sets the y.
            /// </summary>
            /// <value>The y.</value>
            public double Y { get; set; }

            /// <summary>
            /// Gets or sets the text.
            /// </summary>
            /// <value>The text.</value>
            public FormattedText Text { get; set; }
        }
    }
}
