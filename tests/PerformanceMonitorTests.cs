/*
 * Checks that Start with the Mockup protocol raises PerformanceUpdated once before returning and
 * then again on the collection timer until Stop. It also checks that Start with RDP returns false
 * without raising it.
 */
using System.Collections.Generic;
using System.Threading;
using Horizon.Agent.Performance;
using Xunit;

namespace Horizon.Tests
{
    public class PerformanceMonitorTests
    {
        [Fact]
        public void EmulatedDataIsSampledAtOnceThenOnTheTimerUntilStopped()
        {
            var updates = new List<Performance>();
            using (var monitor = new PerformanceMonitor(new Session { Protocol = ProtocolTypes.Mockup }))
            {
                // The handler locks the list because timer updates can arrive on another thread.
                monitor.PerformanceUpdated += (sender, perf) => { lock (updates) { updates.Add(perf); } };

                Assert.True(monitor.Start());
                Assert.Single(updates);
                var first = updates[0];
                // Mockup data is evaluated against the Blast thresholds from Current.
                var expected = monitor.Evaluation.Evaluate(first.Data, PerformanceConfiguration.Current.BlastThresholdValues);
                Assert.Equal(expected.Level, first.Level);
                Assert.Equal(expected.Item, first.Item);
                Assert.NotNull(first.Data.Encoder.FramesPerSecond);

                monitor.ChangeCollectionFrequency(20);
                // Polls for up to about two seconds for two more timer updates.
                for (int i = 0; i < 100 && updates.Count < 3; i++)
                {
                    Thread.Sleep(20);
                }
                Assert.True(updates.Count >= 3);

                monitor.Stop();
                int count;
                // The count is taken after Stop, and 200 ms later it must be unchanged.
                lock (updates) { count = updates.Count; }
                Thread.Sleep(200);
                Assert.Equal(count, updates.Count);
            }
        }

        [Fact]
        public void StartWithoutAProviderForTheProtocolFails()
        {
            var updates = 0;
            using (var monitor = new PerformanceMonitor(new Session { Protocol = ProtocolTypes.RDP }))
            {
                monitor.PerformanceUpdated += (sender, perf) => updates++;

                // No update is raised when Start fails.
                Assert.False(monitor.Start());
                Assert.Equal(0, updates);
            }
        }
    }
}
