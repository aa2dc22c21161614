/*
 * Drives the tray application. The constructor loads and watches the Session, builds one
 * PerformanceMonitor shared by the overview and floating-bar view models, picks the tray icon and
 * starts the monitor without waiting for it. Each PerformanceUpdated event replaces Performance; a
 * level change can show a rate-limited balloon and traces per-category details. Commands open a
 * single overview or floating window, show the balloon or close everything, and closing the main
 * window stops and disposes the monitor. Session changes recompute the tray icon through
 * SafeDispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Horizon.Common.MVVM;
using Horizon.Common.TraceLog;
using Horizon.Controls.Notification;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Horizon.PerformanceTracker.Views;
using System.Windows.Media;
using System.Configuration;
using Horizon.Agent.Performance;
using System.Windows.Threading;
using System.IO;
using Horizon.Controls.Chart;
using System.Diagnostics;

namespace Horizon.PerformanceTracker.ViewModels
{
    public class MainWindowViewModel : ObservableObject
    {
        private Window overviewWnd = null;
        private Window floatingBar = null;
        private OverviewViewModel OverviewVM { get; set; }
        private FloatingBarViewModel BarViewModel { get; set; }

        private PerformanceMonitor perfMon;
        public PerformanceMonitor PerfMon
        {
            get { return perfMon; }
            // The old monitor is unsubscribed before the new one is subscribed, so a replaced
            // monitor stops calling OnPerformanceChanged and the handler is never attached twice.
            private set
            {
                if (perfMon != null)
                {
                    perfMon.PerformanceUpdated -= OnPerformanceChanged;
                }

                perfMon = value;

                if (perfMon != null)
                {
                    perfMon.PerformanceUpdated += OnPerformanceChanged;
                }
            }
        }

        /// <summary>
        /// The floating bar's Closed handler clears this field, so this stays true only while a bar
        /// is open.
        /// </summary>
        public bool IsFloatingBarShown()
        {
            return floatingBar != null;
        }

        private readonly Session session;

        /// <summary>
        /// Starts as an empty Performance, so the first update has an old level to compare against.
        /// </summary>
        private Performance performance = new Performance();

        /// <summary>
        /// This starts an hour back so the first level change is not held back by
        /// NotificationInterval; with an interval of 60 seconds, 3600 is at least 60 and the
        /// balloon shows.
        /// </summary>
        private DateTime lastNotifiedTime = DateTime.Now.AddHours(-1);

        public MainWindowViewModel()
        {
            session = new Session();
            session.Load();
            session.StartWatcher();
            session.SessionChanged += OnSessionChanged;

            // Debug mode 
            try
            {
                string debugMode = ConfigurationManager.AppSettings.Get("debugMode");
                // Only a parsable "debugMode" value of true switches to Mockup. A value such as
                // "yes" makes Boolean.Parse throw, which is traced and leaves the loaded protocol.
                if (debugMode != null && Boolean.Parse(debugMode))
                {
                    session.Protocol = ProtocolTypes.Mockup;
                }
            }
            catch (Exception e)
            {
                TraceLog.TraceException(e);
            }


            PerfMon = new PerformanceMonitor(session);

            OverviewVM = new OverviewViewModel(this.PerfMon);
            // Both child view models receive the Performance instance this view model holds at
            // this point.
            OverviewVM.GlancePerformance.Performance = this.Performance;
            OverviewVM.MainWindowVM = this;

            BarViewModel = new FloatingBarViewModel(this.PerfMon) { Performance = Performance };

            NotifyIconSource = GetNotifyIcon();

            // start monitor asynchronously.
            new Action(() =>
            {
                // BeginInvoke runs Start on a thread-pool thread, so the constructor returns
                // before the monitor has started.
                PerfMon.Start();
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Called when performance is changed
        /// </summary>
        /// <param name="sender">Action sender(that is, PerformanceMonitor instance)</param>
        /// <param name="newPerf">Newly arrived Performance instance</param>
        private void OnPerformanceChanged(object sender, Performance newPerf)
        {
            if (PerfMon == null) return;

            // The old level is read before Performance is replaced, so two updates with the same
            // level show no balloon and trace nothing.
            PerformanceLevel oldLevel = this.Performance.Level;

            bool needNotification = oldLevel != newPerf.Level;

            this.Performance = newPerf;

            if (needNotification)
            {
                if (PerfMon.Configuration.IsNotificationEnabled)
                {
                    // The balloon still passes the interval check in ShowNotificationBalloon,
                    // which may suppress it.
                    SafeDispatcher.SafeInvoke(notifyIcon?.AssociatedObject, ShowNotificationBalloon);
                }

                // The detailed trace lists each category's level and then its items, value first
                // and key second. The Data line below is traced on every level change regardless
                // of this setting.
                if (PerfMon.Configuration.IsLevelGaugeEnabled)
                {
                    TraceLog.TraceInformation("The level of performance state has changed from {0} to {1}",
                        oldLevel, Performance.Level);

                    foreach (KeyValuePair<PerformanceCagetories, PerformanceCategory> pair in this.Performance.Categories)
                    {
                        TraceLog.TraceInformation("  ->{0}: {1}",
                            pair.Key, pair.Value.Level);

                        foreach (var kvp in pair.Value.Items)
                        {
                            TraceLog.TraceInformation("    ->{0}: {1}",
                                kvp.Value, kvp.Key);
                        }
                    }
                }

                TraceLog.TraceInformation("Data:{0}", newPerf.Data.ToString());

            }
        }


        #region Command implementation
        /// <summary>
        /// Gets the ExitApplicationCommand.
        /// </summary>
        public ICommand ExitApplicationCommand
        {
            get
            {
                // Child windows and the tray icon go first. Closing the main window then fires the
                // Closed handler added by MainWindow, which stops and disposes the monitor.
                return GetPropertyWithInit(ref exitApplicationCommand, () => new RelayCommand(p =>
                    {
                        this.overviewWnd?.Close();
                        this.floatingBar?.Close();
                        NotifyIcon.GetAssociatedObject<NotifyIcon>()?.Dispose();
                        System.Windows.Application.Current.MainWindow?.Close();
                    }
                ));
            }
        }

        /// <summary>
        /// Gets the ShowOverviewCommand.
        /// </summary>
        public ICommand ShowOverviewCommand
        {
            get
            {
                return GetPropertyWithInit(ref showOverviewCommand, () => new RelayCommand(p =>
                    {
                        ShowOverview();
                    }
                ));
            }
        }


        /// <summary>
        /// Gets the ShowFloatingCommand.
        /// </summary>
        public RelayCommand ShowFloatingCommand
        {
            get
            {
                return GetPropertyWithInit(ref showFloatingCommand, () => new RelayCommand(
                    p =>
                    {
                        ShowFloatingWindow();
                    }
                ));
            }
        }


        /// <summary>
        /// Gets the ShowBalloonCommand.
        /// </summary>
        public ICommand ShowBalloonCommand
        {
            get
            {
                return GetPropertyWithInit(ref showBalloonCommand, () => new RelayCommand(
                    p =>
                    {
                        ShowNotificationBalloon();
                    }
                ));
            }
        }
        #endregion Command implementation

        /// <summary>
        /// ShowNotificationBalloon checks the notifyIcon field behind this property and shows
        /// nothing while that field is null.
        /// </summary>
        public IAttachableBehavior NotifyIcon
        {
            get
            {
                return GetPropertyWithInit(ref notifyIcon, () => new AttachableBehavior<NotifyIcon>());
            }
        }

        public IAttachableBehavior MainWindow
        {
            get
            {
                return GetPropertyWithInit(ref mainWindow, () =>
                    new AttachableBehavior<Window>()
                    {
                        AttachAction = new Action<Window>(wnd => {

                            // Stop is called before Dispose, and PerfMon keeps its reference
                            // afterwards.
                            wnd.Closed += (s, e) => {
                                // stop monitoring.
                                PerfMon?.Stop();

                                PerfMon?.Dispose();
                            };
                        })
                    });
            }
        }

        public Performance Performance
        {
            get
            {
                return performance;
            }

            set
            {
                SetProperty(ref performance, value, () => Performance);
            }
        }

        public ImageSource NotifyIconSource
        {
            get { return notifyIconSource; }
            set { SetProperty(ref notifyIconSource, value, () => NotifyIconSource); }
        }

        #region Private member functions

        private ImageSource GetNotifyIcon()
        {
            ImageSource icon = null;
            // Without a registered pack scheme the resource URI below cannot be parsed, so null is
            // returned.
            if (UriParser.IsKnownScheme("pack"))
            {
                Uri uri = new Uri(@"pack://application:,,,/Horizon.PerformanceTracker;component/Resources/Horizon_Performance.ico");

                // DelayCreation defers creating the frames until they are used; only their widths
                // are compared below.
                BitmapDecoder bd= System.Windows.Media.Imaging.BitmapDecoder.Create(uri,
                    BitmapCreateOptions.DelayCreation,
                    BitmapCacheOption.Default);

                TraceLog.TraceInformation("GetNotifyIcon: Get icon of client type {0}", session.Client.Type);
                // Application (RDS) sessions from browser or HTML clients get the widest frame in the icon file.
                // Every other client gets a frame sized to the system small-icon metric.
                if (session.Client.SessionType == SessionTypes.Application)
                {
                    if (session.Client.Type == ClientTypes.ChromeNative ||
                        session.Client.Type == ClientTypes.WebClient ||
                        session.Client.Type == ClientTypes.HtmlAccess)
                    {
                        // For frames of 16, 32 and 48 pixels, this returns the 48-pixel one.
                        return bd.Frames.OrderByDescending(f => f.Width).First();
                    }
                }

                int metric = WindowsAPI.GetSystemMetrics(49);
                // If no frame matches the metric, the narrowest frame is taken, for example 16 out
                // of 16, 32 and 48.
                icon =  bd.Frames.SingleOrDefault(f=>f.Width==metric);
                if (icon == null)
                {
                    icon = bd.Frames.OrderBy(f => f.Width).First();
                }
            }
            return icon;
        }

        private void OnSessionChanged(object sender, EventArgs e)
        {
            // The icon is recomputed through SafeDispatcher because the client and session type it
            // depends on may have changed.
            SafeDispatcher.SafeInvoke(null, () =>
            {
                if (sender is Session)
                {
                    NotifyIconSource = GetNotifyIcon();
                }
            });
        }
    

        private void ShowNotificationBalloon()
        {
            DateTime now = DateTime.Now;

            // With NotificationInterval at 30, a call 20 seconds after the last balloon returns
            // here without moving lastNotifiedTime.
            if ((now - lastNotifiedTime).TotalSeconds < PerfMon.Configuration.NotificationInterval)
            {
                return;
            }
            lastNotifiedTime = now;

            if (notifyIcon != null)
            {
                notifyIcon.AssociatedObject.ShowCustomBalloonTip(PerfMon.Configuration.NotificationsAutoHideTime);
            }
        }

        public void ShowOverview()
        {
            // The call is queued through SafeDispatcher without waiting, and at most one overview
            // window exists at a time.
            SafeDispatcher.SafeBeginInvoke(null, () =>
            {
                if (overviewWnd == null)
                {
                    overviewWnd = new OverviewWindow();
                    overviewWnd.DataContext = OverviewVM;

                    // The DataContext and the field are cleared, so the next call builds a new
                    // window bound to the same OverviewVM.
                    overviewWnd.Closed += (o, e) =>
                    {
                        overviewWnd.DataContext = null;
                        overviewWnd = null;
                        GC.Collect();
                    };
                }

                // A visible but minimized window is restored, and a hidden one is shown.
                if (overviewWnd.IsVisible)
                {
                    if (overviewWnd.WindowState == WindowState.Minimized)
                    {
                        overviewWnd.WindowState = WindowState.Normal;
                    }
                }
                else
                {
                    overviewWnd.Show();
                }

                overviewWnd.Activate();
                // Bring the overview window top-most to the desktop
                overviewWnd.Topmost = true;
                // Topmost is turned off again at once, so the window comes to the front but does
                // not stay above other windows.
                overviewWnd.Topmost = false;

                overviewWnd.Focus();
            });

        }

        /// <summary>
        /// Unlike ShowOverview this is not dispatched, so it creates the WPF window on the calling
        /// thread, which must be the UI thread.
        /// </summary>
        private void ShowFloatingWindow()
        {
            if (floatingBar == null)
            {
                floatingBar = new FloatingBarWindow
                {
                    DataContext = BarViewModel,
                    Topmost = true
                };

                // The field is cleared, so IsFloatingBarShown becomes false and the next call
                // creates a new bar.
                floatingBar.Closed += (o, e) =>
                {
                    floatingBar = null;
                    GC.Collect();
                };
            }

            floatingBar.Show();
            floatingBar.Activate();
            floatingBar.Focus();
        }

        #endregion Private member functions
        #region Private fields

        private RelayCommand exitApplicationCommand;
        private RelayCommand showOverviewCommand;
        private RelayCommand showFloatingCommand;
        private RelayCommand showBalloonCommand;
        private AttachableBehavior<NotifyIcon> notifyIcon;
        private AttachableBehavior<Window> mainWindow;
        private ImageSource notifyIconSource;

        #endregion Private fields

        ~MainWindowViewModel()
        {
            // The finalizer removes this view model's handler from the session's SessionChanged
            // event.
            session.SessionChanged -= OnSessionChanged;
        }
    }
}
