using System;
using System.Diagnostics;
using System.Linq;
using Horizon.Common.TraceLog;

namespace Horizon.Agent.Performance.Utility
{
    /// <summary>
    ///     This is extension of IPerformanceProvider.
    /// </summary>
    internal static class PerformanceProviderExtension
    {
        // Process category name in Perfmon
        public const string ProcessCategoryName = "Process";
        public const string ProcessIdCounterName = "ID Process";
        public const string ProcessMemoryCounterName = "Working Set - Private";
        public const string ProcessCPUTimeCounterName = "% Processor Time";

        /// <summary>
        ///     Create performance counter.
        /// </summary>
        /// <param name="provider">not referenced.</param>
        /// <param name="category">category name.</param>
        /// <param name="counter">counter name.</param>
        /// <param name="instance">instance name.</param>
        /// <returns>Counter name.</returns>
        public static PerformanceCounter CreateCounter(this IPerformanceProvider provider, string category, string counter, string instance)
        {
            // The first NextValue call takes the baseline sample. Rate counters such as %
            // Processor Time return 0 on their first read, so later reads give real values.
            var perfCounter = new PerformanceCounter(category, counter, instance);
            perfCounter.NextValue();
            return perfCounter;
        }

        /// <summary>  
        ///     Get specified instance name of process category in Performance Counter.
        /// </summary>  
        /// <param name="process">Process type</param>
        /// <param name="instanceName">Return instance name, return null if not find.</param>
        /// <returns>True if found.</returns>
        public static bool GetInstanceName(Process process, out string instanceName)
        {
            var category = new PerformanceCounterCategory(ProcessCategoryName);
            foreach (var name in category.GetInstanceNames())
            {
                // Perfmon names duplicate processes like name#1, so a prefix match can hit several
                // instances. The ID Process counter is what picks the right one.
                if (name.StartsWith(process.ProcessName))
                {
                    try
                    {
                        // Opened read-only. An instance can disappear between listing and opening,
                        // and the resulting exception is logged and that name skipped.
                        using (var counter = new PerformanceCounter(ProcessCategoryName, ProcessIdCounterName, name, true))
                        {
                            if (process.Id == (int) counter.RawValue)
                            {
                                instanceName = name;
                                TraceLog.TraceInformation("Instance name in [{0}] is [{1}]", ProcessCategoryName, instanceName);
                                return true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceLog.TraceException(ex);
                    }
                }
            }

            instanceName = null;
            return false;
        }

        /// <summary>  
        ///     Get the instance name of the process matching the process category.  
        /// </summary>  
        public static bool GetInstanceNameForCurrentSession(string processName, out string instanceName)
        {
            var sid = Process.GetCurrentProcess().SessionId;
            // Only the first process with that name in the caller's session is considered, and
            // false is returned if none exists.
            var process = Process.GetProcessesByName(processName).FirstOrDefault(p => p.SessionId == sid);
            if (process != null)
            {
                return GetInstanceName(process, out instanceName);
            }

            instanceName = null;
            return false;
        }
    }
}
