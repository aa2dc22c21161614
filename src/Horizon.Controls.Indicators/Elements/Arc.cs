/*
 * Draws a circular arc as a WPF shape from a center, radius, start angle and sweep, with angles in
 * degrees measured from the positive X axis. Screen Y grows downward, so positive angles turn
 * clockwise on screen, and that matches the Clockwise sweep used when IsClockwise is true. Every
 * property is registered with AffectsRender, so any change triggers a redraw. DefiningGeometry
 * rebuilds the figure from the current values each time it is read. A sweep under a full turn
 * becomes an open arc segment, and a full turn or more becomes a whole ellipse.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Horizon.Controls.Indicators.Elements
{
    /// <summary>
    /// 弧形圖樣
    /// </summary>
    class Arc : Shape
    {
        /// <summary>
        /// 中心點
        /// </summary>
        public static readonly DependencyProperty CenterProperty =
            DependencyProperty.Register("Center",
                                        typeof(Point),
                                        typeof(Arc),
                                        new FrameworkPropertyMetadata((new Point(default(double), default(double))),
                                            FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// 開始角度
        /// </summary>
        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register("StartAngle",
                                        typeof(double),
                                        typeof(Arc),
                                        new FrameworkPropertyMetadata(
                                            default(double),
                                            (FrameworkPropertyMetadataOptions.AffectsRender)));

        /// <summary>
        /// 絕對角度
        /// </summary>
        public static readonly DependencyProperty AngleProperty =
            DependencyProperty.Register("Angle",
                                        typeof(double),
                                        typeof(Arc),
                                        new FrameworkPropertyMetadata(
                                            default(double),
                                            (FrameworkPropertyMetadataOptions.AffectsRender)));

        /// <summary>
        /// 半徑
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius",
                                        typeof(double),
                                        typeof(Arc),
                                        new FrameworkPropertyMetadata(10.0,
                                                    (FrameworkPropertyMetadataOptions.AffectsRender)));

        /// <summary>
        /// 是否順時針
        /// </summary>
        public static readonly DependencyProperty IsClockwiseProperty =
            DependencyProperty.Register("IsClockwise",
                                        typeof(bool),
                                        typeof(Arc),
                                        new FrameworkPropertyMetadata(
                                            true,
                                            (FrameworkPropertyMetadataOptions.AffectsRender)));

        /// <summary>
        /// 中心點
        /// </summary>
        public Point Center
        {
            // Center is in the shape's own coordinates. LevelGauge passes the bottom middle of its
            // host, which makes -180 to 0 degrees an upper semicircle.
            get { return (Point)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }

        /// <summary>
        /// 起始角
        /// </summary>
        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        /// <summary>
        /// 絕對角度
        /// </summary>
        public double Angle
        {
            // Angle is the length of the sweep, not an end angle. Its direction comes from
            // IsClockwise, and only its magnitude is checked against a full turn.
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// 半徑
        /// </summary>
        public double Radius
        {
            // Radius is the centerline of the curve. The stroke is centered on it, so half of
            // StrokeThickness lies outside this radius.
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// 是否順時針
        /// </summary>
        public bool IsClockwise
        {
            get { return (bool)GetValue(IsClockwiseProperty); }
            set { SetValue(IsClockwiseProperty, value); }
        }

        /// <summary>
        /// Arc Shape
        /// </summary>
        public Arc()
        {

        }

        private double RadianToAngle(double rad)
        {
            return rad * 180.0 / Math.PI;
        }

        private double AngleToRadian(double angle)
        {
            return angle * Math.PI / 180.0;
        }

        /// <summary>
        /// 幾何圖像
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // This is the signed sweep in radians, negative when counterclockwise. For
                // example, Angle 90 with IsClockwise false gives -π/2.
                double rad = (this.IsClockwise ? 1.0 : -1.0) * this.AngleToRadian(this.Angle);

                double rad_pt1 = this.AngleToRadian(this.StartAngle);
                double rad_pt2 = (rad_pt1 + rad);

                // Both endpoints lie on the circle. With Center (100,100), Radius 50 and
                // StartAngle -180, pt1 is (50,100), the leftmost point.
                Point pt1 = this.Center + new Vector(Math.Cos(rad_pt1), Math.Sin(rad_pt1)) * this.Radius;
                Point pt2 = this.Center + new Vector(Math.Cos(rad_pt2), Math.Sin(rad_pt2)) * this.Radius;

                var arcs = new List<PathSegment>(1);

                // At 360 degrees or more the start and end points coincide, and a single
                // ArcSegment between equal points draws nothing, so the whole circle is drawn as
                // an ellipse instead.
                if (Math.Abs(this.Angle) < 360.0)
                {
                    SweepDirection dir = (this.IsClockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise);

                    // The large-arc flag is set when the sweep exceeds 180 degrees; a 270 degree
                    // sweep needs it to take the long way round. The last argument makes the
                    // segment stroked.
                    arcs.Add(new ArcSegment(pt2, new Size(this.Radius, this.Radius), 0.0, (Math.Abs(rad) > Math.PI), dir, true));

                    return new PathGeometry(new List<PathFigure>()
                    {
                        new PathFigure(pt1, arcs, true)
                        {
                            // The figure is left open, so no chord is stroked back from the arc's
                            // end to its start.
                            IsClosed = false
                        }
                    }, FillRule.Nonzero, null);
                }
                else
                {
                    return new EllipseGeometry(this.Center, this.Radius, this.Radius);
                }


            }
        }
    }
}
