using Horizon.Common.MVVM;
using Horizon.Common.TraceLog;
using Horizon.PerformanceTracker.Log;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Horizon.PerformanceTracker.ViewModels;

namespace Horizon.PerformanceTracker
{
    internal class CommandArgs
    {
        public bool HideGUI { get; set; }
    }

    /// <summary>
    /// Application Code Behind.
    /// </summary>
    public partial class App : Application
    {
        private Mutex singleInstance = null;
        private AutoResetEvent exitEvent = new AutoResetEvent(false);
        private CommandArgs commandArgs = new CommandArgs();
        private EventWaitHandle showUIEvent = null;

        static App()
        {
            // Limit the number of worker threads in the thread pool relative to the processor count,
            // keeping the current maximum for IO completion threads.
            int maxWorkerThreads, maxIOThreads;
            // For example, 4 processors cap worker threads at 20.
            ThreadPool.GetMaxThreads(out maxWorkerThreads, out maxIOThreads);
            ThreadPool.SetMaxThreads(Environment.ProcessorCount * 5, maxIOThreads);
        }

        public App()
        {
            // Catch unhandled exceptions to dump to file and shut down application.
            AppDomain.CurrentDomain.UnhandledException += delegate(object s, System.UnhandledExceptionEventArgs e)
            {
                RecordUnhandledException(s, e.ExceptionObject as Exception);
            };
            Current.DispatcherUnhandledException += delegate(object s, DispatcherUnhandledExceptionEventArgs e)
            {
                RecordUnhandledException(s, e.Exception);
            };
        }

        /// <summary>
        /// Causes the application object to perform any pre-run and initialization.
        /// </summary>
        /// <param name="e">StartupEventArgs.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            this.ApplyTheme("Default");

            // Parse any command args that were passed to application on launch.
            ParseCommandArgs(e);

            // Ensure only one instance of PerformanceTracker is running per session on machine.
            bool createdNew = false;

            // If the mutex creation throws, createdNew stays false and the finally block shuts
            // this launch down.
            try
            {
                var process = Process.GetCurrentProcess();

                // Uniquely identify this application per session using SysInternal naming convention.
                // http://technet.microsoft.com/en-us/sysinternals/dd581625.aspx
                {
                    string mutexName = string.Format(@"Local\PerformanceTracker-Session-{0}-{1}", process.SessionId, "{7C2F8B77-5920-40BA-86BE-4026E074226E}");
                    // createdNew is false when the name already exists in this session; the field
                    // keeps the handle open while the app runs.
                    this.singleInstance = new Mutex(true, mutexName, out createdNew);
                }
                {
                    string eventName = string.Format(@"Local\PerformanceTracker-Session-{0}-{1}", process.SessionId, "{30C96B2E-C516-47D6-A8E0-C57259EB881D}");
                    // Every launch opens the same named event; a later launch sets it to wake the
                    // running copy's watcher thread.
                    this.showUIEvent = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                }
            }
            finally
            {
                // We succeeded in creating a mutex for this PerformanceTracker which implies
                // no other instance is running in this session.
                if (createdNew)
                {
                    // Set only for the first instance, so a later launch never creates a main
                    // window.
                    this.StartupUri = new Uri(@"Views\MainWindow.xaml", UriKind.Relative);

                    // Only the first instance opens the trace log; 10 * 1024 * 1024 is 10,485,760
                    // bytes.
                    Horizon.Common.TraceLog.TraceLog.Instance = new AsyncFileTraceLog("PerfTracker")
                    {
                        MaximumFileSize = 10 * 1024 * 1024, // Limit log files to 10MB each.
                    };

                    new Thread(() =>
                    {
                        try
                        {
                            // exitEvent must stay at index 0: WaitAny returns the lowest signaled
                            // index, so exit wins when both are set.
                            WaitHandle[] handles = new WaitHandle[] { this.exitEvent, this.showUIEvent };
                            while (true)
                            {
                                int handle = WaitHandle.WaitAny(handles);
                                if (handle == 0)
                                {
                                    break;
                                }
                                else
                                {
                                    SafeDispatcher.SafeInvoke(null, delegate()
                                        {
                                            var mainWindow = Current.MainWindow;
                                            // The main window's DataContext must be a
                                            // MainWindowViewModel or this cast throws.
                                            var mainWindowViewModel = (MainWindowViewModel)mainWindow.DataContext;
                                            
                                            var command = mainWindowViewModel.ShowOverviewCommand;
                                            if (command.CanExecute(this))
                                            {
                                                command.Execute(this);
                                            }
                                        }
                                    );
                                }
                            }
                        }
                        catch { }
                    })
                    {
                        // A background thread does not keep the process alive after shutdown.
                        IsBackground = true
                    }.Start();
                }

                // Show UI except for when hidden from command args.
                if (!this.commandArgs.HideGUI)
                {
                    // The auto-reset event stays set until a wait consumes it, so the signal
                    // survives if the watcher is not waiting yet. In a later launch it wakes the
                    // running copy.
                    showUIEvent.Set();
                }

                // Already running another instance. Close.
                if (!createdNew)
                {
                    // No StartupUri was set, so no window opens before shutdown.
                    this.Shutdown();
                }
            }
        }

        /// <summary>
        /// Handle any unhandled exceptions by logging to file and shutting down the application.
        /// </summary>
        /// <param name="sender">Exception Sender</param>
        /// <param name="ex">Exception</param>
        private static void RecordUnhandledException(object sender, Exception ex)
        {
            try
            {
                Horizon.Common.TraceLog.TraceLog.TraceError("Unhandled Exception:");
                Horizon.Common.TraceLog.TraceLog.TraceException(ex);

                var process = Process.GetCurrentProcess();
                // Session id, process id and local time to the second keep dumps from different
                // sessions and processes apart.
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Horizon", "PerfTracker", string.Format(@"Dump-{0}-{1}-{2}.dmp", process.SessionId, process.Id, DateTime.Now.ToString(@"yyMMddHHmmss")));
                Horizon.Common.TraceLog.TraceLog.WriteDumpFile(process, path);
            }
            finally
            {
                // In finally so the app closes even if logging or writing the dump throws.
                Current.Shutdown();
            }
        }

        /// <summary>
        /// Triggered when the application is shutting down.
        /// </summary>
        /// <param name="e">ExitEventArgs</param>
        protected override void OnExit(ExitEventArgs e)
        {
            // Signals the watcher thread to leave its loop before the handles it waits on are
            // closed.
            this.exitEvent.Set();
            if (this.showUIEvent != null)
            {
                this.showUIEvent.Close();
            }
            if (this.singleInstance != null)
            {
                // Closing the handle lets a later launch in this session create the mutex anew.
                this.singleInstance.Close();
            }
            this.exitEvent.Close();

            Horizon.Common.TraceLog.TraceLog.Exit();
            base.OnExit(e);
        }

        /// <summary>
        /// Parse command args from startup and apply settings.
        /// </summary>
        /// <param name="e">StartupEventArgs</param>
        private void ParseCommandArgs(StartupEventArgs e)
        {
            // The match is exact and case-sensitive; other arguments are ignored.
            if (e.Args.Contains("-hideUI"))
            {
                this.commandArgs.HideGUI = true;
            }
        }
    }
}
