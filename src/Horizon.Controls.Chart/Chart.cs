/*
 * WPF control that owns a collection of data series and up to three axes: X, primary Y and
 * secondary Y. When its template is applied, it finds PART_Root and PART_PlotArea and listens for
 * plot-area size changes, copying the new width and height into the axes' PixelLength. Each such
 * change, like the template itself, ends in Invalidate. Invalidate queues a range update of every
 * axis followed by a redraw of every descendant of the root. Each series picks its Y axis through
 * the attached YAxis property, and the lookup helpers turn a pixel or a point into matching points
 * per series by searching on X axis values.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Horizon.Controls.Chart.Elements;
using Horizon.Controls.Chart.Models;
using Horizon.Common.MVVM;

namespace Horizon.Controls.Chart
{
    [TemplatePart(Name = "PART_Root", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_PlotArea", Type = typeof(FrameworkElement))]
    public class Chart : Control, INotifyPropertyChanged
    {
        public enum YAxisTypes
        {
            Primary,
            Secondary
        }

        /// <summary>
        /// Sets the default style key to Chart, so the control uses the style defined for its own
        /// type in the theme resources.
        /// </summary>
        static Chart()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Chart), new FrameworkPropertyMetadata(typeof(Chart)));
        }

        private FrameworkElement root;
        private FrameworkElement plotArea;

        /// <summary>
        /// Read-only and registered under the name "DataSeriesKey". Only the private SetDataSeries
        /// can write it, through the key.
        /// </summary>
        private static readonly DependencyPropertyKey DataSeriesPropertyKey = DependencyProperty.RegisterReadOnly("DataSeriesKey",
            typeof(DataSeriesCollection), typeof(Chart), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty DataSeriesProperty = DataSeriesPropertyKey.DependencyProperty;
        /// <summary>
        /// Creates the collection on first read, with Owner set to the object asked for, and stores
        /// it so every later read returns the same instance. A null object gives null. Because this
        /// works on any DependencyObject, a plain read attaches a new collection.
        /// </summary>
        public static DataSeriesCollection GetDataSeries(DependencyObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            var value = obj.GetValue(DataSeriesProperty) as DataSeriesCollection;
            if (value == null)
            {
                value = new DataSeriesCollection() { Owner = obj };
                SetDataSeries(obj, value);
            }
            return value;
        }

        private static void SetDataSeries(DependencyObject obj, DataSeriesCollection value)
        {
            obj.SetValue(DataSeriesPropertyKey, value);
        }

        /// <summary>
        /// Never null, since GetDataSeries creates the collection on demand.
        /// </summary>
        public DataSeriesCollection DataSeriesInternal
        {
            get { return GetDataSeries(this); }
        }

        public IEnumerable CurveSources
        {
            get { return this.DataSeriesInternal?.CurveSources; }
        }

        /// <summary>
        /// Registered as a normal property, not an attached one, yet exposed through static Get and
        /// Set accessors as well as the instance property. Both Y axis properties follow the same
        /// pattern.
        /// </summary>
        public static readonly DependencyProperty XAxisProperty =
            DependencyProperty.Register("XAxis", typeof(XAxis), typeof(Chart),
            new FrameworkPropertyMetadata(null));
        public static XAxis GetXAxis(DependencyObject obj)
        {
            return (XAxis)obj.GetValue(XAxisProperty);
        }
        public static void SetXAxis(DependencyObject obj, XAxis value)
        {
            obj.SetValue(XAxisProperty, value);
        }
        public XAxis XAxis
        {
            get { return (XAxis)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public static readonly DependencyProperty PrimaryYAxisProperty =
            DependencyProperty.Register("PrimaryYAxis", typeof(YAxis), typeof(Chart),
            new FrameworkPropertyMetadata(null));
        public static YAxis GetPrimaryYAxis(DependencyObject obj)
        {
            return (YAxis)obj.GetValue(PrimaryYAxisProperty);
        }
        public static void SetPrimaryYAxis(DependencyObject obj, YAxis value)
        {
            obj.SetValue(PrimaryYAxisProperty, value);
        }
        public YAxis PrimaryYAxis
        {
            get { return (YAxis)GetValue(PrimaryYAxisProperty); }
            set { SetValue(PrimaryYAxisProperty, value); }
        }

        public static readonly DependencyProperty SecondaryYAxisProperty =
            DependencyProperty.Register("SecondaryYAxis", typeof(YAxis), typeof(Chart),
            new FrameworkPropertyMetadata(null));
        public static YAxis GetSecondaryYAxis(DependencyObject obj)
        {
            return (YAxis)obj.GetValue(SecondaryYAxisProperty);
        }
        public static void SetSecondaryYAxis(DependencyObject obj, YAxis value)
        {
            obj.SetValue(SecondaryYAxisProperty, value);
        }
        public YAxis SecondaryYAxis
        {
            get { return (YAxis)GetValue(SecondaryYAxisProperty); }
            set { SetValue(SecondaryYAxisProperty, value); }
        }

        /// <summary>
        /// Attached to a DataSeries to choose its Y axis. Series that never set it get Primary.
        /// </summary>
        public static readonly DependencyProperty YAxisProperty =
            DependencyProperty.RegisterAttached("YAxis", typeof(YAxisTypes), typeof(Chart),
            new FrameworkPropertyMetadata(YAxisTypes.Primary));
        public static YAxisTypes GetYAxis(DependencyObject obj)
        {
            return (YAxisTypes)obj.GetValue(YAxisProperty);
        }
        public static void SetYAxis(DependencyObject obj, YAxisTypes value)
        {
            obj.SetValue(YAxisProperty, value);
        }

        /// <summary>
        /// Runs only when an X axis exists; without one, neither Y axis is updated either. A
        /// missing Y axis is skipped.
        /// </summary>
        internal void UpdateAxisRange()
        {
            if (this.XAxis != null)
            {
                this.XAxis.UpdateRange(this.DataSeriesInternal);
                this.PrimaryYAxis?.UpdateRange(this.DataSeriesInternal);
                this.SecondaryYAxis?.UpdateRange(this.DataSeriesInternal);
            }
        }

        /// <summary>
        /// A null dimension means that size did not change, so the axes keep their length. Both Y
        /// axes receive the same height. Example: the plot area goes from 400x300 to 500x300, so
        /// only width 500 arrives and only XAxis.PixelLength changes.
        /// </summary>
        internal void UpdateAxisLength(double? width, double? height)
        {
            if (width != null && this.XAxis != null)
            {
                this.XAxis.PixelLength = width.Value;
            }
            if (height != null && this.PrimaryYAxis != null)
            {
                this.PrimaryYAxis.PixelLength = height.Value;
            }
            if (height != null && this.SecondaryYAxis != null)
            {
                this.SecondaryYAxis.PixelLength = height.Value;
            }
        }

        /// <summary>
        /// Any value other than Secondary resolves to the primary axis. The result is null when the
        /// chosen axis has not been set.
        /// </summary>
        public Axis GetAssociatedYAxis(DataSeries series)
        {
            var type = GetYAxis(series);
            if (type == YAxisTypes.Secondary)
            {
                return this.SecondaryYAxis;
            }
            return this.PrimaryYAxis;
        }


        /// <summary>
        /// 找到距離某象素最近的點
        /// </summary>
        internal IDataPoint FindClosestPoint(double xPixel)
        {
            // XAxis is used without a null check. A NaN from FromPixel yields null.
            double x = this.XAxis.FromPixel(xPixel);
            if (double.IsNaN(x))
            {
                return null;
            }

            // First one candidate is collected per series. The same search then runs over those
            // candidates, sorted by their raw X objects, to pick one point across all series.
            var points = new List<IDataPoint>();
            foreach (var series in this.DataSeriesInternal)
            {
                var pt = this.FindClosestPoint(series.Points, x);
                if (pt != null)
                {
                    points.Add(pt);
                }
            }
            if (points.Count == 0)
            {
                return null;
            }

            var list = points.OrderBy(pt => pt.X).ToList();
            return list.BinarySearch(x, this.XAxis, true);
        }

        /// <summary>
        /// Keeps, per series, only a point whose X axis value exactly equals the given point's;
        /// series without such a point are left out, so the result can be empty. A null point gives
        /// null, not an empty dictionary.
        /// </summary>
        internal IDictionary<DataSeries, IDataPoint> FindClosestPoints(IDataPoint point)
        {
            if (point == null)
            {
                return null;
            }

            double x = this.XAxis.ToDouble(point);
            var dict = new Dictionary<DataSeries, IDataPoint>();
            foreach (var series in this.DataSeriesInternal)
            {
                var pt = this.FindPoint(series.Points, x);
                if (pt != null)
                {
                    dict.Add(series, pt);
                }
            }
            return dict;
        }

        internal IDataPoint FindClosestPoint(IList<IDataPoint> points, double x)
        {
            // A null or empty list gives null without searching.
            if (points != null && points.Count > 0)
            {
                return points.BinarySearch(x, this.XAxis, false);
            }
            return null;
        }

        internal IDataPoint FindPoint(IList<IDataPoint> points, double x)
        {
            if (points != null && points.Count > 0)
            {
                // The comparison orders points by ascending X axis value, so the list is expected
                // in that order. Example: with points at 1, 2 and 3, x = 2 gives position 1 and
                // the point at 2, while x = 2.5 has no equal entry.
                int pos = points.BinarySearch(x, (t, v) =>
                {
                    var tx = this.XAxis.ToDouble(t);
                    if (tx < v)
                    {
                        return -1;
                    }
                    if (tx > v)
                    {
                        return 1;
                    }
                    return 0;
                });
                // Only a non-negative position counts as a hit; anything else yields null.
                if (pos >= 0)
                {
                    return points.ElementAt(pos);
                }
            }
            return null;
        }

        public void Invalidate()
        {
            // The work is handed to SafeBeginInvoke rather than run inline. Ranges are updated
            // before drawing, so visuals draw against the new ranges. An exception from either
            // step, including a walk started while root is still null, is traced and not rethrown.
            this.SafeBeginInvoke(() =>
            {
                try
                {
                    this.UpdateAxisRange();
                    this.Redraw(root);
                }
                catch (Exception ex)
                {
                    Horizon.Common.TraceLog.TraceLog.TraceException(ex);
                }
            });
        }

        #region plot area子元素

        /// <summary>
        /// AffectsRender makes a change to either border property re-render the control.
        /// </summary>
        public static readonly DependencyProperty PlotAreaBorderThicknessProperty =
            DependencyProperty.Register("PlotAreaBorderThickness", typeof(Thickness), typeof(Chart),
            new FrameworkPropertyMetadata(new Thickness(0.5), FrameworkPropertyMetadataOptions.AffectsRender));
        public Thickness PlotAreaBorderThickness
        {
            get { return (Thickness)GetValue(PlotAreaBorderThicknessProperty); }
            set { SetValue(PlotAreaBorderThicknessProperty, value); }
        }

        public static readonly DependencyProperty PlotAreaBorderBrushProperty =
            DependencyProperty.Register("PlotAreaBorderBrush", typeof(Brush), typeof(Chart),
            new FrameworkPropertyMetadata(Brushes.LightGray, FrameworkPropertyMetadataOptions.AffectsRender));
        public Brush PlotAreaBorderBrush
        {
            get { return (Brush)GetValue(PlotAreaBorderBrushProperty); }
            set { SetValue(PlotAreaBorderBrushProperty, value); }
        }
        #endregion

        public static readonly DependencyProperty TooltipTemplateProperty =
            DependencyProperty.Register("TooltipTemplate", typeof(ControlTemplate), typeof(Chart),
            new FrameworkPropertyMetadata(null));
        public ControlTemplate TooltipTemplate
        {
            get { return (ControlTemplate)GetValue(TooltipTemplateProperty); }
            set { SetValue(TooltipTemplateProperty, value); }
        }

        public static readonly DependencyProperty HighlightColorProperty =
            DependencyProperty.Register("HighlightColor", typeof(Color), typeof(Chart),
            new FrameworkPropertyMetadata(Colors.LightGray));
        public Color HighlightColor
        {
            get { return (Color)GetValue(HighlightColorProperty); }
            set { SetValue(HighlightColorProperty, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Template parts are optional: a missing part leaves its field null and skips the size
        /// subscription. Invalidate runs last, once the parts are known.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.root = this.Template.FindName("PART_Root", this) as FrameworkElement;
            this.plotArea = this.Template.FindName("PART_PlotArea", this) as FrameworkElement;
            if (this.plotArea != null)
            {
                this.plotArea.SizeChanged += OnPlotAreaSizeChanged;
            }

            this.Invalidate();
        }

        private void OnPlotAreaSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the dimensions that actually changed are passed on as non-null values.
            double? width = null;
            double? height = null;
            if (e.WidthChanged)
            {
                width = e.NewSize.Width;
            }
            if (e.HeightChanged)
            {
                height = e.NewSize.Height;
            }
            this.UpdateAxisLength(width, height);
            this.Invalidate();
        }

        private void Redraw(DependencyObject parent)
        {
            // Depth-first walk over every descendant. Curve and axis drawing visuals redraw
            // themselves, and any other UIElement is re-measured and re-rendered. The walk then
            // descends into each child whatever its type, so a parent is always handled before its
            // children.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is ChartCurveDrawingVisual)
                {
                    (child as ChartCurveDrawingVisual).Draw();
                }
                else if (child is ChartAxisDrawingVisual)
                {
                    (child as ChartAxisDrawingVisual).Draw();
                }
                else if (child is UIElement)
                {
                    (child as UIElement).InvalidateMeasure();
                    (child as UIElement).InvalidateVisual();
                }
                Redraw(child);
            }
        }
    }
}
