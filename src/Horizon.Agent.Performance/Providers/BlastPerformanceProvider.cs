/*
 * Reports performance figures for a Blast session. It combines Windows performance counters for a
 * named process in the current session with encoder, transport and session status read through a
 * Wave object. Open first calls Close, then opens the wave and tries to create three counters. A
 * counter failure is only logged, so Available becomes true whenever the wave opens.
 * CollectPerformanceData needs Available, fills the CPU and RAM fields, then queries encoder,
 * transport and session status in that order; a failed query calls Close and returns false, so the
 * provider stays unavailable until Open runs again.
 */
using Horizon.WaveLib.Net;
using Horizon.Agent.Performance.Utility;
using HorizonTraceLog = Horizon.Common.TraceLog.TraceLog;
using System;
using System.Diagnostics;

namespace Horizon.Agent.Performance.Providers
{
    public class BlastPerformanceProvider : IPerformanceProvider
    {
        #region --- Private ---
        /// <summary>
        /// One Wave instance is reused across Open and Close cycles: Open opens it, Close closes
        /// it, and every status query in CollectPerformanceData goes through it.
        /// </summary>
        private Wave wave = new Wave();

        private PerformanceCounter CPUUsage { get; set; }

        private PerformanceCounter RAMUsage { get; set; }

        private PerformanceCounter SystemCPUUsage { get; set; }

        /// <summary>
        /// Counters are bound to the instance of this process that runs in the current Windows
        /// session; the protected property lets a subclass point them at another process before
        /// Open.
        /// </summary>
        private string processName = "VMBlastW";
        protected string ProcessName
        {
            get { return processName; }
            set { processName = value; }
        }
        #endregion

        public bool Available { get; private set; }

        public ProtocolTypes Protocol => ProtocolTypes.Blast;

        /// <summary>
        /// Close runs at the start of every Open and after any failed status query, so it must cope
        /// with counters that were never created, hence the null-conditional Dispose calls.
        /// </summary>
        public void Close()
        {
            wave.CloseWave();
            CPUUsage?.Dispose();
            RAMUsage?.Dispose();
            SystemCPUUsage?.Dispose();
            CPUUsage = RAMUsage = SystemCPUUsage = null;
            Available = false;
            HorizonTraceLog.TraceInformation($"Blast performance provider was closed successfully.");
        }

        public bool Open()
        {
            // Releasing the previous wave and counters first lets Open be called repeatedly
            // without leaking them.
            Close();

            // Close has already cleared Available, so a failed wave open leaves the provider
            // unusable.
            if (!wave.OpenWave())
            {
                Trace.TraceError("Failed to open wave.");
                return false;
            }

            try
            {
                // With no matching instance the counters stay null, and the CPU and RAM fields
                // later come out null instead of failing.
                if (PerformanceProviderExtension.GetInstanceNameForCurrentSession(ProcessName, out string instanceName))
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


            // Reached even when counter creation failed or threw; only a wave open failure keeps
            // Available false.
            Available = true;
            HorizonTraceLog.TraceInformation($"Blast performance provider was opened successfully.");
            return true;
        }

        public bool CollectPerformanceData(ref PerformanceRawData rawData)
        {
            if (!Available)
            {
                HorizonTraceLog.TraceError($"Blast provider does not collect data because NOT Available.");
                return false;
            }

            // Collect CPU & RAM usage
            try
            {
                // A process's % Processor Time sums over all logical processors, so it is divided
                // by the processor count and scaled to a 0..1 fraction; for example, 200 on 8
                // processors gives 200 / 8 * 0.01 = 0.25. A null counter yields null, and any
                // exception here is logged while collection goes on to the wave queries.
                rawData.Encoder.CPUUsage = (this.CPUUsage?.NextValue() / Environment.ProcessorCount) * 0.01f;
                rawData.Encoder.RAMUsage = this.RAMUsage?.NextValue();
                // The _Total processor counter is already on a 0..100 scale, so it only needs
                // scaling by 0.01, e.g. 35 becomes 0.35.
                rawData.Encoder.SystemCPUUsage = this.SystemCPUUsage?.NextValue() * 0.01f;
            }
            catch (Exception ex)
            {
                HorizonTraceLog.TraceError("Exception occurs when getting CPU & memory data.");
                HorizonTraceLog.TraceException(ex);
            }

            Wave.BlastVNCEncoderStatus status = default(Wave.BlastVNCEncoderStatus);
            if (!wave.GetEncoderStatus(ref status))
            {
                HorizonTraceLog.TraceError("Cannot get wave encoder status.");
                Close();
                return false;
            }

            rawData.Encoder.Encoder = status.encoderName;
            // FramesPerSecond is the reciprocal of the frame interval; a zero interval is skipped
            // to avoid dividing by zero, leaving whatever FramesPerSecond rawData already held.
            if (status.frameInterval != 0)
            {
                rawData.Encoder.FramesPerSecond = 1 / status.frameInterval;
            }

            rawData.Networking.Throughput = status.throughput * 8;  //convert byte -> bit
            // audioOn arrives as a number; any nonzero value counts as on.
            rawData.Encoder.AudioOn = status.audioOn != 0;
            rawData.Encoder.AudioStarted = status.audioStarted;
            rawData.Encoder.Bandwidth = status.bandwidth;

            Wave.BlastTransportStatus transportStatus = default(Wave.BlastTransportStatus);
            if (!wave.GetTransportStatus(ref transportStatus))
            {
                HorizonTraceLog.TraceError("Cannot get wave transport status.");
                Close();
                return false;
            }

            // When careful when converting a value from the WAVE API to our TransportTypes. We need to map Unknown (0) -> TCP (1) as Unknown is not supported by the UI.
            rawData.Networking.PrimaryTransportType = (TransportTypes)(transportStatus.primaryProtocol == 0u ? (uint)TransportTypes.TCP : transportStatus.primaryProtocol);
            // Secondary and broker values get the same Unknown-to-TCP mapping; any other value is
            // cast directly, so the wave numbering is taken to match TransportTypes.
            rawData.Networking.SecondaryTransportType = (TransportTypes)(transportStatus.secondaryProtocol == 0u ? (uint)TransportTypes.TCP : transportStatus.secondaryProtocol);
            rawData.Networking.BrokerConnectionType = (TransportTypes)(transportStatus.brokerProtocol == 0u ? (uint)TransportTypes.TCP : transportStatus.brokerProtocol);

            Wave.BlastVNCSessionStatus sessionStatus = default(Wave.BlastVNCSessionStatus);
            if (!wave.GetSessionStatus(ref sessionStatus))
            {
                HorizonTraceLog.TraceError("Cannot get wave session status.");
                Close();
                return false;
            }

            rawData.Networking.EstimatedBandwidth = sessionStatus.bandwidthBytesPerSecond * 8;   //convert byte -> bit
            rawData.Networking.RoundTrip = sessionStatus.rttSeconds * 1000;     //convert second -> millisecond

            // Packet loss is reported only when either transport includes the UDP flag; otherwise
            // PacketLoss keeps its previous value.
            if (rawData.Networking.PrimaryTransportType.HasFlag(TransportTypes.UDP) || rawData.Networking.SecondaryTransportType.HasFlag(TransportTypes.UDP))
            {
                // For example, 2.5 percent becomes 0.025.
                rawData.Networking.PacketLoss = sessionStatus.packetLossPercent * 0.01;     //Convert percent -> double value
            }

            return true;
        }
    }
}
