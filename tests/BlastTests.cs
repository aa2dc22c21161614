/*
 * Checks how Blast status flows from wavedll into PerformanceRawData and into the monitor's
 * rating, and where the wave folder comes from. Each test seeds the encoder, transport and session
 * statuses through WaveDll_SeedStatus, then reads them back through BlastPerformanceProvider or
 * PerformanceMonitor. xUnit makes a new instance for each test and disposes it afterwards, so
 * Dispose runs after every test.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Horizon.Agent.Performance;
using Horizon.Agent.Performance.Providers;
using Horizon.WaveLib.Net;
using Microsoft.Win32;
using Xunit;

namespace Horizon.Tests
{
    /// <summary>
    /// Blast data read through Horizon.WaveLib.Net from the stand-in of wavedll (stubs/wavedll).
    /// </summary>
    public class BlastTests : IDisposable
    {
        [DllImport("libwavedll.so")]
        private static extern int WaveDll_SeedStatus(int componentId, IntPtr data, int size);

        private static void Seed<T>(Wave.WaveComponentID component, T status) where T : struct
        {
            // StructureToPtr copies the struct into unmanaged memory of its marshaled size, and
            // that same size goes to wavedll with the pointer. The buffer is freed in finally even
            // if the call throws.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // false: the buffer is fresh from AllocHGlobal, so it holds no earlier structure
                // to free.
                Marshal.StructureToPtr(status, buffer, false);
                WaveDll_SeedStatus((int)component, buffer, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static void SeedSession(double rttSeconds, uint primaryProtocol)
        {
            // These values feed the expectations below. A frame interval of 0.04 s is expected as
            // 25 frames per second. A throughput of 125000 and a bandwidth of 250000 bytes per
            // second are expected eight times larger, as 1000000 and 2000000.
            Seed(Wave.WaveComponentID.BLAST_AGENT_VNCENCODER, new Wave.BlastVNCEncoderStatus
            {
                encoderName = "BlastCodec",
                frameInterval = 0.04,
                throughput = 125000,
                audioOn = 1,
                audioStarted = true,
            });
            Seed(Wave.WaveComponentID.BLAST_AGENT_TRANSPORT, new Wave.BlastTransportStatus
            {
                primaryProtocol = primaryProtocol,
                secondaryProtocol = 0,
                brokerProtocol = 0,
            });
            Seed(Wave.WaveComponentID.BLAST_AGENT_VNCSESSION, new Wave.BlastVNCSessionStatus
            {
                bandwidthBytesPerSecond = 250000,
                rttSeconds = rttSeconds,
                packetLossPercent = 2.5,
            });
        }

        public void Dispose()
        {
            // The failing-read test uses a zero pointer and size to make a status read fail.
            // Seeding all three components this way means no test can read a status that an
            // earlier test seeded.
            WaveDll_SeedStatus((int)Wave.WaveComponentID.BLAST_AGENT_VNCENCODER, IntPtr.Zero, 0);
            WaveDll_SeedStatus((int)Wave.WaveComponentID.BLAST_AGENT_TRANSPORT, IntPtr.Zero, 0);
            WaveDll_SeedStatus((int)Wave.WaveComponentID.BLAST_AGENT_VNCSESSION, IntPtr.Zero, 0);
        }

        [Fact]
        public void CollectTurnsTheSeededStatusesIntoRawData()
        {
            SeedSession(0.05, (uint)TransportTypes.UDP);
            var provider = new BlastPerformanceProvider();
            var data = new PerformanceRawData();

            Assert.True(provider.Open());
            Assert.True(provider.CollectPerformanceData(ref data));

            Assert.Equal("BlastCodec", data.Encoder.Encoder);
            Assert.Equal(25, data.Encoder.FramesPerSecond.Value, 6);
            Assert.Equal(1000000, data.Networking.Throughput);
            Assert.Equal(2000000, data.Networking.EstimatedBandwidth);
            // rttSeconds 0.05 is expected as 50 milliseconds and packetLossPercent 2.5 as the
            // fraction 0.025. The secondary and broker protocols, seeded as 0, come back as TCP.
            Assert.Equal(50, data.Networking.RoundTrip.Value, 6);
            Assert.Equal(0.025, data.Networking.PacketLoss.Value, 6);
            Assert.Equal(TransportTypes.UDP, data.Networking.PrimaryTransportType);
            Assert.Equal(TransportTypes.TCP, data.Networking.SecondaryTransportType);
            Assert.Equal(TransportTypes.TCP, data.Networking.BrokerConnectionType);
            Assert.True(data.Encoder.AudioOn);
            Assert.True(data.Encoder.AudioStarted);
            provider.Close();
        }

        [Fact]
        public void PacketLossIsLeftOutWithoutUdp()
        {
            SeedSession(0.05, 0);
            var provider = new BlastPerformanceProvider();
            var data = new PerformanceRawData();

            Assert.True(provider.Open());
            Assert.True(provider.CollectPerformanceData(ref data));

            Assert.Equal(TransportTypes.TCP, data.Networking.PrimaryTransportType);
            // With a primary protocol of 0, which reads as TCP, packet loss stays null even though
            // 2.5 percent was seeded.
            Assert.Null(data.Networking.PacketLoss);
            provider.Close();
        }

        [Fact]
        public void AFailingStatusReadClosesTheProvider()
        {
            SeedSession(0.05, 0);
            // After the full seed, only the transport status is made unreadable.
            WaveDll_SeedStatus((int)Wave.WaveComponentID.BLAST_AGENT_TRANSPORT, IntPtr.Zero, 0);
            var provider = new BlastPerformanceProvider();
            var data = new PerformanceRawData();

            Assert.True(provider.Open());
            Assert.False(provider.CollectPerformanceData(ref data));
            // After a failed collection the provider reports itself unavailable, and the second
            // call shows that collecting keeps failing without a new Open.
            Assert.False(provider.Available);
            Assert.False(provider.CollectPerformanceData(ref data));
        }

        [Fact]
        public void TheMonitorRatesBlastDataAgainstTheBlastThresholds()
        {
            // 270 ms is a warning for Blast, where PCoIP would call it an error.
            SeedSession(0.27, 0);
            Performance update = null;
            // The session's protocol picks the thresholds. Because update is read only after the
            // using block, the assertions expect the update to have been raised by the time Stop
            // returns.
            using (var monitor = new PerformanceMonitor(new Session { Protocol = ProtocolTypes.Blast }))
            {
                monitor.PerformanceUpdated += (sender, perf) => update = perf;
                Assert.True(monitor.Start());
                monitor.Stop();
            }

            Assert.Equal(PerformanceLevel.Warning, update.Level);
            Assert.Equal(PerformanceItem.RoundTrip, update.Item);
        }

        [Fact]
        public void TheWaveFolderComesFromTheConfigThenTheRegistryThenTheDefault()
        {
            var folder = Path.GetDirectoryName(typeof(Wave).Assembly.Location);
            var config = typeof(Wave).Assembly.Location + ".config";
            // The registry value is written while the config file is still present, so the first
            // assertion shows that the config wins over it.
            TestSetup.WriteKey(Registry.LocalMachine, WaveEnvironment.BLAST_REGISTRY, WaveEnvironment.BLAST_REGISTRY_INSTALL_KEY, "/opt/blast");
            try
            {
                // With the config in place, the expected folder is the assembly's own folder
                // joined with ".".
                Assert.Equal(Path.Combine(folder, "."), WaveEnvironment.GetWaveDllDirectory());

                // Renaming the config hides it, so the registry value is used next.
                File.Move(config, config + ".off");
                Assert.Equal("/opt/blast", WaveEnvironment.GetWaveDllDirectory());

                // Deleting the key leaves only the built-in default.
                Registry.LocalMachine.DeleteSubKeyTree(WaveEnvironment.BLAST_REGISTRY);
                Assert.Equal(WaveEnvironment.DEFAULT_WAVEDLL_PATH, WaveEnvironment.GetWaveDllDirectory());
            }
            finally
            {
                // The finally block restores the config and removes the key, passing false so that
                // a missing key does not throw. A failure at any step thus leaves neither change
                // behind.
                if (File.Exists(config + ".off"))
                {
                    File.Move(config + ".off", config);
                }
                Registry.LocalMachine.DeleteSubKeyTree(WaveEnvironment.BLAST_REGISTRY, false);
            }
        }
    }
}
