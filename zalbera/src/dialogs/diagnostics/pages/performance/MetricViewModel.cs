/*
 * Base for collapsible performance panels that load metric sources off the UI thread and then
 * build charts on it. Load queues LoadMetrics on the thread pool. LoadChartsTask then re-posts
 * itself to the captured dispatcher, runs LoadCharts, sets IsLoaded (which raises Loaded) and
 * notifies MetricsList. The dispatcher is captured in OnInitialize and again in OnViewLoaded, so
 * Load needs one of those to have run first. Update forwards each tick to every chart registered
 * through Add, and the expand button's selection follows IsExpanded.
 */
using zalbera.dialogs.diagnostics.pages.performance.charts;
using zalbera.utilities;
using zalbera.utilities.controls.buttons;
using zalbera.utilities.performance.components;
using Caliburn.Micro.Toolkit.ComponentModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Converters;
using System.Windows.Media;
using System.Windows.Threading;

namespace zalbera.dialogs.diagnostics.pages.performance
{
    public abstract class MetricViewModel : ScreenEx
    {
        /// <summary>
        /// Filled through Add with no duplicates; Update walks them in registration order.
        /// </summary>
        private readonly IList<MetricChartViewModel> _charts = new List<MetricChartViewModel>();

        private bool _isExpand = true;
        private bool _isLoaded = false;

        /// <summary>
        /// Null until OnInitialize; LoadChartsTask calls CheckAccess on it, so Load requires it to
        /// be set.
        /// </summary>
        private Dispatcher _dispatcher;

        private SelectButtonViewModel _expandButton;

        public abstract IEnumerable<Metrics> MetricsList
        {
            get;
        }

        protected abstract void LoadMetrics();

        protected abstract void LoadCharts();

        public event Action<MetricViewModel> Loaded;

        private void RaisedLoaded()
        {
            // Copies the delegate first, so a handler removed between the check and the call
            // cannot turn the call into a null invoke.
            var handler = Loaded;

            if (handler != null)
            {
                handler(this);
            }
        }

        public bool IsExpanded
        {
            get { return _isExpand; }
            set { UpdateProperty(ref _isExpand, value, OnIsExpandedChanged); }
        }

        protected virtual void OnIsExpandedChanged(bool old, bool @new)
        {
            // The button is created in OnInitialize, and IsExpanded can change before that, as a
            // derived constructor may set it.
            if (this.ExpandButton != null)
            {
                this.ExpandButton.IsSelected = @new;
            }
        }

        public SelectButtonViewModel ExpandButton
        {
            get { return _expandButton; }
            set { UpdateReference(ref _expandButton, value); }
        }

        protected Dispatcher Dispatcher
        {
            get { return this._dispatcher; }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            protected set
            {
                UpdateProperty(ref _isLoaded, value, OnIsLoadedChanged);
            }
        }

        private void OnIsLoadedChanged(bool old, bool @new)
        {
            // Runs on every change of IsLoaded, including a change back to false.
            RaisedLoaded();
            this.NotifyOfPropertyChange("IsLoaded");
        }

        public void OnExpandClicked()
        {
            IsExpanded = !IsExpanded;
        }

        public virtual void Update()
        {
            foreach (var chart in this._charts)
            {
                chart.Update();
            }
        }

        public void Load()
        {
            ThreadPool.QueueUserWorkItem(x => LoadMetricsTask());
        }

        private void LoadMetricsTask()
        {
            this.LoadMetrics();

            LoadChartsTask();
        }

        private void LoadChartsTask()
        {
            // On the pool thread this posts itself to the UI dispatcher and returns; the second
            // pass runs LoadCharts there, where the chart series are owned.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(LoadChartsTask));

                return;
            }

            this.LoadCharts();

            this.IsLoaded = true;

            this.NotifyOfPropertyChange("MetricsList");
        }

        protected void Add(MetricChartViewModel chart)
        {
            if (!_charts.Contains(chart))
            {
                _charts.Add(chart);
            }
        }

        public static string HorizontalLabel(double value)
        {
            // Turns a sample index into seconds back from now. For example, with 60 samples at a
            // one-second interval, index 60 reads "0 sec" and index 0 reads "60 sec".
            return string.Format("{0:0} sec", Math.Round(Metrics.MeasureInterval.TotalSeconds * (Metrics.MaxSamples - value)));
        }

        protected override void OnInitialize()
        {
            // Captured here so Load can run before the view appears; OnViewLoaded refreshes it
            // with the view's dispatcher.
            this._dispatcher = Dispatcher.CurrentDispatcher;

            ExpandButton = new CircleSelectButtonViewModel
            {
                IsEnabled = true,
                ShowHighlight = false,
                ShowText = false,
                UnselectedIcon = AppResources.GetAppResource<Geometry>("IconArrowRight", Geometry.Empty),
                SelectedIcon = AppResources.GetAppResource<Geometry>("IconArrowDown", Geometry.Empty),
                UnselectedIconScale = 0.4,
                SelectedIconScale = 0.75,
                IsSelected = this.IsExpanded
            };

            base.OnInitialize();
        }

        protected override void OnViewLoaded(object view)
        {
            this._dispatcher = Dispatcher.CurrentDispatcher;

            base.OnViewLoaded(view);
        }

        /// <summary>
        /// Returns empty text for a null source; otherwise it picks the snapshots, then the chosen
        /// statistic, and formats it with the snapshots' units.
        /// </summary>
        protected static string GetFormatted<TMetric, TValue>(TMetric metrics, Func<TMetric, MetricSnapshots<TValue>> getSnapshots, Func<MetricSnapshots<TValue>, TValue> getValue) where TValue : struct
        {
            if (metrics == null)
            {
                return string.Empty;
            }

            return GetFormatted(getSnapshots(metrics), getValue);
        }

        protected static string GetFormatted<T>(MetricSnapshots<T> snapshots , Func<MetricSnapshots<T>, T> getValue) where T : struct
        {
            return MetricFormat<T>.Format(getValue(snapshots), snapshots.Units);
        }
    }
}
