/*
 * Abstract base for chart axes, plus a small tick record. Axis is a Freezable that keeps its
 * styling settings as dependency properties. It also holds plain state the chart fills in:
 * PixelLength from the plot area size, and Minimum and Maximum, which start at 0 and 1. Subclasses
 * supply the mapping between data values and pixels, the conversion of a point to a number, and
 * the range update over all series. Tick positions come from a lazily created ChartTick bound to
 * this axis and fed with majorUnit or minorUnit; labels come from ToText.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Horizon.Controls.Chart
{
    /// <summary>
    /// Immutable description of one tick: its data value, its pixel position along the axis, and
    /// the label text drawn for it.
    /// </summary>
    internal struct AxisTick
    {
        public AxisTick(double value, double pixel, string text)
            : this()
        {
            this.Value = value;
            this.Pixel = pixel;
            this.Text = text;
        }
        public double Value { get; private set; }
        public double Pixel { get; private set; }
        public string Text { get; private set; }
    }

    public abstract class Axis : Freezable
    {
        /// <summary>
        /// Color and Thinkness are registered with the Inherits option, unlike the font and layout
        /// properties that follow. They also seed Brush and Pen when those are first built.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(Color), typeof(Axis),
            new FrameworkPropertyMetadata(Colors.DarkGray, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty ThinknessProperty =
            DependencyProperty.Register("Thinkness", typeof(double), typeof(Axis),
            new FrameworkPropertyMetadata(0.5, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Axis),
            new PropertyMetadata(SystemFonts.MessageFontFamily));

        public static readonly DependencyProperty FontStretchProperty =
            DependencyProperty.Register("FontStretch", typeof(FontStretch), typeof(Axis),
            new PropertyMetadata(FontStretches.Medium));

        public static readonly DependencyProperty FontStyleProperty =
            DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Axis),
            new PropertyMetadata(SystemFonts.MessageFontStyle));

        public static readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Axis),
            new PropertyMetadata(SystemFonts.MessageFontWeight));

        public static readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(double), typeof(Axis),
            new PropertyMetadata(SystemFonts.MessageFontSize));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(Axis),
            new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register("Visible", typeof(bool), typeof(Axis),
            new PropertyMetadata(true));

        public static readonly DependencyProperty MajorTickProperty =
            DependencyProperty.Register("MajorTick", typeof(AxisTickType), typeof(Axis),
            new PropertyMetadata(AxisTickType.None));

        public static readonly DependencyProperty MinorTickProperty =
            DependencyProperty.Register("MinorTick", typeof(AxisTickType), typeof(Axis),
            new PropertyMetadata(AxisTickType.None));

        public static readonly DependencyProperty RangeModeProperty =
            DependencyProperty.Register("RangeMode", typeof(AxisRangeMode), typeof(Axis),
            new PropertyMetadata(AxisRangeMode.Auto));

        public static readonly DependencyProperty FixedRangeProperty =
            DependencyProperty.Register("FixedRange", typeof(double), typeof(Axis),
            new PropertyMetadata(0.0));

        public static readonly DependencyProperty IsShowGridProperty =
            DependencyProperty.Register("IsShowGrid", typeof(bool), typeof(Axis),
            new PropertyMetadata(false));

        public static readonly DependencyProperty IsShowTicksProperty =
            DependencyProperty.Register("IsShowTicks", typeof(bool), typeof(Axis),
            new PropertyMetadata(true));

        /// <summary>
        /// The default is NaN, not 0, so any arithmetic on an unset value yields NaN and readers
        /// must test it with double.IsNaN.
        /// </summary>
        public static readonly DependencyProperty MinimumSizeProperty =
            DependencyProperty.Register("MinimumSize", typeof(double), typeof(Axis),
            new PropertyMetadata(double.NaN));

        /// <summary>
        /// Step sizes, in data units, between major and minor ticks. GetMajorTicks and
        /// GetMinorTicks hand them to ChartTick, and majorUnit is also passed to a custom Format
        /// when labels are built.
        /// </summary>
        protected double majorUnit = 0.2;
        protected double minorUnit = 0.1;

        /// <summary>
        /// Starting at 0 to 1 gives a non-zero span (1) before UpdateRange has run.
        /// </summary>
        public Axis()
        {
            this.Minimum = 0.0;
            this.Maximum = 1.0;
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Thinkness
        {
            get { return (double)GetValue(ThinknessProperty); }
            set { SetValue(ThinknessProperty, value); }
        }

        public FontFamily FontFamily
        {
            get { return (FontFamily)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public FontStretch FontStretch
        {
            get { return (FontStretch)GetValue(FontStretchProperty); }
            set { SetValue(FontStretchProperty, value); }
        }

        public FontStyle FontStyle
        {
            get { return (FontStyle)GetValue(FontStyleProperty); }
            set { SetValue(FontStyleProperty, value); }
        }

        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        public AxisTickType MajorTick
        {
            get { return (AxisTickType)GetValue(MajorTickProperty); }
            set { SetValue(MajorTickProperty, value); }
        }

        public AxisTickType MinorTick
        {
            get { return (AxisTickType)GetValue(MinorTickProperty); }
            set { SetValue(MinorTickProperty, value); }
        }

        public AxisRangeMode RangeMode
        {
            get { return (AxisRangeMode)GetValue(RangeModeProperty); }
            set { SetValue(RangeModeProperty, value); }
        }

        public double FixedRange
        {
            get { return (double)GetValue(FixedRangeProperty); }
            set { SetValue(FixedRangeProperty, value); }
        }

        public bool IsShowGrid
        {
            get { return (bool)GetValue(IsShowGridProperty); }
            set { SetValue(IsShowGridProperty, value); }
        }

        public bool IsShowTicks
        {
            get { return (bool)GetValue(IsShowTicksProperty); }
            set { SetValue(IsShowTicksProperty, value); }
        }

        public double MinimumSize
        {
            get { return (double)GetValue(MinimumSizeProperty); }
            set { SetValue(MinimumSizeProperty, value); }
        }

        /// <summary>
        /// Plain CLR properties, not dependency properties, so they cannot be bound or styled and
        /// raise no change notification. ToText reads them on every call.
        /// </summary>
        public IDataFormat Format { get; set; }
        public string FormatParameter { get; set; }

        /// <summary>
        /// Built on first read from the current Brush and Thinkness, then cached, so the pen
        /// reflects the values as they were at that first read.
        /// </summary>
        public Pen Pen
        {
            get
            {
                if (this.pen == null)
                {
                    this.pen = new Pen(this.Brush, this.Thinkness);
                }
                return this.pen;
            }
            private set
            {
                this.pen = value;
            }
        }

        /// <summary>
        /// Created on first read as a solid brush of the current Color, unless a brush was assigned
        /// first. A pen that already exists keeps the brush it was made with.
        /// </summary>
        public Brush Brush
        {
            get
            {
                if (this.brush == null)
                {
                    this.brush = new SolidColorBrush(this.Color);
                }
                return this.brush;
            }
            set
            {
                this.brush = value;
            }
        }

        private Pen pen;
        private Brush brush;
        private Models.ChartTick tick;

        internal Models.ChartTick Tick
        {
            get
            {
                if (this.tick == null)
                {
                    this.tick = new Models.ChartTick(this);
                }
                return this.tick;
            }
        }

        /// <summary>
        /// Length of the axis in pixels. The chart writes it from the plot area's width (X axis) or
        /// height (Y axes) whenever that dimension changes.
        /// </summary>
        internal double PixelLength { get; set; }
        internal double Minimum { get; set; }
        internal double Maximum { get; set; }

        public double ToPixel(IDataPoint pt)
        {
            double v = this.ToDouble(pt);
            if (double.IsNaN(v))
            {
                return v;
            }
            return this.ToPixel(v);
        }

        /// <summary>
        /// Label text is chosen in this order. First, a custom IDataFormat, given FormatParameter,
        /// the value and majorUnit. Next, FormatParameter as a composite format string: for
        /// example, "{0:F2}" with 0.5 gives "0.50" in the current culture's separator. Last, the
        /// default ToString. A FormatParameter with no placeholder yields that literal text for
        /// every value.
        /// </summary>
        public virtual string ToText(double value)
        {
            if (Format != null)
            {
                return Format.Format(FormatParameter, value, this.majorUnit);
            }
            else if (!string.IsNullOrEmpty(FormatParameter))
            {
                return string.Format(FormatParameter, value);
            }
            return value.ToString();
        }

        public virtual string ToText(IDataPoint point)
        {
            return this.ToText(this.ToDouble(point));
        }

        /// <summary>
        /// ToPixel and FromPixel map between data values and positions along PixelLength. The chart
        /// turns a cursor position into an X value with FromPixel and treats a NaN result as no
        /// value.
        /// </summary>
        public abstract double ToPixel(double value);
        public abstract double FromPixel(double pixel);

        /// <summary>
        /// Both ToPixel(IDataPoint) and ToText(IDataPoint) pass through this. The chart also uses
        /// the X axis version to compare points during its searches.
        /// </summary>
        public abstract double ToDouble(IDataPoint point);

        /// <summary>
        /// The chart calls this with the full series collection before each redraw.
        /// </summary>
        public abstract void UpdateRange(ICollection<DataSeries> series);
        /// <summary>
        /// Major ticks are requested with the major step and true, minor ticks with the minor step
        /// and false. Both methods are virtual, so an axis can produce its ticks another way.
        /// </summary>
        internal virtual AxisTick[] GetMajorTicks()
        {
            return this.Tick.CalculateTicks(this.majorUnit, true);
        }

        internal virtual AxisTick[] GetMinorTicks()
        {
            return this.Tick.CalculateTicks(this.minorUnit, false);
        }
    }
}
