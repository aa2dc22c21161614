/*
 * Reports PCoIP session performance by refreshing session statistics through a PCoIPPipe and
 * reading CPU and RAM from Windows counters for the server process in the current session. Open
 * always sets Available and returns true, even when the counters cannot be created.
 * CollectPerformanceData requires Available, asks the pipe to collect, converts its figures into
 * rawData units and adds fixed transport types and encoder name. An exception during collection
 * closes the provider, so later calls fail until Open runs again, while a plain pipe failure only
 * returns false.
 */
using Horizon.WaveLib.Net;
using Horizon.Agent.Performance.Utility;
using HorizonTraceLog = Horizon.Common.TraceLog.TraceLog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Utility = Horizon.Agent.Performance.Utility;

namespace Horizon.Agent.Performance.Providers
{
    public class PCoIPPerformanceProvider : IPerformanceProvider
    {
        #region --- Private ---

        const string NetworkCategory = "PCoIP Session Network Statistics";

        const string ImangingCategory = "PCoIP Session Imaging Statistics";

        /// <summary>
        /// GetInstanceName searches the instances of this category.
        /// </summary>
        const string GeneralCategory = "PCoIP Session General Statistics";

        Utility.PCoIPPipe pcoipPipe = new Utility.PCoIPPipe();

        private PerformanceCounter CPUUsage { get; set; }

        private PerformanceCounter RAMUsage { get; set; }

        private PerformanceCounter SystemCPUUsage { get; set; }

        /// <summary>
        /// Counters are bound to the instance of this process in the current Windows session; a
        /// subclass can change it through ProcessName before Open.
        /// </summary>
        private string processName = "pcoip_server_win32";
        protected string ProcessName
        {
            get { return processName; }
            set { processName = value; }
        }
        #endregion

        #region IPerformanceProvider Members
        public ProtocolTypes Protocol => ProtocolTypes.PCoIP;

        public bool Available { get; private set; }

        /// <summary>
        /// Clears Available and releases the counters, which Open creates again; the pipe is kept.
        /// </summary>
        public void Close()
        {
            CPUUsage?.Dispose();
            RAMUsage?.Dispose();
            SystemCPUUsage?.Dispose();
            CPUUsage = RAMUsage = SystemCPUUsage = null;
            Available = false;
            HorizonTraceLog.TraceInformation($"PCoIP performance provider was closed successfully.");
        }

        public bool CollectPerformanceData(ref PerformanceRawData rawData)
        {
            if (!Available)
            {
                HorizonTraceLog.TraceError($"PCoIP provider does not collect data because NOT Available.");
                return false;
            }

            try
            {
                // A pipe failure returns false without calling Close, so Available stays true and
                // the next call tries the pipe again.
                if (!pcoipPipe.CollectSessionPerfData())
                {
                    return false;
                }

                // For example, 5000 from the pipe becomes 5,000,000 bits.
                rawData.Networking.EstimatedBandwidth = pcoipPipe.EstimatedBandwidth * 1000L;   //Pcoip -> Bit
                rawData.Networking.PacketLoss = pcoipPipe.PacketLoss * 0.01;    //Percent -> Double value
                rawData.Networking.RoundTrip = pcoipPipe.RoundTrip; //In millisecond

                // Receive and transmit are summed before conversion, e.g. 300 + 200 becomes
                // 500,000 bits.
                rawData.Networking.Throughput = (pcoipPipe.RX + pcoipPipe.TX) * 1000L;  //Kbs -> bit
                rawData.Encoder.FramesPerSecond = pcoipPipe.FramesPerSecond;    //FPS(Frame/Second)

                //Hard code: PCoIP use this protocol only.
                rawData.Networking.BrokerConnectionType = TransportTypes.TCP;   //TCP
                rawData.Networking.PrimaryTransportType = TransportTypes.TCPUDP;   
                rawData.Networking.SecondaryTransportType = TransportTypes.TCPUDP;

                rawData.Encoder.Encoder = "PCoIP";

                // Collect CPU & memory usage
                rawData.Encoder.CPUUsage = (this.CPUUsage?.NextValue() / Environment.ProcessorCount) * 0.01f;
                // RAM and both CPU fields come out null when Open could not create the counters.
                rawData.Encoder.RAMUsage = this.RAMUsage?.NextValue();
                // _Total is already on a 0..100 scale, so scaling by 0.01 gives a fraction, e.g.
                // 35 becomes 0.35.
                rawData.Encoder.SystemCPUUsage = this.SystemCPUUsage?.NextValue() * 0.01f;

                return true;
            }
            catch (Exception ex)
            {
                HorizonTraceLog.TraceException(ex);
                // Close clears Available, so each later call returns false until Open is called
                // again.
                Close();
            }

            return false;
        }

        public bool Open()
        {
            // Releases counters from a previous Open so repeated calls do not leak them.
            Close();
            
            try
            {
                string instanceName = null;
                // Counters are created only when the process has an instance in this session;
                // otherwise they stay null and collection reports null CPU and RAM.
                if (PerformanceProviderExtension.GetInstanceNameForCurrentSession(ProcessName, out instanceName))
                {
                    CPUUsage = PerformanceProviderExtension.CreateCounter(this, "Process", "% Processor Time", instanceName);
                    RAMUsage = PerformanceProviderExtension.CreateCounter(this, "Process", "Working Set - Private", instanceName);
                    SystemCPUUsage =
                        PerformanceProviderExtension.CreateCounter(this, "processor", "% Processor Time", "_Total");
                }
                else
                {
                    HorizonTraceLog.TraceError("Failed get CPU & memory usage of {0} from Windows perfmon", ProcessName);
                }
            }
            catch (Exception ex)
            {
                HorizonTraceLog.TraceError("Exception occurs to query CPU & memory from Windows perfmon");
                HorizonTraceLog.TraceException(ex);
            }


            // Set even when counter creation failed or threw, so Open always returns true.
            Available = true;
            HorizonTraceLog.TraceInformation($"PCoIP performance provider was opened successfully.");
            return true;
        }
        #endregion

        /// <summary>
        /// Finds the General Statistics instance named "PCoIP Session &lt;sid&gt; &lt;user&gt;"
        /// whose sid equals this process's session id, e.g. "PCoIP Session 3 user" in session 3;
        /// returns null when none matches or the category cannot be read.
        /// </summary>
        private string GetInstanceName()
        {
            try
            {
                int currSessionId = Process.GetCurrentProcess().SessionId;

                PerformanceCounterCategory category = new PerformanceCounterCategory(GeneralCategory);
                Regex regex = new Regex(@"PCoIP Session (?<sid>\d+) (?<user>.+)", RegexOptions.IgnoreCase);

                return category.GetInstanceNames().FirstOrDefault(name =>
                {
                    Match match = regex.Match(name);
                    if (match.Success)
                    {
                        int sid = -1;
                        // TryParse rejects a sid too large for int without throwing, so that
                        // instance is simply skipped.
                        return int.TryParse(match.Result("${sid}"), out sid) && sid == currSessionId;
                    }

                    return false;
                });
            }
            catch (Exception ex)
            {
                HorizonTraceLog.TraceException(ex);
                return null;
            }
        }
    }
}
