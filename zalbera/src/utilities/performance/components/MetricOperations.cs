/*
 * Gives each numeric metric type a set of arithmetic and comparison delegates plus a statistics
 * tracker. The static constructor fills the delegates for int, long, float and double, and the
 * statistics classes call them to update min, max and averages. Statistics() builds an exponential
 * smoother that seeds itself with a plain running average before it switches to smoothing. Each
 * Add updates the shared state in BaseStatistics before the subclass updates its average.
 */
using System;

namespace zalbera.utilities.performance.components
{
    /// <summary>
    /// Operations to perform on normalized metric snapshots.
    /// </summary>
    /// <typeparam name="T">Normalized metric type.</typeparam>
    public static class MetricOperations<T>
        where T : struct
    {
        /// <summary>
        /// Consumers see a tracker only through this interface: values go in through Add, and Reset
        /// puts everything back to its empty state.
        /// </summary>
        public interface IStatistics
        {
            /// <summary>
            /// Total number of snapshots on which the statistics are computed.
            /// </summary>
            long Count { get; }

            /// <summary>
            /// Average.
            /// </summary>
            T Average { get; }

            /// <summary>
            /// Most recent snapshot.
            /// </summary>
            T Current { get; }

            /// <summary>
            /// Second most recent snapshot.
            /// </summary>
            T Previous { get; }

            /// <summary>
            /// Minimum value.
            /// </summary>
            T Min { get; }

            /// <summary>
            /// Maximum value.
            /// </summary>
            T Max { get; }

            /// <summary>
            /// Adds a new measure to the statistics.
            /// </summary>
            void Add(T value);

            /// <summary>
            /// Resets all statistics.
            /// </summary>
            void Reset();
        }

        #region BaseStatistics

        /// <summary>
        /// Holds its state in nullable fields, so "no value yet" stays distinct from a real zero.
        /// Until the first Add, every getter returns default(T).
        /// </summary>
        private abstract class BaseStatistics : IStatistics
        {
            private T? _current;
            private T? _previous;
            private T? _average;
            private T? _min;
            private T? _max;
            public long Count { get; private set; }

            public T Average
            {
                get => _average ?? default(T);
                protected set => _average = value;
            }

            public T Current
            {
                get => _current ?? default(T);
                protected set => _current = value;
            }

            public T Previous
            {
                get => _previous ?? default(T);
                protected set => _previous = value;
            }

            public T Min
            {
                get => _min ?? default(T);
                protected set => _min = value;
            }

            public T Max
            {
                get => _max ?? default(T);
                protected set => _max = value;
            }

            /// <summary>
            /// Current moves to Previous first, so Previous always holds the value added just
            /// before this one.
            /// </summary>
            public void Add(T value)
            {
                _previous = _current;
                _current = value;
                // Min and max use the GreaterThan and LessThan delegates, so T must be one of the
                // types the static constructor fills.
                if (!_max.HasValue || GreaterThan(value, _max.Value))
                    _max = value;
                if (!_min.HasValue || LessThan(value, _min.Value))
                    _min = value;
                // Count goes up before AddInternal runs, so a subclass dividing by Count never
                // divides by zero.
                Count++;

                AddInternal(value);
            }

            public void Reset()
            {
                _current = null;
                _previous = null;
                _average = null;
                _min = null;
                _max = null;
                Count = 0;
                // Subclasses clear their own accumulators here, after the shared fields have been
                // reset.
                ResetInternal();
            }

            protected abstract void AddInternal(T value);

            protected abstract void ResetInternal();
        }

        #endregion

        #region ExponentialStatistics

        /// <summary>
        /// Implements oversimplified exponential smoothing.
        /// </summary>
        private class ExponentialStatistics : BaseStatistics
        {
            /// <summary>
            /// Collects the first values separately, so that smoothing starts from their plain mean
            /// instead of from zero.
            /// </summary>
            private readonly RunningStatistics _initial = new RunningStatistics();
            private double _average;
            private readonly long _windowHalfSize;
            private readonly double _valueSmoothFactor;
            private readonly double _averageSmoothFactor;
            /// <summary>
            /// Starts as Seed and is swapped to Smoothing once seeding ends. ResetInternal sets it
            /// back to Seed.
            /// </summary>
            private Action<T> _accumulator;

            public ExponentialStatistics(long windowSize)
            {
                _accumulator = Seed;
                // With the window of 30 built by Statistics(), this gives a half size of 15, a
                // value weight of 1/30 and a carry weight of 29/30.
                _windowHalfSize = windowSize / 2;
                _valueSmoothFactor = (1.0 / windowSize);
                _averageSmoothFactor = 1.0 - (1.0 / windowSize);
            }

            protected override void AddInternal(T value)
            {
                _accumulator(value);
            }

            protected override void ResetInternal()
            {
                _accumulator = Seed;
                _average = 0;
                _initial.Reset();
            }

            private void Smoothing(T @in)
            {
                var current = MetricConversions<T, double>.Convert(@in);
                // For example, with a running average of 10, a new value of 40 gives 40/30 +
                // 10*29/30 = 11.
                _average = _valueSmoothFactor * current + _averageSmoothFactor * _average;
                Average = MetricConversions<double, T>.Convert(_average);
            }

            void Seed(T value)
            {
                // The first 15 values, for a window of 30, are averaged plainly. The 16th value
                // switches the accumulator to Smoothing and is smoothed right away instead of
                // joining the seed set.
                if (_initial.Count < _windowHalfSize)
                {
                    _initial.Add(value);
                    // The unrounded double is kept, so rounding of T does not carry into the
                    // smoothing that follows.
                    _average = _initial.AverageDoublePrecision;
                    Average = _initial.Average;
                }
                else
                {
                    _accumulator = Smoothing;
                    _accumulator(value);
                }
            }
        }

        #endregion

        #region RunningStatistics

        /// <summary>
        /// Averages every value added since the last reset, with no window.
        /// </summary>
        private class RunningStatistics : BaseStatistics
        {
            private double _accumulator;
            private double _average;

            /// <summary>
            /// Exposes the average before it is converted back to T, which for int could lose a
            /// fraction such as the .5 in 1.5.
            /// </summary>
            public double AverageDoublePrecision => _average;

            protected override void AddInternal(T value)
            {
                _accumulator += MetricConversions<T, double>.Convert(value);
                _average = _accumulator / Count;
                Average = MetricConversions<double, T>.Convert(_average);
            }

            protected override void ResetInternal()
            {
                _accumulator = 0;
                _average = 0;
            }
        }

        #endregion

        /// <summary>
        /// Adds two metric values.
        /// </summary>
        public static Func<T, T, T> Add { get; private set; }

        /// <summary>
        /// Subtracts two metric values.
        /// </summary>
        public static Func<T, T, T> Subtract { get; private set; }

        /// <summary>
        /// Multiplies two metric values.
        /// </summary>
        public static Func<T, T, T> Multiply { get; private set; }

        /// <summary>
        /// Divides two metric values.
        /// </summary>
        public static Func<T, T, T> Divide { get; private set; }

        /// <summary>
        /// Checks for equality between two metric values.
        /// </summary>
        public static Func<T, T, bool> AreEqual { get; private set; }

        /// <summary>
        /// Checks if the left hand metric value is greater than the right hand metric value.
        /// </summary>
        public static Func<T, T, bool> GreaterThan { get; private set; }

        /// <summary>
        /// Checks if the left hand metric value is greater than or equal to the right hand metric value.
        /// </summary>
        public static Func<T, T, bool> GreaterThanOrEqual { get; private set; }

        /// <summary>
        /// Checks if the left hand metric value is less than the right hand metric value.
        /// </summary>
        public static Func<T, T, bool> LessThan { get; private set; }

        /// <summary>
        /// Checks if the left hand metric value is less than or equal to the right hand metric value.
        /// </summary>
        public static Func<T, T, bool> LessThanOrEqual { get; private set; }

        /// <summary>
        /// MaxSamples is 120 (a 120-second window sampled every second), so the smoother gets a
        /// window of 30.
        /// </summary>
        public static IStatistics Statistics()
        {
            return new ExponentialStatistics((long) Math.Round(Metrics.MaxSamples / 4.0));
        }

        #region MetricOperations

        /// <summary>
        /// Fills the delegates for int, long, float and double, whichever closed type triggers it.
        /// Any other T keeps null delegates.
        /// </summary>
        static MetricOperations()
        {
            // ==================== Integer ====================

            MetricOperations<int>.Add = (l, r) => l + r;
            MetricOperations<int>.Subtract = (l, r) => l - r;
            MetricOperations<int>.Multiply = (l, r) => l * r;
            // A zero divisor returns 0 instead of throwing.
            MetricOperations<int>.Divide = (n, d) => d != 0 ? n / d : 0;
            MetricOperations<int>.AreEqual = (l, r) => l == r;
            MetricOperations<int>.GreaterThan = (l, r) => l > r;
            MetricOperations<int>.GreaterThanOrEqual = (l, r) => l >= r;
            MetricOperations<int>.LessThan = (l, r) => l < r;
            MetricOperations<int>.LessThanOrEqual = (l, r) => l <= r;

            // ==================== Long ====================

            MetricOperations<long>.Add = (l, r) => l + r;
            MetricOperations<long>.Subtract = (l, r) => l - r;
            MetricOperations<long>.Multiply = (l, r) => l * r;
            MetricOperations<long>.Divide = (n, d) => d != 0 ? n / d : 0;
            MetricOperations<long>.AreEqual = (l, r) => l == r;
            MetricOperations<long>.GreaterThan = (l, r) => l > r;
            MetricOperations<long>.GreaterThanOrEqual = (l, r) => l >= r;
            MetricOperations<long>.LessThan = (l, r) => l < r;
            MetricOperations<long>.LessThanOrEqual = (l, r) => l <= r;

            // ==================== Float ====================

            const double FLOAT_EPSILON = 0.000001;

            MetricOperations<float>.Add = (l, r) => l + r;
            MetricOperations<float>.Subtract = (l, r) => l - r;
            MetricOperations<float>.Multiply = (l, r) => l * r;
            // A divisor within 1e-6 of zero returns 0. For example, 1f / 0.0000005f gives 0.
            MetricOperations<float>.Divide = (n, d) => Math.Abs(d) > FLOAT_EPSILON ? n / d : 0;
            // Equality allows an absolute tolerance, while the ordering comparisons stay exact.
            MetricOperations<float>.AreEqual = (l, r) => Math.Abs(l - r) < FLOAT_EPSILON;
            MetricOperations<float>.GreaterThan = (l, r) => l > r;
            MetricOperations<float>.GreaterThanOrEqual = (l, r) => l >= r;
            MetricOperations<float>.LessThan = (l, r) => l < r;
            MetricOperations<float>.LessThanOrEqual = (l, r) => l <= r;

            // ==================== Double ====================

            const double DOUBLE_EPSILON = 0.000000001;

            MetricOperations<double>.Add = (l, r) => l + r;
            MetricOperations<double>.Subtract = (l, r) => l - r;
            MetricOperations<double>.Multiply = (l, r) => l * r;
            MetricOperations<double>.Divide = (n, d) => Math.Abs(d) > DOUBLE_EPSILON ? n / d : 0;
            MetricOperations<double>.AreEqual = (l, r) => Math.Abs(l - r) < DOUBLE_EPSILON;
            MetricOperations<double>.GreaterThan = (l, r) => l > r;
            MetricOperations<double>.GreaterThanOrEqual = (l, r) => l >= r;
            MetricOperations<double>.LessThan = (l, r) => l < r;
            MetricOperations<double>.LessThanOrEqual = (l, r) => l <= r;
        }

        #endregion
    }
}
