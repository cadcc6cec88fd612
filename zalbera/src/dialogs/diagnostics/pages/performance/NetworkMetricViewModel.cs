/*
 * Shows transmit and receive rates and error figures for one network adapter, chosen by its
 * position in NetworkAdapterMetrics.Instances, and charts the current rates. LoadMetrics picks the
 * adapter, then sets IsExpanded and Title from it. LoadCharts adds series only if an adapter is
 * already set, so it depends on LoadMetrics having run first. Update raises change notices so
 * bound text re-reads the formatted figures, and MetricsList hands the chosen adapter to the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;

using zalbera.dialogs.diagnostics.pages.performance.charts;
using zalbera.utilities.performance.components;
using zalbera.utilities.performance.metrics;

namespace zalbera.dialogs.diagnostics.pages.performance
{
	public class NetworkMetricViewModel : MetricViewModel
	{
		private readonly int _index;

		/// <summary>
		/// Null when no adapter sits at _index, or when a non-first adapter is not up. In that case
		/// MetricsList is empty and LoadCharts adds nothing.
		/// </summary>
		private NetworkAdapterMetrics _network;

		private readonly MetricChartViewModel _chart;

		private bool _showChart = true;
		private string _title = "Network";

		//***************************************************
		public NetworkMetricViewModel (int index)
		{
			_index = index;

			_chart = new MetricChartViewModel
				{	HorizontalLabelFormmatter = HorizontalLabel,
					VerticalLabelFormmatter = v => Math.Abs (v) > 0.005 ? MetricFormat<double>.Format (Math.Abs (v), MetricUnits.BitsPerSecond) : "0",
					Height = Math.Round (150.0)
				};

			Add (_chart);
		}

		public string Title
		{
			get { return _title; }
			set { UpdateProperty (ref _title, value); }
		}

		public bool ShowChart
		{
			get { return _showChart; }
			set { UpdateProperty (ref _showChart, value); }
		}

		public ScreenEx Chart {	get { return _chart; }	}
		public override IEnumerable<Metrics> MetricsList
		{
			get
			{
				// Yields zero or one item.
				if (_network != null)
					yield return _network;
			}
		}


		public string TxCurrent
		{
			get { return GetFormatted<NetworkAdapterMetrics, float> (_network, m => m.BytesTxPerSecond, s => s.Statistics.Current); }
		}

		public string TxAverage
		{
			get { return GetFormatted<NetworkAdapterMetrics, float> (_network, m => m.BytesTxPerSecond, s => s.Statistics.Average); }
		}

		public string TxMin
		{
			get { return GetFormatted<NetworkAdapterMetrics, float> (_network, m => m.BytesTxPerSecond, s => s.Statistics.Min); }
		}

		public string TxMax
		{
			get { return GetFormatted<NetworkAdapterMetrics, float> (_network, m => m.BytesTxPerSecond, s => s.Statistics.Max); }
		}

		public string TxErrors
		{
			get { return GetFormatted<NetworkAdapterMetrics, float> (_network, m => m.PacketsTxErrors, s => s.Statistics.Current); }
		}

		//******
		public string RxCurrent
		{
			get { return GetFormatted<NetworkAdapterMetrics, float> (_network, m => m.BytesRxPerSecond, s => s.Statistics.Current); }
		}

		public string RxAverage
		{
			get { return GetFormatted<NetworkAdapterMetrics, float> (_network, m => m.BytesRxPerSecond, s => s.Statistics.Average); }
		}

		public string RxMin
		{
			get { return GetFormatted<NetworkAdapterMetrics, float> (_network, m => m.BytesRxPerSecond, s => s.Statistics.Min); }
		}

		public string RxMax
		{
			get { return GetFormatted<NetworkAdapterMetrics, float> (_network, m => m.BytesRxPerSecond, s => s.Statistics.Max); }
		}

		public string RxErrors
		{
			get { return GetFormatted<NetworkAdapterMetrics, float> (_network, m => m.PacketsRxErrors, s => s.Statistics.Current); }
		}


		//***************************************************
		protected override void OnIsExpandedChanged (bool old, bool @new)
		{
			base.OnIsExpandedChanged (old, @new);

			// Ties chart visibility to the expander, so collapsing the section also hides the
			// chart.
			ShowChart = @new;
		}

		public override void Update ()
		{
			base.Update ();

			// The string names must match the property names exactly, or bindings miss the change.
			NotifyOfPropertyChange ("TxCurrent");
			NotifyOfPropertyChange ("TxAverage");
			// Every figure, the minimums included, gets a change notice here on each update.
			NotifyOfPropertyChange ("TxMin");
			NotifyOfPropertyChange ("TxMax");
			NotifyOfPropertyChange ("TxErrors");

			NotifyOfPropertyChange ("RxCurrent");
			NotifyOfPropertyChange ("RxAverage");
			NotifyOfPropertyChange ("RxMin");
			NotifyOfPropertyChange ("RxMax");
			NotifyOfPropertyChange ("RxErrors");
		}

		protected override void LoadMetrics ()
		{
			// Copies the instances into a list so Count and indexing act on a single snapshot.
			var networks = NetworkAdapterMetrics.Instances.ToList ();

			// An out-of-range index gives null; index 2 with two adapters yields no adapter.
			var network = networks.Count > _index ? networks[_index] : null;

			// Index 0 is kept even when down, while a down adapter at index 1 is dropped.
			if (_index > 0 && network != null && network.Adapter.OperationalStatus != OperationalStatus.Up)
				network = null;

			_network = network;

			// A kept index-0 adapter that is down therefore starts collapsed.
			IsExpanded = _network != null && _network.Adapter.OperationalStatus == OperationalStatus.Up;

			// With no adapter, Title stays "Network".
			if (_network != null) Title = _network.Instance;
		}

		protected override void LoadCharts ()
		{
			if (_network == null)
				return;

			_chart.Add ("Tx", () => _network.BytesTxPerSecond.Statistics.Current);
			// Receive is negated so it plots below the axis and transmit above. Both lambdas read
			// _network at each sample rather than at the moment they were added.
			_chart.Add ("Rx", () => -_network.BytesRxPerSecond.Statistics.Current);
		}		
	}
}
