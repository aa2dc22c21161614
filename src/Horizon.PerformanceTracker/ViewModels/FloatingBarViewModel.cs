using Horizon.Agent.Performance;
using Horizon.Common.MVVM;

namespace Horizon.PerformanceTracker.ViewModels
{
    /// <summary>
    /// View model of the floating bar: the current Performance, kept current from the monitor.
    /// </summary>
    public class FloatingBarViewModel : ObservableObject
    {
        private Performance performance;

        public FloatingBarViewModel(PerformanceMonitor perfMon)
        {
            perfMon.PerformanceUpdated += (sender, perf) => this.Performance = perf;
        }

        public Performance Performance
        {
            get { return performance; }
            set { SetProperty(ref performance, value, () => Performance); }
        }
    }
}
