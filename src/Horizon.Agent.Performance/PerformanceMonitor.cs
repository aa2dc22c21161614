/*
 * Periodically samples connection performance for one session and publishes the evaluated result.
 * Start closes any previous provider, creates a provider for the session's current protocol,
 * collects once right away, and starts a timer that collects again every DataCollectionFrequency
 * seconds. Each sample is evaluated against the protocol's thresholds from
 * PerformanceConfiguration and raised through PerformanceUpdated. An AutoResetEvent acts as a
 * gate, so timer ticks run one collection at a time and Stop waits for a running collection before
 * closing the provider. A protocol change reported by the session restarts monitoring with a
 * matching provider.
 */
using System;
using System.Linq;
using System.Threading;
using System.Timers;
using Horizon.Common.TraceLog;

namespace Horizon.Agent.Performance
{
    public class PerformanceMonitor : IDisposable
    {
        /// <summary>
        /// The provider for the current protocol. It is null before Start, after Stop, and when the
        /// protocol has no provider.
        /// </summary>
        IPerformanceProvider provider;
        PerformanceEvaluation evaluation;
        Session session;
        private bool disposed;

        public PerformanceConfiguration Configuration
        {
            get
            {
                return PerformanceConfiguration.Current;
            }
        }

        /// <summary>
        /// Created on first use and then reused; Evaluate builds a new Performance on every call,
        /// so one instance serves every sample.
        /// </summary>
        public PerformanceEvaluation Evaluation
        {
            get
            {
                if (evaluation == null)
                {
                    evaluation = new PerformanceEvaluation();
                }

                return evaluation;
            }
        }

