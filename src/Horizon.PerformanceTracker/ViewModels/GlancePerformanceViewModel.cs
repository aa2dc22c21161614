/*
 * Keeps the glance view's current Performance, its level for the gauge, eight capped histories for
 * the graphs and the two CPU gauge values. Setting PerfMon moves the sample handler from the old
 * monitor to the new one. On each sample, the handler runs on the UI thread: it sets Performance,
 * appends one time-stamped point per measure the sample carries, fills the gauges and asks each
 * attached chart to redraw. The chart behaviors are created only when the view first reads them,
 * so until then the handler finds them null and skips them.
 */
using System;
using System.Windows.Media;
using Horizon.Agent.Performance;
using Horizon.Common.MVVM;
using Horizon.Controls.Chart;
using Horizon.Controls.Indicators.Models;
using Horizon.PerformanceTracker.Properties;

namespace Horizon.PerformanceTracker.ViewModels
{
    /// <summary>
    /// View model of the glance performance view: the current Performance and, for the graphs, the
    /// history of each measure. It follows the monitor itself, since later samples do not reach it
    /// through the Performance that MainWindowViewModel sets.
    /// </summary>
    public class GlancePerformanceViewModel : ObservableObject
    {
        /// <summary>
        /// Samples kept for each graph.
        /// </summary>
        private const int HistoryCapacity = 120;

        private PerformanceMonitor perfMon;
        private Performance performance;
        private AttachableBehavior<Chart> bandwidthChart;
        private AttachableBehavior<Chart> cpuChart;
        private AttachableBehavior<Chart> fpsChart;

        public PerformanceMonitor PerfMon
        {
            get { return perfMon; }
            set
            {
                // The handler leaves the old monitor before the field changes and joins the new
                // one after. Setting the same monitor again therefore keeps exactly one
                // subscription, and setting null only detaches.
                if (perfMon != null)
                {
                    perfMon.PerformanceUpdated -= OnPerformanceUpdated;
                }

                SetProperty(ref perfMon, value, () => PerfMon);

                if (perfMon != null)
                {
                    perfMon.PerformanceUpdated += OnPerformanceUpdated;
                }
            }
        }

        public Performance Performance
        {
            get { return performance; }
            set
            {
                // CurrentLevel is derived from performance, so its change is raised only when
                // Performance really changed.
                if (SetProperty(ref performance, value, () => Performance))
                {
                    RaisePropertyChanged(() => CurrentLevel);
                }
            }
        }

        /// <summary>
        /// The level as the LevelGauge's CurrentLevel, which matches the values of LevelGaugeSource.
        /// </summary>
        public int CurrentLevel
        {
            // Before any sample arrives, performance is null and the level is Unknown, given as an
            // int like the Value ints of LevelGaugeSource.
            get { return (int)(performance?.Level ?? PerformanceLevel.Unknown); }
        }

        /// <summary>
        /// Each history keeps its last HistoryCapacity points, dropping the oldest as a new one is
        /// added. At one point per update, a graph therefore shows the latest 120 samples of its
        /// measure.
        /// </summary>
        public DataPointCollection<IDataPoint> EstimatedBandwidthHistory { get; } = CreateHistory();
        public DataPointCollection<IDataPoint> ThroughputHistory { get; } = CreateHistory();
        public DataPointCollection<IDataPoint> BandwidthUsageHistory { get; } = CreateHistory();
        public DataPointCollection<IDataPoint> PacketLossHistory { get; } = CreateHistory();
        public DataPointCollection<IDataPoint> RoundTripHistory { get; } = CreateHistory();
        public DataPointCollection<IDataPoint> EncoderCPUHistory { get; } = CreateHistory();
        public DataPointCollection<IDataPoint> SystemCPUHistory { get; } = CreateHistory();
        public DataPointCollection<IDataPoint> FPSHistory { get; } = CreateHistory();

