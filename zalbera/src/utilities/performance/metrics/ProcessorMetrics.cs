/*
 * Exposes processor, user and kernel time percentages from the Windows Processor performance
 * category, with one object per counter instance. Instances builds the list once under a lock,
 * using every instance name that contains an underscore and dropping the underscore for the
 * display name. Singleton then picks the one instance from that list whose name contains Total and
 * caches it. Both properties share one lock; because the lock is reentrant, Singleton can read
 * Instances while holding it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Presentation.Core.Utilities;
using zalbera.utilities.performance.components;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.utilities.performance.metrics
{
	public class ProcessorMetrics : CounterMetrics
	{
		private ProcessorMetrics(PerformanceCounterCategory category, string instance, string friendlyInstanceName)
			: base(category, @"Processor", friendlyInstanceName)
		{
			// Create counter snapshot metrics

			var scale = 1.0f;

			foreach (var counter in category.GetCounters(instance))
			{
				switch (counter.CounterName)
				{
					case @"% Processor Time":		// The percentage of elapsed time that the processor spent executing non-idle threads.
						// The percent counters pass false for ignoreFirstMeasure, where the
						// shorter constructor defaults to true.
						Add(ProcessorPercent = new CounterMetricSnapshots<float>(counter, @"Processor Time", MetricUnits.Percent, scale, false));
						break;
					case @"% User Time":            // The percentage of elapsed time that the processor spent executing code in user mode.
						Add(UserPercent = new CounterMetricSnapshots<float>(counter, @"User Time", MetricUnits.Percent, scale, false));
						break;
					case @"% Privileged Time":      // The percentage of elapsed time that the processor spent executing code in privileged mode. 
						Add(KernelPercent = new CounterMetricSnapshots<float>(counter, @"Kernel Time", MetricUnits.Percent, scale, false));
						break;
				}
			}
		}

		public MetricSnapshots<float> ProcessorPercent
		{
			get;
			private set;
		}

		public MetricSnapshots<float> UserPercent
		{
			get;
			private set;
		}

		public MetricSnapshots<float> KernelPercent
		{
			get;
			private set;
		}

		private static ProcessorMetrics _singleton;

		public static ProcessorMetrics Singleton
		{
			get
			{
				lock (_sync)
				{
					if (_singleton == null)
					{
						var e0 = Time.Elapsed;
						// Single throws unless exactly one instance name contains Total.
						_singleton = Instances.Single(x => x.Instance.Contains("Total"));
						var e1 = Time.Elapsed;
						Logger.Log.Error("metrics", "ProcessorMetrics.Singleton  elapsed= {0}", e1 - e0);
					}

					return _singleton;
				}
			}
		}

		public static IEnumerable<ProcessorMetrics> Instances
		{
			get
			{
				lock (_sync)
				{
					// The build is triggered only by an empty list, so if no name matches, the
					// scan runs again on every later call.
					if (!_instances.Any())
					{
						foreach (var category in GetCategories().Where(x => string.Equals(x.CategoryName, @"Processor")))
						{
							// Only names that contain an underscore are kept; for example, _Total
							// is kept and displayed as Total.
							foreach (var instanceName in category.GetInstanceNames().Where(x => x.Contains("_")))
							{
								_instances.Add(new ProcessorMetrics(category, instanceName, instanceName.Replace("_", string.Empty)));
							}
						}
					}

					// Returns the shared list itself rather than a copy.
					return _instances;
				}
			}
		}

		private static readonly IList<ProcessorMetrics> _instances = new List<ProcessorMetrics>();
		private static readonly object _sync = new object();
	}
}
