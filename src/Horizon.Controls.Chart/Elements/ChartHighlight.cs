/*
 * Draws a vertical cursor line at the data point nearest the mouse and shows a tooltip listing
 * each series' value at that X. Entering the panel enables the tooltip, each mouse move calls
 * UpdateHighlight, and a re-render while the mouse is inside repeats it for the current position.
 * UpdateHighlight asks the Chart for the nearest point and the matching points per series, fills
 * the shared highlightData, redraws the line through ChartHighlightDrawingVisual and opens the
 * tooltip. Leaving the panel closes the tooltip and clears the line.
 */
using System;
using System.Linq;
using Horizon.Controls.Chart.Elements;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Horizon.Controls.Chart.Models;

namespace Horizon.Controls.Chart.Elements
{
	internal class ChartHighlight : Panel
	{
        static ChartHighlight()
        {
            // Registers this type as another owner of the chart's properties, so TooltipTemplate
            // and HighlightColor below read and write those same properties on this panel.
            Chart.TooltipTemplateProperty.AddOwner(typeof(ChartHighlight));
            Chart.HighlightColorProperty.AddOwner(typeof(ChartHighlight));
        }

        /// <summary>
        /// Dummy object to emurate highlight shape.
        /// This is set as chartHighlight.ToolTip and has DataContext.
        /// Visibility Proerty is set to visible when point exists.
        /// </summary>
        Models.HighlightData highlightData = new Models.HighlightData();

        /// <summary>
        /// Constructor
        /// </summary>
	    public ChartHighlight()
        {
	        // The visual must be in Visuals, because VisualChildrenCount and GetVisualChild expose
	        // only that collection; otherwise the line would not appear.
	        visual = new ChartHighlightDrawingVisual();
	        Visuals.Add(visual);
		}

        /// <summary>
        /// Interface to chart parent
        /// </summary>
		public Chart Chart { get { return DataContext as Chart; } }

        /// <summary>
        /// Interface for tooltip template
        /// </summary>
		public ControlTemplate TooltipTemplate
        {
            get { return (ControlTemplate)GetValue(Chart.TooltipTemplateProperty); }
            set { SetValue(Chart.TooltipTemplateProperty, value); }
        }

        /// <summary>
        /// Interface for highlight color
        /// </summary>
        public Color HighlightColor
        {
            get { return (Color)GetValue(Chart.HighlightColorProperty); }
            set { SetValue(Chart.HighlightColorProperty, value); }
        }

        /// <summary>
        /// Fake tooltip resolved
        /// </summary>
		private ToolTip toolTipResolved;
		private ToolTip ToolTipResolved
		{
			get
			{
				if (toolTipResolved == null)
				{
					// Relative placement makes the offsets set in ShowTooltip count from this
					// panel's top-left corner, the same coordinates as the mouse position.
					toolTipResolved = new ToolTip{ Placement = PlacementMode.Relative, PlacementTarget = this };
				    // A templated tooltip binds to highlightData and is opened directly without
				    // becoming this.ToolTip; an untemplated one becomes this.ToolTip, and
				    // ShowTooltip then fills its Content with plain text.
				    if (TooltipTemplate != null)
				    {
				        toolTipResolved.Template = TooltipTemplate;
				        // The field is already set at this point, so this property call returns it
				        // instead of building another tooltip.
				        ToolTipResolved.DataContext = highlightData;
				    }
				    else { this.ToolTip = toolTipResolved; }
				}
				return toolTipResolved;
			}
		}

        /// <summary>
        /// current highlight point
        /// </summary>
        IDataPoint current;

        /// <summary>
        /// Brush ti draw
        /// </summary>
		private Brush brush = null;
		public Brush Brush
		{
			get
			{
				// Built once from the HighlightColor in effect at first use and reused afterwards.
				if (brush == null) { brush = new SolidColorBrush(HighlightColor); }
				return brush;
			}
		}

        /// <summary>
        /// Pen ti draw
        /// </summary>
		private Pen pen = null;
		public Pen Pen
		{
			get
			{
				// One pixel wide, built from Brush on first use and cached like it.
				if (pen == null) { pen = new Pen(Brush, 1.0); }
				return pen;
			}
		}

        /// <summary>
        /// Highlight drawing visual.
        /// </summary>
        ChartHighlightDrawingVisual visual;

        /// <summary>
        /// Visual collection to support chart highlight visualization.
        /// </summary>
        VisualCollection visuals;

