using System;
using System.Collections.Generic;
using System.Text;

namespace zalbera.utilities.performance.components
{
    /// <summary>
    /// Collection of normalized metric snapshots.
    /// </summary>
    public abstract class Metrics
    {
        /// <summary>
        /// Metrics name.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Metrics category.
        /// </summary>
        public readonly string Category;

        /// <summary>
        /// Metrics tooltip.
        /// </summary>
        public readonly string Tooltip;

        /// <summary>
        /// Metrics instance. 
        /// </summary>
        public readonly string Instance;

        /// <summary>
        /// Corresponds to the interval with which the metrics are queried.
        /// </summary>
        public static readonly TimeSpan MeasureInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Corresponds to the window over which the metrics are computed.
        /// </summary>
        public static readonly TimeSpan MeasureWindow = TimeSpan.FromSeconds(2 * 60);

        /// <summary>
        /// Maximum number of snapshots to capture within the window.
        /// </summary>
        public static readonly int MaxSamples = (int) Math.Round(Metrics.MeasureWindow.TotalMilliseconds / Metrics.MeasureInterval.TotalMilliseconds);

        /// <summary>
        /// Total number of measures performed.
        /// Incremented by 1 on each call to Measure().
        /// </summary>
        public int Measures { get; private set; }

        /// <summary>
        /// Measure, Clear and ToString visit the series in insertion order. Add or Remove during
        /// one of these loops makes foreach throw InvalidOperationException.
        /// </summary>
        private readonly IList<MetricSnapshots> _metricSnapshots = new List<MetricSnapshots>();

        protected Metrics(string category, string name, string instance, string tooltip)
        {
            Name = name;
            Instance = instance;
            Category = category;
            Tooltip = tooltip;
        }

        /// <summary>
        /// Queries and generates a snapshot for each of the elements of this metrics instance.
        /// </summary>
        public void Measure(TimeSpan timestamp)
        {
            // Measures counts calls, including ones a series discards as its first measure. It can
            // therefore exceed a series' Count.
            Measures++;

            foreach (var metrics in _metricSnapshots)
                metrics.Measure(timestamp);
        }

        /// <summary>
        /// Clears all measures.
        /// </summary>
        public void Clear()
        {
            foreach (var metrics in _metricSnapshots)
                metrics.Clear();

            // Reset last, after every series has been cleared.
            Measures = 0;
        }

        /// <summary>
        /// Adds a metric snapshot.
        /// </summary>
        protected void Add(MetricSnapshots snapshot)
        {
            _metricSnapshots.Add(snapshot);
        }

        /// <summary>
        /// Removes a metric snapshot.
        /// </summary>
        protected void Remove(MetricSnapshots snapshot)
        {
            _metricSnapshots.Remove(snapshot);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Produces "Name · Instance", then " · " and each series' ToString in insertion order.
            sb.Append(Name).Append(" · ").Append(Instance);

            foreach (var metric in _metricSnapshots)
                sb.Append(" · ").Append(metric);

            return sb.ToString();
        }
    }
}
