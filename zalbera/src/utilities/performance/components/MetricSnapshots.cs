/*
 * Keeps a bounded, time-ordered list of typed snapshots for one measured quantity, together with
 * running statistics. Measure asks the subclass for a value through Query and hands it to Add,
 * which can drop it, trims the list to Metrics.MaxSamples and feeds the statistics. Readers and
 * writers share the list's lock, and readers get single snapshots or an array copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace zalbera.utilities.performance.components
{
    /// <summary>
    /// Collection of metric snapshots.
    /// </summary>
    public abstract class MetricSnapshots : IDisposable
    {
        public readonly string Name;
        public readonly MetricUnits Units;
        public readonly string Tooltip;

        public abstract void Clear();

        public abstract void Measure(TimeSpan timestamp);

        public abstract void Dispose();

        protected MetricSnapshots(string name, MetricUnits units, string tooltip)
        {
            Name = name;
            Units = units;
            Tooltip = tooltip;
        }
    }

    /// <summary>
    /// Collection of snapshots of the same type <see cref="MetricSnapshot"/>.
    /// </summary>
    /// <typeparam name="T">Snapshot type.</typeparam>
    public abstract class MetricSnapshots<T> : MetricSnapshots
        where T : struct
    {
        private readonly List<MetricSnapshot<T>> _snapshots = new List<MetricSnapshot<T>>();
        private readonly MetricOperations<T>.IStatistics _statistics = MetricOperations<T>.Statistics();
        /// <summary>
        /// When set, the first measure after construction or after each Clear is discarded. _ignore
        /// holds whether the next measure is the one to discard.
        /// </summary>
        private readonly bool _ignoreFirstMeasure;

        private bool _ignore;

        public MetricSnapshots(string name, MetricUnits units, string tooltip, bool ignoreFirstMeasure = true) : base(name, units, tooltip)
        {
            _ignoreFirstMeasure = _ignore = ignoreFirstMeasure;
        }

        public TimeSpan TimeSpan
        {
            get
            {
                lock (_snapshots)
                {
                    // Covers only the snapshots still retained, since the oldest are dropped once
                    // the cap is reached.
                    return Count == 0 ? TimeSpan.Zero : Current.Timestamp - First.Timestamp;
                }
            }
        }

        public int Count
        {
            get
            {
                return _snapshots.Count;
            }
        }

        public MetricSnapshot<T> Current
        {
            get
            {
                lock (_snapshots)
                {
                    return _snapshots.LastOrDefault();
                }
            }
        }

        public MetricSnapshot<T> Previous
        {
            get
            {
                lock (_snapshots)
                {
                    return Count < 2 ? null : _snapshots[Count - 2];
                }
            }
        }

        public MetricSnapshot<T> First
        {
            get
            {
                lock (_snapshots)
                {
                    return _snapshots.FirstOrDefault();
                }
            }
        }

        public MetricSnapshot<T> Max
        {
            get
            {
                lock (_snapshots)
                {
                    // Uses MetricSnapshot's CompareTo, which in turn uses the AreEqual and
                    // LessThan delegates. Unlike Statistics.Max, this looks only at the retained
                    // snapshots.
                    return Count == 0 ? null : _snapshots.Max();
                }
            }
        }

        public MetricSnapshot<T> Min
        {
            get
            {
                lock (_snapshots)
                {
                    return Count == 0 ? null : _snapshots.Min();
                }
            }
        }

        public MetricOperations<T>.IStatistics Statistics
        {
            get { return _statistics; }
        }

        public IEnumerable<MetricSnapshot<T>> Snapshots
        {
            get
            {
                lock (_snapshots)
                {
                    // Returns a copy, so callers can enumerate it while Measure keeps adding.
                    return _snapshots.ToArray();
                }
            }
        }

        public override void Clear()
        {
            lock (_snapshots)
            {
                _ignore = _ignoreFirstMeasure;
                _snapshots.Clear();
                _statistics.Reset();
            }
        }

        private void Add(TimeSpan timestamp, T value)
        {
            Add(new MetricSnapshot<T>(timestamp, value, Units));
        }

        private void Add(MetricSnapshot<T> snapshot)
        {
            lock (_snapshots)
            {
                // A discarded measure updates neither the list nor the statistics. Either way, the
                // flag is cleared afterwards, so only one measure is skipped.
                if (!_ignore)
                {
                    // Past 120 snapshots the oldest is dropped, but _statistics still reflects
                    // every value accepted since the last Clear.
                    if (_snapshots.Count >= Metrics.MaxSamples)
                        _snapshots.RemoveAt(0);

                    _snapshots.Add(snapshot);
                    _statistics.Add(snapshot.Value);
                }

                _ignore = false;
            }
        }

        public override void Measure(TimeSpan timestamp)
        {
            Add(timestamp, Query());
        }

        protected abstract T Query();

        public override string ToString()
        {
            // Reports from Statistics, so min and max here can cover values that have already left
            // the list.
            return Count == 0 ? $"{Name}" : $"{Name}[count= {Count} | current= {MetricFormat<T>.Format(Statistics.Current, Units)} | avg= {MetricFormat<T>.Format(Statistics.Average, Units)} | max= {MetricFormat<T>.Format(Statistics.Max, Units)} | min= {MetricFormat<T>.Format(Statistics.Min, Units)}]";
        }
    }
}
