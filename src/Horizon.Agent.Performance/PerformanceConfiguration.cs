/*
 * Holds the agent's performance-tracking settings as one process-wide instance, created when the
 * type is first used. Every setting starts with a built-in default. The constructor then reads
 * registry values under HKLM, first from a policy key and then from an options key. Each
 * recognized value name overwrites the stored value, so an options value wins over a policy value
 * of the same name. The typed properties parse the stored values on read, fall back to the default
 * when a value is missing or unparseable, and convert them into the units the monitor and
 * evaluator use.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using Horizon.Common.TraceLog;

namespace Horizon.Agent.Performance
{
    public class PerformanceConfiguration
    {
        /// <summary>
        /// The single shared instance, assigned by the static constructor and returned by Current.
        /// </summary>
        static PerformanceConfiguration current;

        /// <summary>
        /// Preferred policy location; GetPolicyRegistryKey reads policies from here only when this
        /// key exists under HKLM.
        /// </summary>
        readonly string policyRegistryRenvivan = @"SOFTWARE\Policies\Renvivan\Horizon\Agent\perfTracker";
        /// <summary>
        /// Fallback policy location, used when the preferred key is missing or cannot be probed.
        /// </summary>
        readonly string policyRegistryKeyDefault = @"SOFTWARE\Policies\EvteTo, Inc.\VMware VDM\Agent\perfTracker";
        /// <summary>
        /// Non-policy options key, loaded after the policy key so that its values take precedence.
        /// </summary>
        readonly string optionRegistryKey = @"SOFTWARE\Renvivan\Horizon\Agent\perfTracker";

        /// <summary>
        /// Registry value names. Each one is also a key in policies, and Load matches names found
        /// in the registry against them with the dictionary's default, case-sensitive comparison.
        /// </summary>
        const string GPO_DataCollectionFrequency = "DataCollectionFrequency";
        const string GPO_EnableNotifications = "EnableNotifications";
        const string GPO_NotificationAutoHideTime = "NotificationsAutoHideTime";
        const string GPO_NotificationInterval = "NotificationsInterval";

        const string GPO_PCoIPLatencyWarningValue = "WarningPCoIPLatencyValue";
        const string GPO_PCoIPLatencyErrorValue = "ErrorPCoIPLatencyValue";
        const string GPO_PCoIPLossWarningValue = "WarningPCoIPLossValue";
        const string GPO_PCoIPLossErrorValue = "ErrorPCoIPLossValue";

        const string GPO_PCoIPBandwidthKbErrorValue = "ErrorPCoIPBandwidthKbValue";
        const string GPO_PCoIPBandwidthKbWarningValue = "WarningPCoIPBandwidthKbValue";

        const string GPO_BlastLatencyWarningValue = "WarningBlastLatencyValue";
        const string GPO_BlastLatencyErrorValue = "ErrorBlastLatencyValue";
        const string GPO_BlastLossWarningValue = "WarningBlastLossValue";
        const string GPO_BlastLossErrorValue = "ErrorBlastLossValue";

        const string GPO_BlastBandwidthKbErrorValue = "ErrorBlastBandwidthKbValue";
        const string GPO_BlastBandwidthKbWarningValue = "WarningBlastBandwidthKbValue";

        /// <summary>
        /// Each entry pairs a loaded value (null until a registry value of that name is read) with
        /// a default. The loss defaults are strings, so ConvertToDouble parses them the same
        /// invariant-culture way as registry text; the other defaults are ints. Load accepts only
        /// names present here.
        /// </summary>
        Dictionary<string, GPO> policies = new Dictionary<string, GPO>
        {
            { GPO_DataCollectionFrequency, new GPO(null, 5)},
            { GPO_EnableNotifications, new GPO(null, 0)},
            { GPO_NotificationAutoHideTime, new GPO(null, 10)},
            { GPO_NotificationInterval, new GPO(null, 30)},

            { GPO_PCoIPLatencyWarningValue, new GPO(null, 100)},
            { GPO_PCoIPLatencyErrorValue, new GPO(null, 250)},
            { GPO_PCoIPLossWarningValue, new GPO(null, "0.5")},
            { GPO_PCoIPLossErrorValue, new GPO(null, "2")},

            { GPO_PCoIPBandwidthKbErrorValue, new GPO(null, 512)},
            { GPO_PCoIPBandwidthKbWarningValue, new GPO(null, 1500)},

            { GPO_BlastLatencyWarningValue, new GPO(null, 100)},
            { GPO_BlastLatencyErrorValue, new GPO(null, 300)},
            { GPO_BlastLossWarningValue, new GPO(null, "2")},
            { GPO_BlastLossErrorValue, new GPO(null, "10")},

            { GPO_BlastBandwidthKbErrorValue, new GPO(null, 512)},
            { GPO_BlastBandwidthKbWarningValue, new GPO(null, 1500)},
        };

        /// <summary>
        /// Runs once, before the type is first used, so Current is populated before any caller
        /// reads it.
        /// </summary>
        static PerformanceConfiguration()
        {
            if (current == null)
            {
                current = new PerformanceConfiguration();
            }
        }

        private PerformanceConfiguration()
        {
            // Order matters: the policy key is loaded first and the options key second, so for a
            // name set in both, the options value is kept.
            string policyRegistryKey = GetPolicyRegistryKey();
            Load(policyRegistryKey);
            Load(optionRegistryKey);
        }

        /// <summary>
        /// Chooses between the two policy paths by probing whether the preferred one opens. The
        /// probe key is disposed at once, and only the path string is returned.
        /// </summary>
        private string GetPolicyRegistryKey()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(policyRegistryRenvivan))
                {
                    if (key != null)
                    {
                        return policyRegistryRenvivan;
                    }
                    return policyRegistryKeyDefault;
                }
            }
            catch (Exception ex)
            {
                // An exception while probing is logged and handled the same way as a missing key.
                TraceLog.TraceException(ex);
                return policyRegistryKeyDefault;
            }
        }

        /// <summary>
        /// Copies every value under HKLM\subKeyPath whose name is known into policies, replacing
        /// whatever an earlier Load stored. Unknown names are logged and skipped, and a missing key
        /// is logged and leaves all values unchanged. An exception stops the loop and is logged,
        /// keeping values copied before it. The threshold tables are cached on first read, so a
        /// Load after that does not change them.
        /// </summary>
        public void Load(string subKeyPath)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(subKeyPath))
                {
                    if (key != null)
                    {
                        foreach (var valueName in key.GetValueNames())
                        {
                            // GetValue returns the raw registry object, for example an int for a
                            // DWORD or a string for a string value. Conversion to a number is
                            // deferred to ConvertToInt or ConvertToDouble.
                            var value = key.GetValue(valueName);
                            if (policies.ContainsKey(valueName))
                            {
                                policies[valueName].Value = value;
                                TraceLog.TraceInformation("GPO: {0} {1}", valueName, value);
                            }
                            else
                            {
                                TraceLog.TraceInformation("Ignoring unknown GPO: {0} {1}", valueName, value);
                            }
                        }
                    }
                    else
                    {
                        TraceLog.TraceInformation("Unable to open registry: {0}", subKeyPath);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceLog.TraceException(ex);
            }
        }

        public static PerformanceConfiguration Current
        {
            get
            {
                return current;
            }
        }

        public bool IsNotificationEnabled
        {
            get
            {
                return (false);
            }
        }

        public bool IsLevelGaugeEnabled
        {
            get
            {
                return (false);
            }
        }

        /// <summary>
        /// Seconds between samples; the monitor multiplies this by 1000 for its timer. The default
        /// is 5, and a registry value that does not parse as a whole number also gives 5.
        /// </summary>
        public int DataCollectionFrequency
        {
            get
            {
                return ConvertToInt(GPO_DataCollectionFrequency);
            }
            // Stores the int as the raw value; ConvertToInt later reads it back through ToString
            // and parsing.
            private set
            {
                policies[GPO_DataCollectionFrequency].Value = value;
            }
        }

        /// <summary>
        /// Converts the seconds setting to milliseconds: the default 10 gives 10000.
        /// </summary>
        public int NotificationsAutoHideTime
        {
            get
            {
                return ConvertToInt(GPO_NotificationAutoHideTime) * 1000;
            }
        }

        /// <summary>
        /// Multiplies the configured count by the collection frequency: with the defaults, 30 * 5 =
        /// 150.
        /// </summary>
        public int NotificationInterval
        {
            get
            {
                return ConvertToInt(GPO_NotificationInterval) * DataCollectionFrequency;
            }
        }

        /// <summary>
        /// Built on the first read of PCoIPThresholdValues and kept for the life of the instance.
        /// </summary>
        System.Collections.Generic.Dictionary<PerformanceLevel, PerformanceThreshold> pcoipThresholdValues;

        public System.Collections.Generic.Dictionary<PerformanceLevel, PerformanceThreshold> PCoIPThresholdValues
        {
            get
            {
                if (pcoipThresholdValues == null)
                {
                    pcoipThresholdValues = new System.Collections.Generic.Dictionary<PerformanceLevel, PerformanceThreshold>();

                    // Units are normalized for PerformanceEvaluation. Latency is used as given,
                    // loss percent becomes a fraction ("0.5" becomes 0.005), and the Kb bandwidth
                    // value is scaled by 1000 (1500 becomes 1500000).
                    pcoipThresholdValues.Add(
                        PerformanceLevel.Warning,
                        new PerformanceThreshold
                        {
                            { PerformanceItem.RoundTrip, ConvertToInt(GPO_PCoIPLatencyWarningValue)} ,
                            { PerformanceItem.PacketLoss, ConvertToDouble(GPO_PCoIPLossWarningValue) * 0.01},
                            { PerformanceItem.Bandwidth, ConvertToInt(GPO_PCoIPBandwidthKbWarningValue) * 1000}
                        });

                    // PCoIP error defaults: latency 250, loss "2" becomes 0.02, bandwidth 512
                    // becomes 512000.
                    pcoipThresholdValues.Add(
                        PerformanceLevel.Error,
                        new PerformanceThreshold
                        {
                            { PerformanceItem.RoundTrip, ConvertToInt(GPO_PCoIPLatencyErrorValue)} ,
                            { PerformanceItem.PacketLoss, ConvertToDouble(GPO_PCoIPLossErrorValue) * 0.01},
                            { PerformanceItem.Bandwidth, ConvertToInt(GPO_PCoIPBandwidthKbErrorValue) * 1000},
                        });
                }
                return pcoipThresholdValues;
            }
        }

        /// <summary>
        /// Cached the same way as pcoipThresholdValues; the monitor also uses this table for the
        /// Mockup protocol.
        /// </summary>
        System.Collections.Generic.Dictionary<PerformanceLevel, PerformanceThreshold> blastThresholdValues;

        public System.Collections.Generic.Dictionary<PerformanceLevel, PerformanceThreshold> BlastThresholdValues
        {
            get
            {
                if (blastThresholdValues == null)
                {
                    blastThresholdValues = new System.Collections.Generic.Dictionary<PerformanceLevel, PerformanceThreshold>();

                    // Blast warning defaults: latency 100, loss "2" becomes 0.02, bandwidth 1500
                    // becomes 1500000.
                    blastThresholdValues.Add(
                        PerformanceLevel.Warning,
                        new PerformanceThreshold
                        {
                            { PerformanceItem.RoundTrip, ConvertToInt(GPO_BlastLatencyWarningValue)} ,
                            { PerformanceItem.PacketLoss, ConvertToDouble(GPO_BlastLossWarningValue) * 0.01},
                            { PerformanceItem.Bandwidth, ConvertToInt(GPO_BlastBandwidthKbWarningValue) * 1000}
                        });

                    // Blast error defaults: latency 300, loss "10" becomes 0.1, bandwidth 512
                    // becomes 512000.
                    blastThresholdValues.Add(
                        PerformanceLevel.Error,
                        new PerformanceThreshold
                        {
                            { PerformanceItem.RoundTrip, ConvertToInt(GPO_BlastLatencyErrorValue)} ,
                            { PerformanceItem.PacketLoss, ConvertToDouble(GPO_BlastLossErrorValue) * 0.01},
                            { PerformanceItem.Bandwidth, ConvertToInt(GPO_BlastBandwidthKbErrorValue) * 1000},
                        });
                }
                return blastThresholdValues;
            }
        }

        /// <summary>
        /// Parses the stored value's text with Int32.TryParse in the current culture. A null value,
        /// or text that is not a whole number, yields the default instead: "7" gives 7, while "7.5"
        /// or "abc" for DataCollectionFrequency gives 5. A name not in policies throws
        /// KeyNotFoundException.
        /// </summary>
        int ConvertToInt(string key)
        {
            var item = policies[key];
            int val = 0;
            if (item.Value != null && Int32.TryParse(item.Value.ToString(), out val))
            {
                return val;
            }

            return Convert.ToInt32(item.DefaultValue);
        }

        /// <summary>
        /// Parses with the invariant culture, so "0.5" is a half whatever the machine's decimal
        /// separator.
        /// </summary>
        double ConvertToDouble(string key)
        {
            var item = policies[key];
            double val = 0;
            if (item.Value != null && Double.TryParse(item.Value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out val))
            {
                return val;
            }

            // Defaults are stored as strings such as "0.5", so this fallback conversion also uses
            // the invariant culture.
            return Convert.ToDouble(item.DefaultValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One setting: Value is what the registry supplied (null when nothing was read), and
        /// DefaultValue is what the converters fall back to.
        /// </summary>
        class GPO
        {
            public object Value { get; set; }
            public object DefaultValue { get; set; }

            public GPO(object value, object defValue)
            {
                Value = value;
                DefaultValue = defValue;
            }
        }
    }

}
