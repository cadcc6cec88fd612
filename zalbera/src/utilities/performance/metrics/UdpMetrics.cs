/*
 * Tracks UDP datagrams received and sent per second from the UDPv4 performance category as float
 * PerSecond metrics. They are exposed through one eagerly created Singleton named UDP. If the
 * category is missing, no counters are added and both properties stay null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using zalbera.utilities.performance.components;

namespace zalbera.utilities.performance.metrics
{
	public class UdpMetrics : CounterMetrics
	{
		private UdpMetrics(PerformanceCounterCategory category, string name)
			: base(category, name)
		{
			// Create counter snapshot metrics

			foreach (var counter in category == null ? new PerformanceCounter[0] : category.GetCounters())
			{
				// Only these two counter names are wrapped; the category's other counters are
				// skipped.
				switch (counter.CounterName)
				{
					case @"Datagrams Received/sec":
						Add(DatagramsRxPerSecond = new CounterMetricSnapshots<float>(counter, MetricUnits.PerSecond, 1f));
						break;
					case @"Datagrams Sent/sec":
						Add(DatagramsTxPerSecond = new CounterMetricSnapshots<float>(counter, MetricUnits.PerSecond, 1f));
						break;
				}
			}
		}

		public MetricSnapshots<float> DatagramsRxPerSecond { get; private set; }

		public MetricSnapshots<float> DatagramsTxPerSecond { get; private set; }

		/// <summary>
		/// Built during type initialization, so the category lookup has run before Singleton is
		/// first read.
		/// </summary>
		public static readonly UdpMetrics Singleton =  new UdpMetrics(GetCategories().SingleOrDefault(x => string.Equals(x.CategoryName, @"UDPv4")), @"UDP"); 
	}
}