		/// <summary>
        /// Visuals property
        /// </summary>
        public VisualCollection Visuals
		{
			get
			{
				// Created with this panel as parent so the drawing visual joins the panel's visual
				// tree.
				if (visuals == null) { visuals = new VisualCollection(this); }
				return visuals;
			}
		}
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // A re-render while the mouse is over the panel rebuilds the highlight at the current
            // mouse position, since the data or the axes may have changed under the same X.
            if (isTooltipEnabled && Chart?.XAxis != null)
            {
                // Clearing current makes UpdateHighlight skip its same-X shortcut, so the line and
                // tooltip are rebuilt even when the nearest point has the same X.
                current = null;
                UpdateHighlight(System.Windows.Input.Mouse.GetPosition(this));
            }
        }

		/// <summary>
		/// Returns the full size offered; the only child is the drawing visual, which draws itself
		/// and needs no layout.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
			return finalSize;
		}

		protected override int VisualChildrenCount
		{
			get { return Visuals.Count; }
		}

		protected override Visual GetVisualChild(int index)
		{
			if (index >= Visuals.Count) { throw new ArgumentOutOfRangeException("index"); }
			return Visuals[index];
		}

        private bool isTooltipEnabled;

		protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseEnter(e);

			// OnRender refreshes the highlight only while this flag is set.
			isTooltipEnabled = true;
		}

		protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			isTooltipEnabled = false;
			ToolTipResolved.IsOpen = false;

		    // With current null, DrawHighlight draws a zero-length line at pixel 0, which erases
		    // the cursor.
		    current = null;
		    DrawHighlight();
		}

		protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
		{
			base.OnMouseMove(e);

		    // Without an X axis, there is no way to place or label the cursor; this also covers a
		    // missing Chart.
		    if (Chart?.XAxis == null) { return; }

            var pos = e.GetPosition(this);

		    UpdateHighlight(pos);
		}

        private void UpdateHighlight(Point pos)
        {
            // If the point found has the same X as the current highlight, nothing needs redrawing,
            // so the line and tooltip are not rebuilt on every small mouse move.
            var pt = Chart.FindClosestPoint(pos.X);
            if (current != null && Equals(current.X, pt?.X))
            {
                return;
            }
            current = pt;

            // When no per-series points are returned, the tooltip is closed and current is
            // cleared, so DrawHighlight erases the line and the block below is skipped.
            var points = Chart.FindClosestPoints(pt);
            if (points == null)
            {
                ToolTipResolved.IsOpen = false;
                current = null;
            }

            DrawHighlight();

            if (current != null)
            {
                // The X text comes from the X axis once and is shared by every row.
                highlightData.X = Chart.XAxis.ToText(pt);
                var highlightPoints = new System.Collections.Generic.List<HighlightPoint>();
                foreach (var it in points)
                {
                    // Each row pairs a series, the key, with its point, the value, and uses the
                    // series' own label, Y formatting and pen.
                    highlightPoints.Add(new Models.HighlightPoint
                    {
                        SeriesName = it.Key.Label,
                        X = highlightData.X,
                        Y = it.Key.FormattedValue(it.Value),
                        Pen = it.Key.Pen
                    });
                }

                highlightData.Points = highlightPoints;
                ShowTooltip(pos);
            }

            return;
        }

        private void DrawHighlight()
        {
            if (Chart != null && current != null)
            {
                // The line runs from the top of the panel down the primary Y axis pixel length, at
                // the pixel of the highlighted point's X.
                visual?.Draw(Pen, Chart.XAxis.ToPixel(current), Chart.PrimaryYAxis.PixelLength);
            }
            else
            {
                visual?.Draw(Pen, 0.0, 0.0);
            }
        }

        void ShowTooltip(Point pos)
		{
		    // Places the tooltip 12 pixels right of and below the mouse position.
		    ToolTipResolved.HorizontalOffset = pos.X + 12;
			ToolTipResolved.VerticalOffset = pos.Y + 12;

		    // Only the untemplated tooltip, which is this.ToolTip, gets text; the templated one
		    // shows highlightData through its DataContext.
		    if (ToolTipResolved == this.ToolTip)
		    {
		        ToolTipResolved.Content = highlightData.ToString();
		    }

            ToolTipResolved.IsOpen = true;
		}
    }

    /// <summary>
    /// A drawing visual to draw highlight cursor.
    /// </summary>
    class ChartHighlightDrawingVisual : DrawingVisual
    {
        /// <summary>
        /// Line のデータを持ち、描画を行います
        /// </summary>
        /// <param name="pen">Pen to draw</param>
        public void Draw(Pen pen, double pixel, double length)
        {
            // RenderOpen replaces everything drawn before, so each call leaves exactly one line on
            // the visual.
            using (DrawingContext ctx = this.RenderOpen())
            {
                ctx.DrawLine(pen, new Point(pixel, 0), new Point(pixel, length));
            }
        }
    }
}
