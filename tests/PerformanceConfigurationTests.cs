/*
 * Checks how PerformanceConfiguration builds its values from built-in defaults, then from the
 * policy key, then from the option key, where each layer replaces the one before it one item at a
 * time. Each test writes keys through TestSetup and builds a fresh instance with Create, so the
 * registry is read again. Dispose removes both keys, so the next test starts from defaults.
 */
using System;
using System.Globalization;
using Horizon.Agent.Performance;
using Microsoft.Win32;
using Xunit;

namespace Horizon.Tests
{
    public class PerformanceConfigurationTests : IDisposable
    {
        private const string PolicyKey = @"SOFTWARE\Policies\Renvivan\Horizon\Agent\perfTracker";
        private const string OptionKey = @"SOFTWARE\Renvivan\Horizon\Agent\perfTracker";

        public PerformanceConfigurationTests()
        {
            // The shared instance reads the registry once; it is made before the keys exist.
            Assert.NotNull(PerformanceConfiguration.Current);
        }

        public void Dispose()
        {
            // The false argument keeps DeleteSubKeyTree from throwing when a test never created
            // the key.
            Registry.LocalMachine.DeleteSubKeyTree(PolicyKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(OptionKey, false);
        }

        private static PerformanceConfiguration Create()
        {
            // Passing true lets Activator call the non-public constructor. This gives an instance
            // that reads the registry as it is now, unlike the shared Current.
            return (PerformanceConfiguration)Activator.CreateInstance(typeof(PerformanceConfiguration), true);
        }

        [Fact]
        public void DefaultsConvertToMillisecondsFractionsAndBits()
        {
            var config = Create();

            Assert.Equal(5, config.DataCollectionFrequency);
            Assert.Equal(10000, config.NotificationsAutoHideTime);
            // In both tests NotificationInterval comes out as 30 times DataCollectionFrequency: 5
            // gives 150 here, and the policy value 2 gives 60 below.
            Assert.Equal(150, config.NotificationInterval);
            var warning = config.BlastThresholdValues[PerformanceLevel.Warning];
            Assert.Equal(100, warning[PerformanceItem.RoundTrip]);
            Assert.Equal(0.02, warning[PerformanceItem.PacketLoss], 10);
            Assert.Equal(1500000, warning[PerformanceItem.Bandwidth]);
            var error = config.PCoIPThresholdValues[PerformanceLevel.Error];
            Assert.Equal(250, error[PerformanceItem.RoundTrip]);
            Assert.Equal(0.02, error[PerformanceItem.PacketLoss], 10);
            Assert.Equal(512000, error[PerformanceItem.Bandwidth]);
        }

        [Fact]
        public void OptionValuesReplacePolicyValuesWhichReplaceDefaults()
        {
            // Policy values are written as integers and option values as strings, so both kinds
            // must be read; SomethingElse is not a known name and has no effect.
            TestSetup.WriteKey(Registry.LocalMachine, PolicyKey,
                "DataCollectionFrequency", 2,
                "WarningBlastLatencyValue", 150,
                "ErrorBlastLatencyValue", 400);
            TestSetup.WriteKey(Registry.LocalMachine, OptionKey,
                "WarningBlastLatencyValue", "120",
                "ErrorBlastLossValue", "much",
                "WarningBlastBandwidthKbValue", "0.5",
                "SomethingElse", 7);

            var config = Create();

            Assert.Equal(2, config.DataCollectionFrequency);
            Assert.Equal(60, config.NotificationInterval);
            // The option "120" replaces the policy 150. The error latency has no option value, so
            // the policy 400 stays.
            Assert.Equal(120, config.BlastThresholdValues[PerformanceLevel.Warning][PerformanceItem.RoundTrip]);
            Assert.Equal(400, config.BlastThresholdValues[PerformanceLevel.Error][PerformanceItem.RoundTrip]);
            // "much" does not parse, so the Blast error loss is the 0.1 it has without that value,
            // and "0.5" leaves the warning bandwidth at 1500000.
            Assert.Equal(0.1, config.BlastThresholdValues[PerformanceLevel.Error][PerformanceItem.PacketLoss], 10);
            Assert.Equal(1500000, config.BlastThresholdValues[PerformanceLevel.Warning][PerformanceItem.Bandwidth]);
        }

        [Fact]
        public void LossFractionsReadTheSameUnderACommaCulture()
        {
            // Loss is read as a percentage, so "2.5" becomes 0.025. Under de-DE the dot is a group
            // separator, so a culture-dependent parse would read 25 and give 0.25.
            TestSetup.WriteKey(Registry.LocalMachine, OptionKey, "ErrorBlastLossValue", "2.5");
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var config = Create();

                Assert.Equal(0.025, config.BlastThresholdValues[PerformanceLevel.Error][PerformanceItem.PacketLoss], 10);
                Assert.Equal(0.005, config.PCoIPThresholdValues[PerformanceLevel.Warning][PerformanceItem.PacketLoss], 10);
            }
            finally
            {
                // Restored in finally so later tests do not parse under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
