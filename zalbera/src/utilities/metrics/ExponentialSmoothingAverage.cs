using System;

namespace zalbera.utilities.metrics
{
    /// <summary>
    ///     Exponential formula: Xt = a·v + (1-a)·X(t-1) where
    ///     Xt is the current value of the moving average;
    ///     X(t-1) is the value of the moving average at the previous calculation (a running value);
    ///     v is the value of the variable at time t;
    ///     a is the smoothing factor.
    /// </summary>
    public class ExponentialSmoothingAverage
    {
        private double? _min;
        private double? _max;

        private readonly RunningAverage _initial = new RunningAverage();
        private readonly long _windowHalfSize;

        private readonly double _valueSmoothFactor;
        private readonly double _averageSmoothFactor;

        /// <summary>
        /// Worked example for windowSize 10: warm-up is 5 samples, the new-value weight is 0.1 and
        /// the old-average weight is 0.9. With windowSize 0 the long division gives a warm-up of 0,
        /// and both double factors become infinite.
        /// </summary>
        public ExponentialSmoothingAverage(long windowSize)
        {
            _windowHalfSize = windowSize / 2;
            _valueSmoothFactor = (1.0 / windowSize);
            _averageSmoothFactor = 1.0 - 1.0 / windowSize;
        }

        /// <summary>
        ///     Number of samples taken so far
        /// </summary>
        public long Count { get; private set; }

        /// <summary>
        ///     Moving (smoothing) average
        /// </summary>
        public double Average { get; private set; }

        /// <summary>
        ///     Minimal observed value of value parameter
        /// </summary>
        public double Min { get { return _min.GetValueOrDefault(); } }

        /// <summary>
        ///     Maximal observed value of value parameter
        /// </summary>
        public double Max { get { return _max.GetValueOrDefault(); } }

        /// <summary>
        ///     Add new smoothing sample with provided value. The mooving average is being updated as side result of a method call.
        /// </summary>
        public void Add(double value)
        {
            // The first windowSize/2 samples use a plain arithmetic mean. This seeds Average so
            // the exponential phase does not start from 0. For window 10, samples 1–5 are averaged
            // plainly, and sample 6 gives 0.1·v + 0.9·Average.
            if (_initial.Count < _windowHalfSize)
            {
                Average = _initial.Add(value);
            }
            else
            {
                // Once warm-up ends, _initial is no longer fed, so its Count stays at the half
                // window until Reset.
                Average = _valueSmoothFactor * value + _averageSmoothFactor * Average;
            }

            // Min and Max cover every sample since the last Reset, including warm-up samples.
            // Before any sample they read 0.
            if (!_max.HasValue || value > _max)
            {
                _max = value;
            }

            if (!_min.HasValue || value < _min)
            {
                _min = value;
            }

            Count++;
        }

        /// <summary>
        /// Reset internal state of the moving average.
        /// </summary>
        public void Reset()
        {
            // Clearing _initial makes the next samples go through plain-mean warm-up again.
            Average = 0.0;
            _initial.Reset();
            _min = null;
            _max = null;
            Count = 0;
        }
    }

    /// <summary>
    /// This is the TimeSpan form of ExponentialSmoothingAverage, with the same warm-up and weights.
    /// Add also returns the updated average.
    /// </summary>
    public class ExponentialSmoothingTimeSpanAverage
    {
        private TimeSpan? _min;
        private TimeSpan? _max;

        private readonly RunningTimeSpanAverage _initial = new RunningTimeSpanAverage();

        private readonly long _windowHalfSize;

        private readonly double _valueSmoothFactor;
        private readonly double _averageSmoothFactor;

        public ExponentialSmoothingTimeSpanAverage(long windowSize)
        {
            _windowHalfSize = windowSize / 2;
            _valueSmoothFactor = (1.0 / windowSize);
            _averageSmoothFactor = 1.0 - 1.0 / windowSize;
        }

        /// <summary>
        ///     Number of samples taken so far
        /// </summary>
        public long Count { get; private set; }

        /// <summary>
        ///     Moving (smoothing) average
        /// </summary>
        public TimeSpan Average { get; private set; }

        /// <summary>
        ///     Minimal observed value of value parameter
        /// </summary>
        public TimeSpan Min { get { return _min.GetValueOrDefault(TimeSpan.Zero); } }

        /// <summary>
        ///     Maximal observed value of value parameter
        /// </summary>
        public TimeSpan Max { get { return _max.GetValueOrDefault(TimeSpan.Zero); } }

        public TimeSpan Add(TimeSpan value)
        {
            // The blend is computed in double over ticks and rounded with Math.Round (ties to
            // even) back to whole ticks. With weights 0.1/0.9, 10 and 15 ticks give 14.5, which
            // rounds to 14 ticks.
            Average = _initial.Count < _windowHalfSize ? _initial.Add(value) : TimeSpan.FromTicks((long)Math.Round(_valueSmoothFactor * value.Ticks + _averageSmoothFactor * Average.Ticks));

            if (!_max.HasValue || value > _max)
            {
                _max = value;
            }

            if (!_min.HasValue || value < _min)
            {
                _min = value;
            }

            Count++;

            return Average;
        }

        /// <summary>
        /// Reset internal state of the moving average.
        /// </summary>
        public void Reset()
        {
            Average = TimeSpan.Zero;
            _initial.Reset();
            _min = null;
            _max = null;
            Count = 0;
        }
    }
}
