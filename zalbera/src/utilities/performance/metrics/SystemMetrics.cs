/*
 * Reads the machine-wide process and thread counts from the Windows System performance category as
 * float count metrics, exposed through one eagerly created Singleton. If the System category is
 * not found, the object is built with no counters and both properties stay null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using zalbera.utilities.performance.components;

namespace zalbera.utilities.performance.metrics
{
	public class SystemMetrics : CounterMetrics
	{
		private SystemMetrics(PerformanceCounterCategory category, string name) 
            : base(category, name)
		{
            // Create counter snapshot metrics

            foreach (var counter in (category != null ? category.GetCounters() : new PerformanceCounter[0]))
            {
                // Counters are matched by exact name, and any other counter is ignored.
                switch (counter.CounterName)
                {
                    case @"Processes":
                        Add(Processes = new CounterMetricSnapshots<float>(counter, MetricUnits.Count, 1f));
                        break;
                    case @"Threads":
                        Add(Threads = new CounterMetricSnapshots<float>(counter, MetricUnits.Count, 1f));
                        break;
                }
            }
		}

        public MetricSnapshots<float> Processes { get; private set; }

        public MetricSnapshots<float> Threads { get; private set; }

        /// <summary>
        /// SingleOrDefault gives null when the category is absent, and the constructor then uses an
        /// empty counter array. It throws if more than one category has that name.
        /// </summary>
        public static readonly SystemMetrics Singleton = new SystemMetrics(GetCategories().SingleOrDefault(x => string.Equals(x.CategoryName, @"System")), @"System"); 
	}
}
