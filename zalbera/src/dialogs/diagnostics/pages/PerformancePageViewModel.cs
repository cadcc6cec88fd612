using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using Caliburn.Micro;
using zalbera.dialogs.diagnostics.pages.performance;
using zalbera.utilities.performance.components;

namespace zalbera.dialogs.diagnostics.pages
{
	/// <summary>
	/// The performance tab of the diagnostics window. Its panels (the first four network
	/// adapters, CPU, memory) load on the first activation; while the tab is active, every measure
	/// interval each loaded metric is measured once and the panels and their charts update.
	/// </summary>
	public class PerformancePageViewModel : DiagnosticPage
	{
		private readonly MetricViewModel[] _panels;
		private readonly Stopwatch _clock = new Stopwatch();
		private DispatcherTimer _timer;
		private bool _isLoading;

		public PerformancePageViewModel()
		{
			NetworkMetrics = new NetworkMetricViewModel(0);
			NetworkMetrics2 = new NetworkMetricViewModel(1);
			NetworkMetrics3 = new NetworkMetricViewModel(2);
			NetworkMetrics4 = new NetworkMetricViewModel(3);
			CpuMetrics = new CpuMetricViewModel();
			MemoryMetrics = new MemoryMetricViewModel();

			_panels = new MetricViewModel[] { NetworkMetrics, NetworkMetrics2, NetworkMetrics3, NetworkMetrics4, CpuMetrics, MemoryMetrics };
		}

		public NetworkMetricViewModel NetworkMetrics { get; }

		public NetworkMetricViewModel NetworkMetrics2 { get; }

		public NetworkMetricViewModel NetworkMetrics3 { get; }

		public NetworkMetricViewModel NetworkMetrics4 { get; }

		public CpuMetricViewModel CpuMetrics { get; }

		public MemoryMetricViewModel MemoryMetrics { get; }

		protected override void OnActivate()
		{
			base.OnActivate();

			foreach (var panel in _panels)
			{
				((IActivate)panel).Activate();

				if (!_isLoading)
				{
					panel.Load();
				}
			}

			_isLoading = true;
			_clock.Start();
			_timer = new DispatcherTimer(Metrics.MeasureInterval, DispatcherPriority.Background, OnMeasure, Dispatcher.CurrentDispatcher);
		}

		protected override void OnDeactivate(bool close)
		{
			if (_timer != null)
			{
				_timer.Stop();
				_timer = null;
			}

			_clock.Stop();

			foreach (var panel in _panels)
			{
				((IDeactivate)panel).Deactivate(close);
			}

			base.OnDeactivate(close);
		}

		/// <summary>
		/// A metric shared by two panels (the process metrics of CPU and memory) is measured once.
		/// </summary>
		private void OnMeasure(object sender, EventArgs e)
		{
			var timestamp = _clock.Elapsed;

			foreach (var metrics in _panels.Where(x => x.IsLoaded).SelectMany(x => x.MetricsList).Distinct())
			{
				metrics.Measure(timestamp);
			}

			foreach (var panel in _panels.Where(x => x.IsLoaded))
			{
				panel.Update();
			}
		}
	}
}
