/*
 * Turns one raw performance sample into graded results. PerformanceEvaluation runs three
 * networking checks (bandwidth, packet loss, round trip) against a table of per-level thresholds.
 * For each category it records the highest level reached and which items reached each level.
 * Performance then reports the highest level across categories and the combined items at that
 * level, alongside the raw sample it was built from. Measurements are nullable, and a missing
 * measurement never crosses a threshold.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Horizon.Agent.Performance
{
    /// <summary>
    /// Maps each measured item to its limit, in the units the configuration produces: bandwidth
    /// scaled by 1000, and loss as a fraction.
    /// </summary>
    public class PerformanceThreshold : Dictionary<PerformanceItem, double>
    {
    }

    public class PerformanceEvaluation
    {
        /// <summary>
        /// The checks run in this order against the same Networking category. Bandwidth is worse
        /// when below its limit, and the other two when above. The measurements are nullable, and a
        /// null compares false, so it is never counted as worse.
        /// </summary>
        private List<EvaluationItem> detectionItems = new List<EvaluationItem>
        {
            new EvaluationItem
            {
                Category = PerformanceCagetories.Networking,
                Item = PerformanceItem.Bandwidth,
                IsWorseThan = (data, t) => {
                    return data.Networking.EstimatedBandwidth < t;
                }
            },

            new EvaluationItem
            {
                Category = PerformanceCagetories.Networking,
                Item = PerformanceItem.PacketLoss,
                IsWorseThan = (data, t) => {
                    return data.Networking.PacketLoss > t;
                }
            },

            new EvaluationItem
            {
                Category = PerformanceCagetories.Networking,
                Item = PerformanceItem.RoundTrip,
                IsWorseThan = (data, t) => {
                    return data.Networking.RoundTrip > t;
                }
            }
        };

        class EvaluationItem
        {
            public PerformanceCagetories Category { get; set; }

            public PerformanceItem Item { get; set; }

            public Func<PerformanceRawData, double, bool> IsWorseThan { get; set; }

            /// <summary>
            /// Returns false instead of throwing when the check, the level or the item is missing,
            /// so an incomplete threshold table simply disables that check.
            /// </summary>
            private bool IsWorseThanThreshold(PerformanceRawData data, Dictionary<PerformanceLevel, PerformanceThreshold> thresholds, PerformanceLevel level)
            {
                if (IsWorseThan == null)
                {
                    return false;
                }

                if (!thresholds.ContainsKey(level))
                {
                    return false;
                }

                var threshold = thresholds[level];

                if (!threshold.ContainsKey(Item))
                {
                    return false;
                }

                return IsWorseThan(data, threshold[Item]);
            }

            /// <summary>
            /// Error is tested first, so a value past both limits is recorded only at Error. The
            /// Warning and Good branches only raise the category level, which keeps a higher level
            /// set by an earlier check on the same category. Example with the Blast defaults: loss
            /// 0.03 is not above 0.1 but is above 0.02, so PacketLoss is added at Warning.
            /// </summary>
            public void Evaluate(ref Performance perf, Dictionary<PerformanceLevel, PerformanceThreshold> thresholds)
            {
                var category = perf.GetCategory(Category);

                if (IsWorseThanThreshold(perf.Data, thresholds, PerformanceLevel.Error))
                {
                    category.Level = PerformanceLevel.Error;
                    category.AddItem(PerformanceLevel.Error, Item);
                }
                else if (IsWorseThanThreshold(perf.Data, thresholds, PerformanceLevel.Warning))
                {
                    if (category.Level < PerformanceLevel.Warning)
                    {
                        category.Level = PerformanceLevel.Warning;
                    }
                    category.AddItem(PerformanceLevel.Warning, Item);
                }
                else
                {
                    if (category.Level < PerformanceLevel.Good)
                    {
                        category.Level = PerformanceLevel.Good;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new Performance on every call, so separate samples never share categories;
        /// GetCategory creates categories on demand.
        /// </summary>
        public Performance Evaluate(PerformanceRawData perfData, Dictionary<PerformanceLevel, PerformanceThreshold> thresholds)
        {
            var perf = new Performance { Data = perfData };

            foreach (var item in detectionItems)
            {
                item.Evaluate(ref perf, thresholds);
            }

            return perf;
        }
    }

    public class NetworkingStatus
    {
        public double? EstimatedBandwidth { get; set; }
        public double? Throughput { get; set; }
        public double? PacketLoss { get; set; }
        public double? RoundTrip { get; set; }
        public TransportTypes PrimaryTransportType { get; set; }
        public TransportTypes SecondaryTransportType { get; set; }
        public TransportTypes BrokerConnectionType { get; set; }
        /// <summary>
        /// The fraction of the estimated bandwidth in use: throughput 600 over an estimate of 1500
        /// gives 0.4. The result is null when either value is missing or when the estimate is zero,
        /// which avoids dividing by zero.
        /// </summary>
        public double? BandwidthUsage
        {
            get
            {
                if (EstimatedBandwidth.HasValue)
                {
                    if(Throughput.HasValue)
                    {
                        if (EstimatedBandwidth.Value != 0)
                            return Throughput.Value / EstimatedBandwidth.Value;
                    }
                    
                }

                return null;
            }
        }
    }

    public class EncoderStatus
    {
        public string Encoder { get; set; }
        public float? CPUUsage { get; set; }
        public float? RAMUsage { get; set; }
        public float? SystemCPUUsage { get; set; }
        public double? Bandwidth { get; set; }
        public bool? AudioStarted { get; set; }
        public bool? AudioOn { get; set; }
        public double? FramesPerSecond { get; set; }
    }

    public class PerformanceRawData
    {
        NetworkingStatus networking;
        EncoderStatus encoder;

        /// <summary>
        /// The getters create an empty status object on first read, so they never return null.
        /// Setting null through the internal setter just makes the next read create a new one.
        /// </summary>
        public NetworkingStatus Networking { get { if (networking == null) { networking = new NetworkingStatus(); } return networking; } internal set { networking = value; } }

        public EncoderStatus Encoder { get { if (encoder == null) { encoder = new EncoderStatus(); } return encoder; } internal set { encoder = value; } }

        /// <summary>
        /// Uses reflection to list every property of each status object as Name:value pairs
        /// separated by spaces. Nullable values arrive boxed as their underlying type, so a set
        /// double? or float? prints with at most two decimals (123.456 prints 123.46), and a null
        /// prints N/A. Computed properties such as BandwidthUsage are included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder("");

            var properties = GetType().GetProperties();

            foreach (var item in properties)
            {
                var innerObject = item.GetValue(this, null);
                if (innerObject == null)
                {
                    continue;
                }

                var innerProperties = innerObject.GetType().GetProperties();
                foreach (var innerItem in innerProperties)
                {
                    try
                    {
                        var value = innerItem.GetValue(innerObject, null);
                        if ((value is double) || (value is float))
                        {
                            strBuilder.Append(String.Format("{0}:{1:0.##} ", innerItem.Name, value));
                        }
                        else
                        {
                            strBuilder.Append(String.Format("{0}:{1} ", innerItem.Name, value ?? "N/A"));
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            return strBuilder.ToString();
        }
    }

    public class PerformanceCategory
    {
        public PerformanceLevel Level { get; set; }

        /// <summary>
        /// One entry per level; the value is a combination of items, not a single item.
        /// </summary>
        Dictionary<PerformanceLevel, PerformanceItem> items = new Dictionary<PerformanceLevel, PerformanceItem>();

        public Dictionary<PerformanceLevel, PerformanceItem> Items
        {
            get { return items; }
        }

        /// <summary>
        /// Merges with bitwise OR, so adding RoundTrip at Warning after PacketLoss leaves
        /// PacketLoss | RoundTrip under Warning.
        /// </summary>
        public void AddItem(PerformanceLevel level, PerformanceItem item)
        {
            if (Items.ContainsKey(level))
            {
                Items[level] |= item;
            }
            else
            {
                Items.Add(level, item);
            }
        }

        /// <summary>
        /// Returns None for a level that has no items.
        /// </summary>
        public PerformanceItem GetItem(PerformanceLevel level)
        {
            if (Items.ContainsKey(level))
            {
                return Items[level];
            }

            return PerformanceItem.None;
        }

        public void ClearItem(PerformanceLevel level)
        {
            if (Items.ContainsKey(level))
            {
                Items.Remove(level);
            }
        }
    }

    public class Performance
    {
        Dictionary<PerformanceCagetories, PerformanceCategory> categories = new Dictionary<PerformanceCagetories, PerformanceCategory>();

        public Dictionary<PerformanceCagetories, PerformanceCategory> Categories
        {
            get { return categories; }
        }

        /// <summary>
        /// The highest level over all categories, starting from Unknown; with no categories the
        /// result is Unknown.
        /// </summary>
        public PerformanceLevel Level
        {
            get
            {
                PerformanceLevel max = PerformanceLevel.Unknown;

                foreach (var category in Categories.Values)
                {
                    if (category.Level > max)
                    {
                        max = category.Level;
                    }
                }

                return max;
            }
        }

        public PerformanceCategory GetCategory(PerformanceCagetories category)
        {
            if(!Categories.ContainsKey(category))
            {
                // A new category starts at Unknown, so the first check can raise it to any level.
                Categories.Add(category, new PerformanceCategory { Level = PerformanceLevel.Unknown});
            }
            return Categories[category];
        }

        /// <summary>
        /// Combines the items each category recorded at the overall Level, so items recorded only
        /// at a lower level are left out.
        /// </summary>
        public PerformanceItem Item
        {
            get
            {
                PerformanceItem item = PerformanceItem.None;

                foreach (var category in Categories.Values)
                {
                    item |= category.GetItem(this.Level);
                }

                return item;
            }
        }

        /// <summary>
        /// Starts as an empty sample, so Data is null only if it is set to null.
        /// </summary>
        PerformanceRawData data = new PerformanceRawData();

        public PerformanceRawData Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
            }
        }
    }
}
