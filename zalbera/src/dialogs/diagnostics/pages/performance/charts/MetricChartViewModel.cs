/*
 * Wraps a LiveCharts series collection of fixed-length rolling lines, one per Add call, each fed
 * by its own getter. OnViewLoaded creates the collection and captures the dispatcher; Update does
 * nothing before that, and Add needs the collection to exist. Each Update drops the oldest point
 * of every series and appends the getter's value. Limit then pins the vertical maximum to
 * VerticalAutoMax when any real sample exceeds the threshold, and otherwise sets it to NaN so the
 * axis scales to the data. Limit runs on the UI dispatcher and re-posts itself when called from
 * another thread.
 */
using zalbera.utilities.performance.components;
using Caliburn.Micro.Toolkit.ComponentModel;
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace zalbera.dialogs.diagnostics.pages.performance.charts
{
    public class MetricChartViewModel : ScreenEx
    {
        public const double DefaultWidth = 360;
        public const double DefaultHeight = 120;

        private class StatisticsSeries : LineSeries
        {
            private readonly Func<double> _getter;

            public StatisticsSeries(Func<double> getter)
            {
                this._getter = getter;

                // Starts with MaxSamples slots, all NaN except a final 0, so NaN marks slots not
                // yet sampled. The 0 guarantees at least one real value, so Max in IsGreaterThan
                // never runs on an empty sequence.
                var samples = Metrics.MaxSamples;
                var data = new double[samples];

                for (int i = 0 ; i < samples ; i++)
                {
                    data[i] = double.NaN;
                }

                data[samples - 1] = 0;

                this.Values = new ChartValues<double>(data);
            }

            public bool IsGreaterThan(double limit)
            {
                // Skips NaN slots. For example, values [NaN, 0, 80] with a limit of 74 give true,
                // while a value of exactly 74 does not count.
                return this.Values.Cast<double>().Where(x => !double.IsNaN(x)).Max() > limit;
            }

            public void Update()
            {
                // Removing one point and adding one keeps the count at MaxSamples, so the line
                // scrolls left by one slot per tick.
                this.Values.RemoveAt(0);
                this.Values.Add(this._getter());
            }
        }

        private Dispatcher _dispatcher;
        private SeriesCollection _series;

        private Func<double, string> _verticalLabelFormmatter;
        private Func<double, string> _horizontalLabelFormmatter;

        /// <summary>
        /// NaN means unset; a NaN VerticalMax leaves the LiveCharts axis maximum automatic.
        /// </summary>
        private double _verticalMin = double.NaN;
        private double _verticalMax = double.NaN;

        private double _verticalAutoMax = double.NaN;
        private double _verticalAutoMaxThreshold = double.NaN;

        private double _width = DefaultWidth;
        private double _height = DefaultHeight;

        private LegendLocation _legend = LegendLocation.Top;

        public MetricChartViewModel()
        {
            
        }

        public SeriesCollection Series
        {
            get { return this._series; }

            private set
            {
                UpdateReference(ref this._series, value);
            }
        }

        public double Width
        {
            get { return this._width; }
            set { UpdateProperty(ref this._width, value); }
        }

        public double Height
        {
            get { return this._height; }
            set { UpdateProperty(ref this._height, value); }
        }

        public LegendLocation Legend
        {
            get { return this._legend; }
            set { UpdateProperty(ref this._legend, value); }
        }

        public Func<double, string> HorizontalLabelFormmatter
        {
            get { return this._horizontalLabelFormmatter; }
            set { UpdateReference(ref this._horizontalLabelFormmatter, value); }
        }

        public Func<double, string> VerticalLabelFormmatter
        {
            get { return this._verticalLabelFormmatter; }
            set { UpdateReference(ref this._verticalLabelFormmatter, value); }
        }

        public double VerticalMin
        {
            get { return this._verticalMin; }
            set { UpdateProperty(ref this._verticalMin, value); }
        }

        public double VerticalMax
        {
            get { return this._verticalMax; }
            set { UpdateProperty(ref this._verticalMax, value); }
        }

        public double VerticalAutoMax
        {
            get { return this._verticalAutoMax; }
            set { UpdateProperty(ref this._verticalAutoMax, value, OnVerticalAutoMaxChanged); }
        }

        public double VerticalAutoMaxThreshold
        {
            get { return this._verticalAutoMaxThreshold; }
            set { UpdateProperty(ref this._verticalAutoMaxThreshold, value, OnVerticalAutoMaxThresholdChanged); }
        }

        public bool IsVerticalAutoMaxEnabled
        {
            // Auto-max needs both values; if either is NaN, Limit clears VerticalMax.
            get { return !double.IsNaN(VerticalAutoMax) && !double.IsNaN(VerticalAutoMaxThreshold); }
        }

        private void OnVerticalAutoMaxChanged(double old, double @new)
        {
            this.NotifyOfPropertyChange("VerticalAutoMax");

            Limit();
        }

        private void OnVerticalAutoMaxThresholdChanged(double old, double @new)
        {
            this.NotifyOfPropertyChange("VerticalAutoMaxThreshold");

            Limit();
        }

        public void Update()
        {
            if (this.Series == null)
            {
                return;
            }

            // The cast relies on every series having come from Add.
            foreach (var series in this.Series.Cast<StatisticsSeries>())
            {
                series.Update();
            }

            Limit();
        }

        public void Add(string title, Func<double> getter)
        {
            var series = new StatisticsSeries(getter)
            {
                Title = title,
                PointGeometry = null,
                LineSmoothness = 0.5,
                AreaLimit = 0
            };

            this.Series.Add(series);
        }

        private void Limit()
        {
            // With no series, auto-max switched off, or no dispatcher captured yet, any pinned
            // maximum is cleared.
            if (Series == null || !IsVerticalAutoMaxEnabled || this._dispatcher == null)
            {
                VerticalMax = double.NaN;
                return;
            }

            if (!this._dispatcher.CheckAccess())
            {
                this._dispatcher.BeginInvoke(new Action(Limit));

                return;
            }

            // With a threshold of 74 and an auto-max of 100, one sample of 80 in any series pins
            // the maximum to 100. Once that sample scrolls out and every value is 74 or less, the
            // maximum reverts to NaN.
            bool threshold = this.Series.Cast<StatisticsSeries>().Any(x => x.IsGreaterThan(this.VerticalAutoMaxThreshold));

            VerticalMax = threshold ? VerticalAutoMax : double.NaN;
        }

        protected override void OnViewLoaded(object view)
        {
            this._dispatcher = Dispatcher.CurrentDispatcher;

            base.OnViewLoaded(view);

            // Each view load replaces the collection with an empty one, so any series added to a
            // previous collection no longer appear.
            Series = new SeriesCollection();

            // With the collection still empty, this only runs Limit, which sets the vertical
            // maximum from the current settings.
            Update();
        }
    }
}
