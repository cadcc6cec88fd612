/*
 * Shows memory figures for the diagnostics performance page. LoadMetrics fills the two metrics
 * fields from their singletons. LoadCharts adds a series that reads the process field, so it adds
 * nothing unless LoadMetrics found a process singleton first. Each figure property passes a
 * metrics object, a counter selector and a statistic selector to GetFormatted. Update then raises
 * change notices so bound views re-read those figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;

using Crestron.Zalbera.Presentation.Core.Utilities;


using zalbera.dialogs.diagnostics.pages.performance.charts;

using zalbera.utilities.performance.components;
using zalbera.utilities.performance.metrics;

using LiveCharts;
using LiveCharts.Wpf;

namespace zalbera.dialogs.diagnostics.pages.performance
{
	/// <summary>
	/// Lists system memory and this application's private working set; only the application series
	/// is charted.
	/// </summary>
	public class MemoryMetricViewModel : MetricViewModel
	{
		private ProcessMetrics _process;
		private MemoryMetrics _memory;

		private readonly MetricChartViewModel _chart;

		private bool _showChart = true;				

		//***************************
		public MemoryMetricViewModel ()
		{
			// Vertical labels within 0.005 of zero print "0", so 0.003 shows "0" and 2048 gets a
			// byte-unit format; the axis is pinned to start at zero.
			_chart = new MetricChartViewModel
			{	HorizontalLabelFormmatter = HorizontalLabel,
				VerticalLabelFormmatter = v => Math.Abs (v) > 0.005 ? MetricFormat<double>.Format (v, MetricUnits.Bytes) : "0",
				VerticalMin = 0
			};

			Add (_chart);

			// Starts collapsed, which through OnIsExpandedChanged also hides the chart.
			IsExpanded = false;
		}		


		/// <summary>
		/// Total memory is read and formatted on every get, not cached.
		/// </summary>
		public string Title	{	get	{	return string.Format ("Memory · {0}", MetricFormat<double>.Format (SystemInfo.Computer.TotalMemory, MetricUnits.Bytes)); }	}
		public bool ShowChart 
		{	get	{	return _showChart;	}
			set	{	UpdateProperty (ref _showChart, value);	}
		}

		public ScreenEx Chart {	get { return _chart; }	}
		public override IEnumerable<Metrics> MetricsList
		{
			get
			{
				// Either singleton may be null, so each is yielded only when loaded.
				if (_process != null) yield return _process;
				if (_memory != null) yield return _memory;
			}
		}


		//*** system ***
		public string SystemCurrent
		{	get	{	return GetFormatted<MemoryMetrics, double> (_memory, m => m.AvailableBytes, s => s.Statistics.Current);	}	}

		/// <summary>
		/// System figures come from AvailableBytes, so they show free memory rather than memory in
		/// use.
		/// </summary>
		public string SystemAverage
		{ get { return GetFormatted<MemoryMetrics, double> (_memory, m => m.AvailableBytes, s => s.Statistics.Average); } }

		public string SystemMin
		{ get { return GetFormatted<MemoryMetrics, double> (_memory, m => m.AvailableBytes, s => s.Statistics.Min); } }

		public string SystemMax
		{ get { return GetFormatted<MemoryMetrics, double> (_memory, m => m.AvailableBytes, s => s.Statistics.Max); } }


		//*** application ***
		public string ProcessCurrent
		{ get { return GetFormatted<ProcessMetrics, float> (_process, m => m.WorkingSetPrivate, s => s.Statistics.Current); } }

		/// <summary>
		/// Process figures read WorkingSetPrivate, a float counter, which is why these calls use
		/// float where the system ones use double.
		/// </summary>
		public string ProcessAverage
		{ get { return GetFormatted<ProcessMetrics, float> (_process, m => m.WorkingSetPrivate, s => s.Statistics.Average); } }

		public string ProcessMin
		{ get { return GetFormatted<ProcessMetrics, float> (_process, m => m.WorkingSetPrivate, s => s.Statistics.Min); } }

		public string ProcessMax
		{ get { return GetFormatted<ProcessMetrics, float> (_process, m => m.WorkingSetPrivate, s => s.Statistics.Max); } }



		//***************************
		protected override void OnIsExpandedChanged (bool old, bool @new)
		{
			base.OnIsExpandedChanged (old, @new);

			// The chart is visible only while the section is expanded.
			ShowChart = @new;
		}

		public override void Update ()
		{
			base.Update ();

			// Names are passed as strings, so renaming a figure property without updating its
			// string here stops that figure from refreshing.
			NotifyOfPropertyChange ("SystemCurrent");
			NotifyOfPropertyChange ("SystemAverage");
			NotifyOfPropertyChange ("SystemMin");
			NotifyOfPropertyChange ("SystemMax");

			NotifyOfPropertyChange ("ProcessCurrent");
			NotifyOfPropertyChange ("ProcessAverage");
			NotifyOfPropertyChange ("ProcessMin");
			NotifyOfPropertyChange ("ProcessMax");
		}

		protected override void LoadMetrics ()
		{
			// Either field is null when its singleton is null.
			_process = ProcessMetrics.Singleton;
			_memory = MemoryMetrics.Singleton;
		}
		
		/// <summary>
		/// The series closure reads _process on each sample, so it follows whatever object the
		/// field holds at sampling time.
		/// </summary>
		protected override void LoadCharts ()
		{
			// Only the application series is added; system memory appears in the figures but never
			// on the chart.
			if (_process != null) _chart.Add ("ZalbeRa", () => _process.WorkingSetPrivate.Statistics.Current);
		}
	}
}
