/*
 * Fills performance data with random values under the Mockup protocol. Open always succeeds, Close
 * does nothing, and each collection call replaces Networking and Encoder with fresh objects.
 */
using Horizon.Agent.Performance;
using System;

namespace Horizon.Agent.Performance.Providers
{
    class EmulatePerformanceProvider : IPerformanceProvider
    {
        public ProtocolTypes Protocol => ProtocolTypes.Mockup;

        /// <summary>
        /// Open never sets this and CollectPerformanceData never checks it, so it changes only when
        /// a caller assigns it.
        /// </summary>
        public bool Available { get; set; }

        public void Close()
        { }

        public bool CollectPerformanceData(ref PerformanceRawData rawData)
        {
            // Seeded from the current millisecond (0 to 999), so calls made within the same
            // millisecond produce identical data.
            Random rand = new Random(DateTime.Now.Millisecond);

            rawData.Networking = new NetworkingStatus();
            // Next(0, 3) gives 0, 1 or 2, cast directly to TransportTypes.
            rawData.Networking.BrokerConnectionType = (TransportTypes)rand.Next(0, 3);
            rawData.Networking.PrimaryTransportType = (TransportTypes)rand.Next(0, 3);
            rawData.Networking.SecondaryTransportType = (TransportTypes)rand.Next(0, 3);
            rawData.Networking.EstimatedBandwidth = rand.Next(0, 5000) * 1024; //Bit, Fake data [0-5Mbps]
            rawData.Networking.RoundTrip = rand.Next(0, 400); //millisecond
            if (rawData.Networking.PrimaryTransportType.HasFlag(TransportTypes.UDP) ||
                rawData.Networking.SecondaryTransportType.HasFlag(TransportTypes.UDP))
            {
                rawData.Networking.PacketLoss = rand.Next(0, 500) * 0.0001;
            }
            // Throughput stays below the estimated bandwidth, which is at most 4999 * 1024; when
            // bandwidth is 0, Next(0, 0) returns 0.
            rawData.Networking.Throughput = rand.Next(0, (int)rawData.Networking.EstimatedBandwidth.Value);

            var systemCPUUsage = (float)rand.NextDouble();
            rawData.Encoder = new EncoderStatus();
            rawData.Encoder.Encoder = "NVIDIA H264";
            rawData.Encoder.SystemCPUUsage = systemCPUUsage;
            // CPU usage is a random fraction of the system figure, so it never exceeds it.
            rawData.Encoder.CPUUsage = systemCPUUsage * (float)rand.NextDouble();
            rawData.Encoder.FramesPerSecond = rand.Next(1, 100);
            rawData.Encoder.AudioOn = rand.NextDouble() > 0.5;

            return true;
        }

        public bool Open() => true;
    }
}
