/*
 * Draws a semicircular level gauge. Each DataSource entry gets an equal colored arc across the top
 * of PART_LevelArea, from left (-180) to right (0). A needle rotation points at the middle of the
 * entry whose Value equals CurrentLevel. Applying the template finds the host; each host resize
 * then sets Radius and rebuilds the arcs, and assigning DataSource or changing its contents
 * rebuilds them too. Changing CurrentLevel only animates the existing needle transform.
 * NeedleTransform is created by the arc rebuild alone, so the needle cannot move until arcs have
 * been built once.
 */
using Horizon.Controls.Indicators.Elements;
using Horizon.Controls.Indicators.Models;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Horizon.Controls.Indicators
{
    /// <summary>
    /// 等級計指針
    /// </summary>
    [TemplatePart(Name = "PART_LevelArea", Type = typeof(Grid))]
    public class LevelGauge : System.Windows.Controls.Control
    {
        /// <summary>
        /// DPs
        /// </summary>
        public static DependencyProperty
                  DataSourceProperty = DependencyProperty.Register("DataSource", typeof(LevelGaugeDataSource), typeof(LevelGauge),
                      new PropertyMetadata(null, new PropertyChangedCallback(OnLevelGuageChanged))),

                  CurrentLevelProperty = DependencyProperty.Register("CurrentLevel", typeof(int), typeof(LevelGauge),
                      new PropertyMetadata(0, new PropertyChangedCallback(OnCurrentLevelChanged))),

                  ColorBarThicknessProperty = DependencyProperty.Register("ColorBarThickness", typeof(double), typeof(LevelGauge),
                      new PropertyMetadata(10.0)),

                  PinRadiusProperty = DependencyProperty.Register("PinRadius", typeof(double), typeof(LevelGauge),
                      new PropertyMetadata(5.0)),

                  RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(LevelGauge),
                      new PropertyMetadata(0.0)),

                  NeedleTransformProperty = DependencyProperty.Register("NeedleTransform", typeof(Transform), typeof(LevelGauge),
                      new PropertyMetadata(null)),

                  PinBorderBrushProperty = DependencyProperty.Register("PinBorderBrush", typeof(Brush), typeof(LevelGauge),
                      new PropertyMetadata(Brushes.Black)),

                  PinBrushProperty = DependencyProperty.Register("PinBrush", typeof(Brush), typeof(LevelGauge),
                      new PropertyMetadata(Brushes.Black)),

                  NeedleBrushProperty = DependencyProperty.Register("NeedleBrush", typeof(Brush), typeof(LevelGauge),
                      new PropertyMetadata(Brushes.Black)),

                  LeftTextProperty = DependencyProperty.Register("LeftText", typeof(string), typeof(LevelGauge),
                      new PropertyMetadata(string.Empty)),

                  RightTextProperty = DependencyProperty.Register("RightText", typeof(string), typeof(LevelGauge),
                      new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults
        /// </summary>
        static LevelGauge()
        {
            // The default style is keyed to this type, so the template that supplies
            // PART_LevelArea comes from the style found for LevelGauge.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LevelGauge), new FrameworkPropertyMetadata(typeof(LevelGauge)));
        }

        /// <summary>
        /// 資料來源
        /// </summary>
        public LevelGaugeDataSource DataSource
        {
            get { return (LevelGaugeDataSource)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        /// <summary>
        /// 目前等級
        /// </summary>
        public int CurrentLevel
        {
            get { return (int)GetValue(CurrentLevelProperty); }
            set { SetValue(CurrentLevelProperty, value); }
        }

        /// <summary>
        /// 色條厚度
        /// </summary>
        public double ColorBarThickness
        {
            get { return (double)GetValue(ColorBarThicknessProperty); }
            set { SetValue(ColorBarThicknessProperty, value); }
        }

        /// <summary>
        /// 指針支撐圓半徑
        /// </summary>
        public double PinRadius
        {
            get { return (double)GetValue(PinRadiusProperty); }
            set { SetValue(PinRadiusProperty, value); }
        }

        /// <summary>
        /// 半徑
        /// </summary>
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            private set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// 指針旋轉轉換
        /// </summary>
        public Transform NeedleTransform
        {
            get { return (Transform)GetValue(NeedleTransformProperty); }
            private set { SetValue(NeedleTransformProperty, value); }
        }

        /// <summary>
        /// Pin 外框筆刷
        /// </summary>
        public Brush PinBorderBrush
        {
            get { return (Brush)GetValue(PinBorderBrushProperty); }
            set { SetValue(PinBorderBrushProperty, value); }
        }

        /// <summary>
        /// Pin 中心點筆刷
        /// </summary>
        public Brush PinBrush
        {
            get { return (Brush)GetValue(PinBrushProperty); }
            set { SetValue(PinBrushProperty, value); }
        }
        
        /// <summary>
        /// 指針針頭顏色
        /// </summary>
        public Brush NeedleBrush
        {
            get { return (Brush)GetValue(NeedleBrushProperty); }
            set { SetValue(NeedleBrushProperty, value); }
        }

        /// <summary>
        /// 左邊底部文字標題 (LOW)
        /// </summary>
        public string LeftText
        {
            get { return (string)GetValue(LeftTextProperty); }
            set { SetValue(LeftTextProperty, value); }
        }

        /// <summary>
        /// 右邊底部文字標題(HIGH)
        /// </summary>
        public string RightText
        {
            get { return (string)GetValue(RightTextProperty); }
            set { SetValue(RightTextProperty, value); }
        }

        private static void OnLevelGuageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LevelGauge me = d as LevelGauge;
            if (me == null) return;

            // Entries added to or removed from the source later redraw the arcs too.
            if (e.OldValue is LevelGaugeDataSource oldSource) oldSource.CollectionChanged -= me.OnDataSourceCollectionChanged;
            if (e.NewValue is LevelGaugeDataSource newSource) newSource.CollectionChanged += me.OnDataSourceCollectionChanged;

            // The rebuild also recreates NeedleTransform, so the needle follows the new source
            // without a separate call.
            me.UpdateLevelArea();
        }

        private void OnDataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateLevelArea();
        }

        /// <summary>
        /// A level change only moves the needle. The arcs stay as they are.
        /// </summary>
        private static void OnCurrentLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LevelGauge me = d as LevelGauge;
            if (me == null) return;

            me.UpdateLevelNeedle();
        }

        /// <summary>
        /// The animation runs only when NeedleTransform is a RotateTransform. With no From, it
        /// starts from the transform's current angle and eases to the target over half a second.
        /// </summary>
        private void UpdateLevelNeedle()
        {
            RotateTransform trans = this.NeedleTransform as RotateTransform;

            if (trans != null)
            {
                DoubleAnimation anim = new DoubleAnimation()
                {
                    To = this.CurrentLevelCenterAngle(),
                    Duration = TimeSpan.FromSeconds(0.5)
                };

                trans.BeginAnimation(RotateTransform.AngleProperty, anim);
            }
        }

        /// <summary>
        /// The result is the arc-frame center angle of the matching entry plus 90, so the band's
        /// left end maps to -90, its middle to 0 and its right end to +90.
        /// </summary>
        private double CurrentLevelCenterAngle()
        {
            if (this.DataSource != null && this.DataSource.Count > 0)
            {
                try
                {
                    // LevelGaugeData is a struct, so a missed match yields a default entry rather
                    // than null. IndexOf then normally returns -1 and the code falls through to
                    // -90. With duplicate Values, the first entry wins.
                    var data = this.DataSource.FirstOrDefault(x => x.Value == this.CurrentLevel);

                    int idx = this.DataSource.IndexOf(data);

                    if (idx >= 0)
                    {
                        // 180 / Count divides two ints and truncates, so 4 entries give 45 per
                        // segment and 7 give 25. With 4 entries, index 1 gives 45 × 1.5 - 90 =
                        // -22.5.
                        return ((180 / this.DataSource.Count) * (idx + 0.5)) - 90.0;
                    }
                }
                catch { }
            }

            // No source, an empty source or no matching level all rest the needle at the left end.
            return -90.0;
        }

        /// <summary>
        /// The arcs are rebuilt from scratch each time. This needs the template part, a non-empty
        /// source and a positive Radius.
        /// </summary>
        private void UpdateLevelArea()
        {
            if (this.partLevelArea == null) return;
            // Children are cleared before the checks, so emptying or removing the source also
            // removes the old arcs.
            this.partLevelArea.Children.Clear();

            if (this.DataSource == null || this.DataSource.Count == 0)
            {
                return;
            }

            // Radius stays 0 until the host's first SizeChanged, so an early call draws nothing.
            if (this.Radius <= 0)
                return;

            // This is the same truncated segment width that CurrentLevelCenterAngle uses, which
            // keeps the needle centered on the drawn arcs.
            double angle = (180 / this.DataSource.Count);

            double start_angle = -180.0;
            // The center is the bottom middle of the host. Arcs running from -180 through -90 to 0
            // therefore bulge upward.
            Point center = new Point(this.partLevelArea.ActualWidth * 0.5, this.partLevelArea.ActualHeight);

            // Each rebuild replaces the transform with one already set to the current level's
            // angle, so a resize or data change jumps the needle without animation. The pivot is
            // (PinRadius/2, Radius).
            this.NeedleTransform = new RotateTransform(CurrentLevelCenterAngle(), PinRadius * 0.5, this.Radius);
            
            foreach (var data in this.DataSource)
            {
                // The arc radius is reduced by the full bar thickness. Because the stroke is
                // centered, the band's outer edge sits at Radius minus half the thickness, inside
                // the host.
                Arc arc = new Arc()
                {
                    StartAngle = start_angle,
                    Angle = angle - 1.0,
                    Radius = this.Radius - ColorBarThickness,
                    Center = center,
                    StrokeThickness = this.ColorBarThickness,
                    Stroke = new SolidColorBrush(data.Color)
                };

                this.partLevelArea.Children.Add(arc);

                // Each arc is one degree short of its segment, leaving a 1 degree gap: with 4
                // entries the first arc spans -180 to -136 and the second starts at -135.
                start_angle += angle;
            }
        }

        /// <summary>
        /// This stays null until OnApplyTemplate finds the part, and every rebuild returns early
        /// while it is null.
        /// </summary>
        private Grid partLevelArea;

        /// <summary>
        /// 套用 Template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no Grid named PART_LevelArea, no size handler is attached and
            // the gauge never draws.
            this.partLevelArea = this.Template.FindName("PART_LevelArea", this) as Grid;
            if (this.partLevelArea != null)
            {
                this.partLevelArea.SizeChanged += (s, e) =>
                {
                    if (this.partLevelArea != null)
                    {
                        // A semicircle needs a width of twice its radius and a height of one
                        // radius. A 300×100 host therefore gets 100, and a 300×200 host gets 150.
                        // Radius must be set before the rebuild below, which reads it.
                        this.Radius = Math.Min(this.partLevelArea.ActualHeight, this.partLevelArea.ActualWidth * 0.5);
                    }

                this.UpdateLevelArea();
                };
            }
        }
    }
}
