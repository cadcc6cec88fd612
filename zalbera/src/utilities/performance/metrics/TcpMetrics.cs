/*
 * Tracks TCP segments received, sent and retransmitted per second from the TCPv4 performance
 * category, each as a float PerSecond metric. The data is exposed through one eagerly created
 * Singleton named TCP. If the category is missing, the object has no counters and its three
 * properties stay null.
 */
using System;
using System.Diagnostics;
using System.Linq;
using zalbera.utilities.performance.components;

namespace zalbera.utilities.performance.metrics
{
	public class TcpMetrics : CounterMetrics
	{
		private TcpMetrics(PerformanceCounterCategory category, string name)
			: base(category, name)
		{
			// Create counter snapshot metrics

			foreach (var counter in (category != null ? category.GetCounters() : new PerformanceCounter[0]))
			{
				// Counters are matched by exact name; no other counter of the category is added.
				switch (counter.CounterName)
				{
					case @"Segments Received/sec":
						// Scale 1 keeps the rate as read; for example, 250 formats as 250 /sec.
						Add(SegmentsRxPerSecond = new CounterMetricSnapshots<float>(counter, MetricUnits.PerSecond, 1f));
						break;
					case @"Segments Sent/sec":
						Add(SegmentsTxPerSecond = new CounterMetricSnapshots<float>(counter, MetricUnits.PerSecond, 1f));
						break;
					case @"Segments Retransmitted/sec":
						Add(SegmentsRetransmittedPerSecond = new CounterMetricSnapshots<float>(counter, MetricUnits.PerSecond, 1f));
						break;
				}
			}
		}

		public MetricSnapshots<float> SegmentsRxPerSecond { get; private set; }

		public MetricSnapshots<float> SegmentsTxPerSecond { get; private set; }

		public MetricSnapshots<float> SegmentsRetransmittedPerSecond { get; private set; }

		/// <summary>
		/// Only IPv4 counters are read, and the display name TCP differs from the category name
		/// TCPv4.
		/// </summary>
		public static readonly TcpMetrics Singleton = new TcpMetrics(GetCategories().SingleOrDefault(x => string.Equals(x.CategoryName, @"TCPv4")), @"TCP");

	}
}
