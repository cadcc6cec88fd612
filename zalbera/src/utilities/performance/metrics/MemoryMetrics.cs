/*
 * Exposes the machine's "Memory" performance counter category as one shared metrics object. The
 * Singleton getter builds the instance on first use, under a lock, and logs how long that took.
 * The constructor walks the category's counters and keeps only the four names it recognises. Each
 * kept counter is wrapped in a snapshot series, stored in a typed property and registered with the
 * base class through Add.
 */
using System.Diagnostics;
using System.Linq;
using zalbera.utilities.performance.components;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.utilities.performance.metrics
{
    // see  http://technet.microsoft.com/en-us/library/cc780836(v=ws.10).aspx
    public class MemoryMetrics : CounterMetrics
    {
        /// <summary>
        /// Lock object guarding the lazy creation of _singleton.
        /// </summary>
        private static readonly object _sync = new object();

        private static MemoryMetrics _singleton;

        public static MemoryMetrics Singleton
        {
            get
            {
                // The lock means that concurrent first callers produce one instance, not several.
                lock (_sync)
                {
                    if (_singleton == null)
                    {
                        var dtOld = Time.Elapsed;
                        // SingleOrDefault yields null when no category is named "Memory" and
                        // throws when more than one is. A null category still produces an
                        // instance, but one with no counters.
                        _singleton = new MemoryMetrics(GetCategories().SingleOrDefault(x => string.Equals(x.CategoryName, "Memory")), "Memory");
                        var dtNew = Time.Elapsed;
                        Logger.Log.Error("metrics", "MemoryMetrics.Singleton  elapsed= {0}", (dtNew - dtOld));
                    }

                    return _singleton;
                }
            }
        }

        /// <summary>
        /// With a null category the loop runs over an empty array, so every snapshot property below
        /// stays null.
        /// </summary>
        private MemoryMetrics(PerformanceCounterCategory category, string name)
            : base(category, name)
        {
            foreach (var counter in (category != null ? category.GetCounters() : new PerformanceCounter[0]))
            {
                var counterName = counter.CounterName;
                switch (counterName)
                {
                    // Counter names are matched exactly and case-sensitively. Any other counter in
                    // the category is skipped.
                    case "Available Bytes":
                        var availableBytesSample = new CounterMetricSnapshots<double>(counter, MetricUnits.Bytes, 1.0, true);
                        CounterMetricSnapshots<double> sampleT = availableBytesSample;
                        AvailableBytes = availableBytesSample;
                        Add(sampleT);
                        continue;

                    case "Committed Bytes":
                        var committedBytesSample = new CounterMetricSnapshots<double>(counter, MetricUnits.Bytes, 1.0, true);
                        CounterMetricSnapshots<double> sampleT1 = committedBytesSample;
                        CommittedBytes = committedBytesSample;
                        Add(sampleT1);
                        continue;

                    case "Cache Bytes":
                        var CacheBytesSample = new CounterMetricSnapshots<double>(counter, MetricUnits.Bytes, 1.0, true);
                        CounterMetricSnapshots<double> sampleT2 = CacheBytesSample;
                        CacheBytes = CacheBytesSample;
                        Add(sampleT2);
                        continue;

                    // Unlike the byte counters, this one is given its own display label and a
                    // float sample type.
                    case "% Committed Bytes In Use":
                        var commitedInUse = new CounterMetricSnapshots<float>(counter, "Committed In Use", MetricUnits.Percent, 1.0f, false);
                        CounterMetricSnapshots<float> sampleT3 = commitedInUse;
                        CommittedInUsePercent = commitedInUse;
                        Add(sampleT3);
                        continue;
                }
            }
        }

        /// <summary>
        /// Each property is null when its counter was not found in the category.
        /// </summary>
        public MetricSnapshots<double> AvailableBytes { get; private set; }
        public MetricSnapshots<double> CommittedBytes { get; private set; }
        public MetricSnapshots<double> CacheBytes { get; private set; }
       
        public MetricSnapshots<float> CommittedInUsePercent { get; private set; }
    }
}
