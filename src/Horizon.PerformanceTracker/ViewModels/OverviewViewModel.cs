/*
 * Supplies the overview window's bindings from the shared PerformanceMonitor. The constructor
 * creates GlancePerformance and gives it the monitor; SessionData is later built on that monitor's
 * session. The Overview behavior sets the window icon when the window attaches. MainWindowVM is
 * set by the main view model after construction.
 */
using System;
using Horizon.Agent.Performance;
using Horizon.Common.MVVM;
using Horizon.Controls.Chart;
using Horizon.PerformanceTracker.Converters;
using Horizon.PerformanceTracker.Views;
using System.Windows;

namespace Horizon.PerformanceTracker.ViewModels
{
    public class OverviewViewModel : ObservableObject
    {
        public IAttachableBehavior Overview
        {
            get
            {
                return GetPropertyWithInit(ref overview, ()=>
                    new AttachableBehavior<Window>()
                    {
                        AttachAction = new Action<Window>(wnd =>
                        {
                            // The icon comes from the packaged resource through ImageUtility,
                            // which loads it with OnLoad caching.
                            wnd.Icon = ImageUtility.GetAppropriateImage("pack://application:,,,/Horizon.PerformanceTracker;component/Resources/Horizon_Performance.ico");
                        })
                    });
            }
        }

        public GlancePerformanceViewModel GlancePerformance
        {
            get { return GetPropertyWithInit(ref glancePerformance, () => new GlancePerformanceViewModel()); }
        }

        public MainWindowViewModel MainWindowVM { get; set; }

        public SessionViewModel SessionData
        {
            // The session comes from the monitor that the constructor handed to GlancePerformance.
            get { return GetPropertyWithInit(ref sessionData, () => new SessionViewModel(this.GlancePerformance?.PerfMon.Session)); } 
        }

        public OverviewViewModel(PerformanceMonitor perfMon)
        {
            if (GlancePerformance != null)
            {
                GlancePerformance.PerfMon = perfMon;
            }
        }

        #region Private fields

        private AttachableBehavior<Window> overview;
        private GlancePerformanceViewModel glancePerformance;
        private SessionViewModel sessionData;
        #endregion Private fields
    }
}