        public Session Session
        {
            get { return session; }
            // Moves the SessionChanged subscription from the old session to the new one. Assigning
            // the same session again does nothing, so this setter never attaches the handler twice
            // to one session.
            private set
            {
                if (session != value)
                {
                    if (session != null)
                    {
                        session.SessionChanged -= OnSessionChanged;
                    }

                    session = value;

                    if (session != null)
                    {
                        session.SessionChanged += OnSessionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Restarts only when the session reports a known protocol that differs from the running
        /// provider's. With no provider, provider?.Protocol is null, so any protocol other than
        /// None triggers Start. Start then runs on whatever thread raised the event.
        /// </summary>
        void OnSessionChanged(object sender, EventArgs e)
        {
            if (this.Session.Protocol != ProtocolTypes.None &&
                this.Session.Protocol != provider?.Protocol)
            {
                TraceLog.TraceInformation("Protocol has changed from {0} to {1}",
                    this.Session.Protocol, provider?.Protocol);
                this.Start();
            }
        }

        public delegate void PerformanceEventHandler<T>(object sender, T newState);

        public event PerformanceEventHandler<Performance> PerformanceUpdated;

        private System.Timers.Timer timer = new System.Timers.Timer();
        /// <summary>
        /// Gate shared by timer ticks and Stop. It starts signaled so the first waiter passes at
        /// once, and each successful WaitOne holds the signal until the holder calls Set.
        /// </summary>
        private AutoResetEvent timerElapsedEvent = new AutoResetEvent(true);

        public PerformanceMonitor(Session session)
        {
            this.Session = session;
            // System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can overlap when
            // a collection runs longer than the interval. Waiting on the gate makes those ticks
            // run one after another.
            timer.Elapsed += new System.Timers.ElapsedEventHandler(
                                (s, e) =>
                                {
                                    // Ticks still queued when the monitor is disposed return here
                                    // without touching the closed gate.
                                    if (disposed)
                                    {
                                        TraceLog.TraceInformation("Timer Elapsed is returned because disposed is {0}", disposed);
                                        return;
                                    }
                                    try
                                    {
                                        TraceLog.TraceDebug("timer waiting for timerElapsedEvent so can CollectPerformance");
                                        if (timerElapsedEvent.WaitOne())
                                        {
                                            TraceLog.TraceDebug("timer get timerElapsedEvent, start to CollectPerformance");
                                            CollectPerformance();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        TraceLog.TraceException(ex);
                                    }
                                    finally
                                    {
                                        TraceLog.TraceDebug("timer set timerElapsedEvent");
                                        // Releases the gate even after an exception in collection,
                                        // so later ticks and Stop are not blocked.
                                        timerElapsedEvent.Set();
                                    }
                                }
                                );
            // The timer interval is in milliseconds: the default of 5 seconds gives 5000.
            timer.Interval = Configuration.DataCollectionFrequency * 1000;
            TraceLog.TraceInformation("Performance CollectPerformance Timer is set to {0}", timer.Interval);
        }

        /// <summary>
        /// On the finalizer path, Dispose(false) only marks the monitor disposed and leaves the
        /// session, timer and provider alone.
        /// </summary>
        ~PerformanceMonitor()
        {
            TraceLog.TraceDebug("PerformanceMonitor is Disposed.");
            Dispose(false);
        }

        /// <summary>
        /// Takes one sample: opens the provider if it is not yet available, fills a fresh
        /// PerformanceRawData through it, evaluates the data and notifies listeners. A failed step
        /// just skips this sample, and the next tick tries again, including reopening the provider.
        /// </summary>
        void CollectPerformance()
        {
            if (provider == null)
            {
                TraceLog.TraceError("provider is {0}, will not do CollectPerformance", provider);
                return;
            }

            TraceLog.TraceDebug("provider Available is {0}", provider?.Available);
            // Open() is called only when Available is not true, because || stops at the first true
            // operand.
            if (provider?.Available == true || provider?.Open() == true)
            {
                PerformanceRawData data = new PerformanceRawData();
                if (provider.CollectPerformanceData(ref data))
                {
                    TraceLog.TraceDebug("Get one perf data: {0}", data.ToString());
                    Performance perf = EvaluatePerformance(data);
                    // EvaluatePerformance returns null for protocols without thresholds, such as
                    // None, and nothing is raised then.
                    if (perf != null)
                    {
                        NotifyPerformanceUpdated(perf);
                    }
                }
            }
        }

        /// <summary>
        /// Calls each subscriber separately through DynamicInvoke on the calling thread: the timer
        /// thread for ticks, or the caller's thread for Start's first sample. An exception from a
        /// handler surfaces wrapped in TargetInvocationException and skips the remaining handlers;
        /// on a tick, the timer handler catches and logs it.
        /// </summary>
        private void NotifyPerformanceUpdated(Performance perf)
        {
            if (this.PerformanceUpdated != null)
            {
                foreach (var handler in this.PerformanceUpdated.GetInvocationList())
                {
                    TraceLog.TraceDebug("Notify Performance Data Updated");
                    handler.DynamicInvoke(new object[] { this, perf });
                }
            }
        }

        /// <summary>
        /// Maps the protocol to a new provider instance. None, or any other unlisted value, yields
        /// null, which makes Start return false.
        /// </summary>
        static IPerformanceProvider CreatePerformanceProvider(ProtocolTypes protocol)
        {
            IPerformanceProvider provider = null;

            switch (protocol)
            {
                case ProtocolTypes.PCoIP:
                    provider = new Providers.PCoIPPerformanceProvider();
                    break;
                case ProtocolTypes.Blast:
                    provider = new Providers.BlastPerformanceProvider();
                    break;
                case ProtocolTypes.Mockup:
                    provider = new Providers.EmulatePerformanceProvider();
                    break;
            }

            if (provider != null)
            {
                TraceLog.TraceInformation("PerformanceProvider {0} is created successfully", protocol);
            }
            else
            {
                TraceLog.TraceError("Invalid propermance provider: {0}", protocol);
            }

            return provider;
        }

        public bool Start()
        {
            TraceLog.TraceInformation("Perf monitor begin to start");

            // Stopping first closes any provider left from a previous Start and halts the timer,
            // so Start can be called again on a protocol change.
            Stop();

            TraceLog.TraceInformation("Starting perf monitor: {0} {1}",
                session.Protocol, Configuration.DataCollectionFrequency);

            provider = CreatePerformanceProvider(session.Protocol);
            if (provider == null)
            {
                return false;
            }

            TraceLog.TraceDebug("Collect performance once");
            // The first sample is taken synchronously, so listeners get data without waiting a
            // full interval.
            CollectPerformance();

            TraceLog.TraceDebug("Start timer...");
            timer.Start();
            TraceLog.TraceInformation("Perf monitor started");

            return true;
        }

        Performance EvaluatePerformance(PerformanceRawData data)
        {
            // Chooses thresholds from the session's protocol, not the provider's; Mockup is judged
            // with the Blast thresholds.
            switch (this.Session.Protocol)
            {
                case ProtocolTypes.PCoIP:
                    return Evaluation.Evaluate(data, Configuration.PCoIPThresholdValues);
                case ProtocolTypes.Blast:
                case ProtocolTypes.Mockup:
                    return Evaluation.Evaluate(data, Configuration.BlastThresholdValues);
                default:
                    break;
            }

            return null;
        }

        public void Stop()
        {
            TraceLog.TraceInformation("Perf monitor begin to stop");

            bool gateTaken = true;
            if (timer != null)
            {
                timer.Stop();
                // Waits up to 2 seconds for a running collection to release the gate, so the
                // provider is not closed while that collection uses it. WaitOne returns false on
                // timeout.
                gateTaken = timerElapsedEvent.WaitOne(2000);
            }

            if (provider != null)
            {
                provider.Close();
                TraceLog.TraceInformation("Perf monitor was stoped: {0}", provider.GetType());
                provider = null;
            }

            // Releases the gate again when the wait above took the signal; a collection that still
            // holds it releases it when it ends.
            if (gateTaken)
            {
                TraceLog.TraceDebug("timerElapsedEvent is set in PerformanceMonitor Stop.");
                timerElapsedEvent.Set();
            }
        }

        /// <summary>
        /// interval is in milliseconds. Zero or a negative value restores the configured frequency,
        /// so 0 gives 5000 with the default. The log records the requested value, not the applied
        /// one.
        /// </summary>
        public void ChangeCollectionFrequency(double interval)
        {
            if (timer != null)
            {
                timer.Interval = interval > 0 ? interval : Configuration.DataCollectionFrequency * 1000;

                TraceLog.TraceInformation("Change time interval: {0}", interval);
            }
        }

        /// <summary>
        /// The disposed flag makes repeat calls do nothing. With disposing true, the monitor also
        /// disposes the session passed to its constructor and closes the timer and the gate, so it
        /// owns that session.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Closes the provider when the caller did not stop the monitor first.
                    Stop();
                    session?.Dispose();
                    timer?.Close();
                    timerElapsedEvent.Close();
                }
                disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Attribute carrying one string key, fixed when the attribute is applied.
    /// </summary>
    internal class SessionDataAttribute : Attribute
    {
        public SessionDataAttribute(string key)
        {
            Key = key;
        }
        public string Key { get; }
    }
}
