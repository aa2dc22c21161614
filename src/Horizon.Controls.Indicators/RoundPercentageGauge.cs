/*
 * Stacks one RoundPercentageGaugeItem per DataSource entry inside PART_RoundHost and gives each
 * item its entry as DataContext. The items are centered and bottom-aligned, and each one is
 * smaller than the one before. A host resize, a new DataSource and collection changes on that
 * source all rebuild the items from scratch.
 */
using Horizon.Controls.Indicators.Elements;
using Horizon.Controls.Indicators.Models;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Horizon.Controls.Indicators
{
    /// <summary>
    /// 環形百分比計
    /// </summary>
    [TemplatePart(Name = "PART_RoundHost", Type = typeof(Grid))]
    public class RoundPercentageGauge : System.Windows.Controls.Control
    {
        /// <summary>
        /// This stays null until OnApplyTemplate finds a Grid named PART_RoundHost. While it is
        /// null, UpdateRounds does nothing.
        /// </summary>
        private Grid roundHost;

        /// <summary>
        /// DPs
        /// </summary>
        public static DependencyProperty DataSourceProperty = DependencyProperty.Register(
            "DataSource", typeof(PercentageGaugeDataSource), typeof(RoundPercentageGauge),
            new PropertyMetadata(null, new PropertyChangedCallback(OnDataSourcePropertyChanged)));

        static RoundPercentageGauge()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RoundPercentageGauge), new FrameworkPropertyMetadata(typeof(RoundPercentageGauge)));
        }

        /// <summary>
        /// 套用 Template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.roundHost = this.Template.FindName("PART_RoundHost", this) as Grid;
            
            if (this.roundHost != null)
            {
                this.roundHost.SizeChanged += (s, e) =>
                {
                    if (this.roundHost != null)
                        this.UpdateRounds();
                };
            }
        }

        /// <summary>
        /// 資料來源
        /// </summary>
        public PercentageGaugeDataSource DataSource
        {
            get { return (PercentageGaugeDataSource)GetValue(DataSourceProperty); }
            set { SetValue(DataSourceProperty, value); }
        }

        private static void OnDataSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RoundPercentageGauge me = d as RoundPercentageGauge;

            if (me == null) return;

            // Entries added to or removed from the source later redraw the rings too.
            if (e.OldValue is PercentageGaugeDataSource oldSource) oldSource.CollectionChanged -= me.OnDataSourceCollectionChanged;
            if (e.NewValue is PercentageGaugeDataSource newSource) newSource.CollectionChanged += me.OnDataSourceCollectionChanged;

            // Rebuilding here covers a source that is assigned after the template has already been
            // applied.
            me.UpdateRounds();
        }

        private void OnDataSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateRounds();
        }

        /// <summary>
        /// The method clears the host before the checks, so an emptied or removed source leaves no
        /// rings behind.
        /// </summary>
        private void UpdateRounds()
        {
            if (this.roundHost == null)
                return;

            this.roundHost.Children.Clear();

            if (this.DataSource == null || this.DataSource.Count == 0)
                return;

            // The shorter side of the host bounds every ring, and a host not yet laid out (size 0)
            // draws nothing.
            double min_len = Math.Min(this.roundHost.ActualHeight, this.roundHost.ActualWidth);
            if (min_len <= 0.0)
                return;

            // Dividing by Count + 1 keeps the last ring at least 1/(Count + 1) of the shorter
            // side. With 3 entries and a 200 px host, the sizes are 200, 150 and 100.
            int dividing_count = (this.DataSource.Count + 1);

            for (int i = 0; i < this.DataSource.Count; i++)
            {
                RoundPercentageGaugeItem item = new RoundPercentageGaugeItem()
                {
                    Width = min_len * (dividing_count - i) / dividing_count,
                    Height = min_len * (dividing_count - i) / dividing_count,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    DataContext = this.DataSource[i]
                };

                // Later Grid children draw over earlier ones, so each smaller ring sits on top of
                // the larger ones. All rings share the bottom edge, so they are not concentric.
                this.roundHost.Children.Add(item);
            }
        }
    }
}
