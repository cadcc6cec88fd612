/*
 * Shows CPU load for the system and for the process metrics, both as text statistics and as a
 * two-series rolling chart. The base class's Load fetches the singleton metric sources through
 * LoadMetrics on a pool thread, then runs LoadCharts on the UI dispatcher to add one series for
 * each source found. After that, each Update tick shifts the chart samples and re-notifies the
 * eight statistic strings. The panel starts collapsed, and the chart is shown only while it is
 * expanded.
 */
using zalbera.dialogs.diagnostics.pages.performance.charts;
using zalbera.utilities;
using zalbera.utilities.performance.components;
using zalbera.utilities.performance.metrics;
using Caliburn.Micro.Toolkit.ComponentModel;
using Crestron.Zalbera.Presentation.Core.Utilities.wmi;
using System;

namespace zalbera.dialogs.diagnostics.pages.performance
{
    public class CpuMetricViewModel : MetricViewModel
    {
        /// <summary>
        /// The vertical axis starts at 0 and scales to the data until a plotted sample exceeds 74;
        /// the maximum is then pinned at 100. Labels whose magnitude is under 0.005 print as a bare
        /// "0" instead of a formatted percent.
        /// </summary>
        private readonly MetricChartViewModel _chart = new MetricChartViewModel
        {
            HorizontalLabelFormmatter = MetricViewModel.HorizontalLabel,
            VerticalLabelFormmatter = value => Math.Abs(value) > 0.005 ? MetricFormat<double>.Format(value, MetricUnits.Percent) : "0",
            VerticalMin = 0,
            VerticalAutoMax = 100,
            VerticalAutoMaxThreshold = 74
        };

        /// <summary>
        /// Both stay null until LoadMetrics runs; the getters below then return empty text, and
        /// MetricsList leaves the missing source out.
        /// </summary>
        private ProcessorMetrics _processor;
        private ProcessMetrics _process;
        private bool _showChart = true;

        public CpuMetricViewModel()
        {
            Add(_chart);
            // Set after the chart is registered; the override below mirrors the new value into
            // ShowChart, so the chart starts hidden.
            this.IsExpanded = false;
        }

        public string Title
        {
            // The core count is read from WMI each time the title is read.
            get { return string.Format("CPU · {0} Cores", WmiProcessor.Cores); }
        }

        public bool ShowChart
        {
            get { return _showChart; }
            set { UpdateProperty(ref _showChart, value); }
        }

        public ScreenEx Chart
        {
            get { return _chart; }
        }

        /// <summary>
        /// Yields only the sources that have loaded, so it is empty before loading and yields one
        /// item if a singleton is null.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Metrics> MetricsList
        {
            get
            {
                if (_processor != null)
                {
                    yield return _processor;
                }

                if (_process != null)
                {
                    yield return _process;
                }
            }
        }

        public string SystemCurrent
        {
            // GetFormatted returns an empty string while _processor is null, so these bind to
            // empty text before loading.
            get { return MetricViewModel.GetFormatted(_processor, m => m.ProcessorPercent, s => s.Statistics.Current); }
        }

        public string SystemAverage
        {
            get { return MetricViewModel.GetFormatted(_processor, m => m.ProcessorPercent, s => s.Statistics.Average); }
        }

        public string SystemMin
        {
            get { return MetricViewModel.GetFormatted(_processor, m => m.ProcessorPercent, s => s.Statistics.Min); }
        }

        public string SystemMax
        {
            get { return MetricViewModel.GetFormatted(_processor, m => m.ProcessorPercent, s => s.Statistics.Max); }
        }

        public string ProcessCurrent
        {
            get { return MetricViewModel.GetFormatted(_process, m => m.ProcessorPercent, s => s.Statistics.Current); }
        }

        public string ProcessAverage
        {
            get { return MetricViewModel.GetFormatted(_process, m => m.ProcessorPercent, s => s.Statistics.Average); }
        }

        public string ProcessMin
        {
            get { return MetricViewModel.GetFormatted(_process, m => m.ProcessorPercent, s => s.Statistics.Min); }
        }

        public string ProcessMax
        {
            get { return MetricViewModel.GetFormatted(_process, m => m.ProcessorPercent, s => s.Statistics.Max); }
        }

        protected override void OnIsExpandedChanged(bool old, bool @new)
        {
            base.OnIsExpandedChanged(old, @new);
            // Ties chart visibility to the expanded state after the base class has synced the
            // expand button.
            ShowChart = @new;
        }

        protected override void LoadMetrics()
        {
            this._processor = ProcessorMetrics.Singleton;
            this._process = ProcessMetrics.Singleton;
        }

        protected override void LoadCharts()
        {
            if (this._process != null)
            {
                // Added before the System series, so it comes first in the collection and legend.
                // Each getter reads the latest value at the moment a sample is taken.
                this._chart.Add("ZalbeRa", () => GetValue(this._process.ProcessorPercent));
            }

            if (this._processor != null)
            {
                this._chart.Add("System", () => GetValue(this._processor.ProcessorPercent));
            }
        }

        /// <summary>
        /// All statistic properties, including SystemMin and ProcessMin, are re-notified here on
        /// each tick.
        /// </summary>
        public override void Update()
        {
            base.Update();

            this.NotifyOfPropertyChange("SystemCurrent");
            this.NotifyOfPropertyChange("SystemAverage");
            this.NotifyOfPropertyChange("SystemMin");
            this.NotifyOfPropertyChange("SystemMax");

            this.NotifyOfPropertyChange("ProcessCurrent");
            this.NotifyOfPropertyChange("ProcessAverage");
            this.NotifyOfPropertyChange("ProcessMin");
            this.NotifyOfPropertyChange("ProcessMax");
        }

        private double GetValue(MetricSnapshots<float> snapshots)
        {
            // Charts plot only the current reading; the average, min and max are shown only as
            // text.
            return snapshots.Statistics.Current;
        }
    }
}
