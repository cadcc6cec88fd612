using System;
using System.Diagnostics;
using System.Linq;
using Crestron.Zalbera.Common.Impl;
using Crestron.Zalbera.Presentation.Core.Utilities;
using zalbera.app;
using zalbera.utilities.performance.components;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.utilities.performance.metrics
{
	/// <summary>
	/// Wraps the "Process" performance counters for this application's own process instance,
	/// located by process ID rather than by instance name alone.
	/// </summary>
	public class ProcessMetrics : CounterMetrics
	{
		private const string CategoryName = "Process";

		private static ProcessMetrics _singleton;

		public static ProcessMetrics Singleton
		{
			get
			{
				lock (_sync)
				{
					if (_singleton == null)
					{
						// Lookup time is logged because enumerating counter categories and
						// instances can be slow.
						var e0 = Time.Elapsed;
						var appName = UpdaterViewModel.AppName.ToLower();
						var id = Process.GetCurrentProcess().Id;

						// Several process instances can share the application's name (they get
						// "#1"-style suffixes), so each candidate's "ID Process" counter is
						// compared with the current process ID.
						foreach (var category in GetCategories().Where(x => string.Equals(x.CategoryName, CategoryName)))
						{
							foreach (var instanceName in category.GetInstanceNames().Where(x => x.ToLower().Contains(appName)))
							{
								using (var c = new PerformanceCounter(CategoryName, "ID Process", instanceName, true))
								{
									// The first instance whose ID matches wins; if none matches,
									// the singleton stays null and the search runs again on the
									// next access.
									if ((int) c.RawValue == id)
									{
										_singleton = new ProcessMetrics(category, instanceName, instanceName);
										break;
									}
								}
							}

							// Leaves the outer category loop once the inner loop has found the
							// match.
							if (_singleton != null)
							{
								break;
							}
						}

						var e1 = Time.Elapsed;
						Logger.Log.Info("metrics", "ProcessMetrics.Singleton  elapsed= {0}  name= {1}  instances= {2}", e1 - e0, appName, _singleton);
					}

					// May be null when no matching instance exists, so callers must check for it.
					return _singleton;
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

		public MetricSnapshots<float> WorkingSetPrivate
		{
			get;
			private set;
		}

		public MetricSnapshots<float> ThreadCount
		{
			get;
			private set;
		}

		public MetricSnapshots<float> IoBytesReadPerSecond
		{
			get;
			private set;
		}

		public MetricSnapshots<float> IoBytesWritePerSecond
		{
			get;
			private set;
		}

		public MetricSnapshots<float> IoDataBytesPerSecond
		{
			get;
			private set;
		}

		public MetricSnapshots<float> IoOtherBytesPerSecond
		{
			get;
			private set;
		}

		private ProcessMetrics(PerformanceCounterCategory category, string instance, string friendlyInstanceName)
			: base(category, CategoryName, friendlyInstanceName)
		{
			// The processor time metrics of the process are scaled by the processor count.
			var scale = (float)(1.0 / Environment.ProcessorCount);

			// Create counter snapshot metrics
			foreach (var counter in category.GetCounters(instance))
			{
				switch (counter.CounterName)
				{
					case @"% Processor Time":	// The percentage of elapsed time that all of the threads of this process used the processor to execute instructions.
						// The last argument turns off the ignore-first-measure default, unlike
						// most other counters here, so the first sample of these percentages is
						// kept.
						Add(ProcessorPercent = new CounterMetricSnapshots<float>(counter, @"Processor Time", MetricUnits.Percent, scale, false));
						break;

					case @"% User Time":	// The percentage of elapsed time that all of process threads spent executing code in user mode.
						Add(UserPercent = new CounterMetricSnapshots<float>(counter, @"User Time", MetricUnits.Percent, scale, false));
						break;

					case @"% Privileged Time":	// The percentage of elapsed time that all of process threads spent executing code in privileged mode. 
						Add(KernelPercent = new CounterMetricSnapshots<float>(counter, @"Kernel Time", MetricUnits.Percent, scale, false));
						break;

					case @"Working Set - Private": // The size of Virtual memory mapping to the physical memory used by the process that cannot be shared with other processes.
						// A scale of 1 keeps the raw byte value.
						Add(WorkingSetPrivate = new CounterMetricSnapshots<float>(counter, MetricUnits.Bytes, 1f));
						break;

					case @"Thread Count": // The number of threads currently active in this process.
						Add(ThreadCount = new CounterMetricSnapshots<float>(counter, MetricUnits.Count, 1f));
						break;

					case @"IO Read Bytes/sec": // The rate the process is reading bytes from I/O operations.
						// A scale of 8 turns bytes per second into bits per second, to match the
						// BitsPerSecond unit; 1,000 B/s reads as 8.00 kb/s.
						Add(IoBytesReadPerSecond = new CounterMetricSnapshots<float>(counter, MetricUnits.BitsPerSecond, 8));
						break;

					case @"IO Write Bytes/sec": // The rate the process is writing bytes to I/O operations.
						Add(IoBytesWritePerSecond = new CounterMetricSnapshots<float>(counter, MetricUnits.BitsPerSecond, 8));
						break;

					case @"IO Data Bytes/sec": // The rate the process is reading and writing bytes in I/O operations.
						Add(IoDataBytesPerSecond = new CounterMetricSnapshots<float>(counter, MetricUnits.BitsPerSecond, 8));
						break;

					case @"IO Other Bytes/sec": // The rate the process is issuing bytes to I/O operations that do not involve data such as control operations.
						Add(IoOtherBytesPerSecond = new CounterMetricSnapshots<float>(counter, MetricUnits.BitsPerSecond, 8));
						break;
				}
			}
		}

		/// <summary>
		/// One lock guards the lazy singleton so concurrent first callers build a single instance.
		/// </summary>
		private static readonly object _sync = new object();
	}
}
