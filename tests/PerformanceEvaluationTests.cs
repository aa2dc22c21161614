/*
 * Runs PerformanceEvaluation against fixed Warning and Error thresholds and checks how item
 * results roll up into a category and then into Performance. A category's level only rises, and
 * its items are kept per level as combinable flags. Performance reports its worst level with only
 * the items recorded at that level.
 */
using System.Collections.Generic;
using Horizon.Agent.Performance;
using Xunit;

namespace Horizon.Tests
{
    public class PerformanceEvaluationTests
    {
        /// <summary>
        /// Round trip and loss fail when above a limit, and bandwidth fails when below one. For
        /// example, 2000000 passes both bandwidth limits, while 100000 is under the 512000 error
        /// limit.
        /// </summary>
        private static readonly Dictionary<PerformanceLevel, PerformanceThreshold> Thresholds = new Dictionary<PerformanceLevel, PerformanceThreshold>
        {
            { PerformanceLevel.Warning, new PerformanceThreshold { { PerformanceItem.RoundTrip, 100 }, { PerformanceItem.PacketLoss, 0.02 }, { PerformanceItem.Bandwidth, 1500000 } } },
            { PerformanceLevel.Error, new PerformanceThreshold { { PerformanceItem.RoundTrip, 300 }, { PerformanceItem.PacketLoss, 0.1 }, { PerformanceItem.Bandwidth, 512000 } } },
        };

        /// <summary>
        /// Builds raw data holding only the three networking values and evaluates it against
        /// Thresholds with a new evaluator.
        /// </summary>
        private static Performance Evaluate(double? bandwidth, double? loss, double? roundTrip)
        {
            var data = new PerformanceRawData();
            data.Networking.EstimatedBandwidth = bandwidth;
            data.Networking.PacketLoss = loss;
            data.Networking.RoundTrip = roundTrip;
            return new PerformanceEvaluation().Evaluate(data, Thresholds);
        }

        [Fact]
        public void AnItemPastBothLimitsIsRecordedOnlyAtError()
        {
            // A round trip of 400 is past both 100 and 300. It is recorded under Error alone, so
            // the warning items stay None.
            var category = Evaluate(2000000, 0, 400).GetCategory(PerformanceCagetories.Networking);

            Assert.Equal(PerformanceLevel.Error, category.Level);
            Assert.Equal(PerformanceItem.RoundTrip, category.GetItem(PerformanceLevel.Error));
            Assert.Equal(PerformanceItem.None, category.GetItem(PerformanceLevel.Warning));
        }

        [Fact]
        public void ACategoryLevelOnlyRisesAndWarningsAreMerged()
        {
            // Bandwidth is at Error before the two warnings and the passing item come.
            var perf = Evaluate(100000, 0.05, 150);
            var category = perf.GetCategory(PerformanceCagetories.Networking);

            // Loss 0.05 and round trip 150 each pass the warning limit but not the error one. They
            // are merged as flags while the level stays Error, and Performance reports only the
            // Bandwidth error.
            Assert.Equal(PerformanceLevel.Error, category.Level);
            Assert.Equal(PerformanceItem.PacketLoss | PerformanceItem.RoundTrip, category.GetItem(PerformanceLevel.Warning));
            Assert.Equal(PerformanceLevel.Error, perf.Level);
            Assert.Equal(PerformanceItem.Bandwidth, perf.Item);
        }

        [Fact]
        public void MissingValuesPass()
        {
            // With every value null no limit is crossed, so Level moves from Unknown to Good.
            var perf = Evaluate(null, null, null);

            Assert.Equal(PerformanceLevel.Good, perf.Level);
            Assert.Equal(PerformanceItem.None, perf.Item);
        }

        [Fact]
        public void PerformanceReportsTheWorstLevelAndOnlyItsItems()
        {
            var perf = new Performance();
            Assert.Equal(PerformanceLevel.Unknown, perf.Level);

            var networking = perf.GetCategory(PerformanceCagetories.Networking);
            networking.Level = PerformanceLevel.Warning;
            networking.AddItem(PerformanceLevel.Warning, PerformanceItem.RoundTrip);
            var encoder = perf.GetCategory(PerformanceCagetories.EncoderCPU);
            encoder.Level = PerformanceLevel.Warning;
            encoder.AddItem(PerformanceLevel.Warning, PerformanceItem.EncoderCPU);
            Assert.Equal(PerformanceItem.RoundTrip | PerformanceItem.EncoderCPU, perf.Item);

            // Once the encoder reaches Error, both warning items drop out of Item even though they
            // are still recorded at Warning.
            encoder.Level = PerformanceLevel.Error;
            encoder.AddItem(PerformanceLevel.Error, PerformanceItem.SystemCPU);
            Assert.Equal(PerformanceLevel.Error, perf.Level);
            Assert.Equal(PerformanceItem.SystemCPU, perf.Item);
        }
    }
}