        /// <summary>
        /// OnPerformanceUpdated writes these entries by index, so the encoder entry must stay first
        /// and the system entry second.
        /// </summary>
        public PercentageGaugeDataSource CpuUsage { get; } = new PercentageGaugeDataSource
        {
            new PercentageGaugeData { Label = Resources.DataSeries_EncoderCPU, Color = Brushes.SteelBlue },
            new PercentageGaugeData { Label = Resources.DataSeries_SystemCPU, Color = Brushes.Orange },
        };

        public LevelGaugeDataSource LevelGaugeSource { get; } = new LevelGaugeDataSource
        {
            new LevelGaugeData { Value = (int)PerformanceLevel.Good, Color = Colors.ForestGreen },
            new LevelGaugeData { Value = (int)PerformanceLevel.Warning, Color = Colors.Orange },
            new LevelGaugeData { Value = (int)PerformanceLevel.Error, Color = Colors.Red },
        };

        /// <summary>
        /// The charts, which are redrawn when a sample arrives.
        /// </summary>
        public IAttachableBehavior BandwidthChart
        {
            // GetPropertyWithInit makes the behavior on the first read and returns the same one
            // after that. The view therefore binds to a single behavior, and the field stays set
            // for OnPerformanceUpdated to reach the chart.
            get { return GetPropertyWithInit(ref bandwidthChart, () => new AttachableBehavior<Chart>()); }
        }

        public IAttachableBehavior CpuChart
        {
            get { return GetPropertyWithInit(ref cpuChart, () => new AttachableBehavior<Chart>()); }
        }

        public IAttachableBehavior FpsChart
        {
            get { return GetPropertyWithInit(ref fpsChart, () => new AttachableBehavior<Chart>()); }
        }

        private static DataPointCollection<IDataPoint> CreateHistory()
        {
            return new DataPointCollection<IDataPoint> { DataCapacity = HistoryCapacity };
        }

        /// <summary>
        /// A missing value adds no point.
        /// </summary>
        private static void AddPoint(DataPointCollection<IDataPoint> history, DateTime time, double? value)
        {
            if (value.HasValue)
            {
                // The X is a DateTime, which the chart reads as OLE Automation days.
                history.Add(new DataPoint<DateTime, double>(time, value.Value));
            }
        }

        /// <summary>
        /// Runs on the monitor's thread; the histories and the charts are touched on the UI thread.
        /// </summary>
        private void OnPerformanceUpdated(object sender, Performance perf)
        {
            SafeDispatcher.SafeInvoke(null, () =>
            {
                this.Performance = perf;

                // A single time stamp, taken when the UI thread runs this, is shared by all eight
                // points, so the graphs line up on their X axes.
                var time = DateTime.Now;
                var networking = perf.Data.Networking;
                var encoder = perf.Data.Encoder;
                AddPoint(EstimatedBandwidthHistory, time, networking.EstimatedBandwidth);
                AddPoint(ThroughputHistory, time, networking.Throughput);
                AddPoint(BandwidthUsageHistory, time, networking.BandwidthUsage);
                AddPoint(PacketLossHistory, time, networking.PacketLoss);
                AddPoint(RoundTripHistory, time, networking.RoundTrip);
                AddPoint(EncoderCPUHistory, time, encoder.CPUUsage);
                AddPoint(SystemCPUHistory, time, encoder.SystemCPUUsage);
                AddPoint(FPSHistory, time, encoder.FramesPerSecond);

                // The gauges show 0 for a missing CPU value, while the histories above get no
                // point at all for it.
                CpuUsage[0].Value = encoder.CPUUsage ?? 0;
                CpuUsage[1].Value = encoder.SystemCPUUsage ?? 0;

                // A chart is redrawn only when its behavior exists and is attached; either way,
                // the histories already hold the new points.
                bandwidthChart?.AssociatedObject?.Invalidate();
                cpuChart?.AssociatedObject?.Invalidate();
                fpsChart?.AssociatedObject?.Invalidate();
            });
        }
    }
}
