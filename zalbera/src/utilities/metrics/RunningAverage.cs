using System;

namespace zalbera.utilities.metrics
{
    /// <summary>
    /// Arithmetic mean over all samples since the last Reset, with no window. The sum is kept, so
    /// old samples never lose weight.
    /// </summary>
    public class RunningAverage
    {
        private double _accumulator;
        private double? _min;
        private double? _max;

        /// <summary>
        ///     Number of samples taken so far
        /// </summary>
        public long Count { get; private set; }

        /// <summary>
        ///     Arithmetic average of all observed sample values
        /// </summary>
        public double Average
        {
            // Read before any sample, this is 0.0/0 in double arithmetic and yields NaN.
            get { return _accumulator / Count; }
        }


        /// <summary>
        ///     Minimal observed value of value parameter
        /// </summary>
        public double Min { get { return _min.GetValueOrDefault(); } }

        /// <summary>
        ///     Maximal observed value of value parameter
        /// </summary>
        public double Max { get { return _max.GetValueOrDefault(); } }

        /// <summary>
        ///     Add a new sample giving value. Average, Min and Max are recalculated every time this method is called.
        /// </summary>
        /// <param name="value">Sample value to add</param>
        /// <returns>Always returns arithmetical average</returns>
        public double Add(double value)
        {
            _accumulator += value;

            if (!_max.HasValue || value > _max) 
            {
                _max = value;
            }

            if (!_min.HasValue || value < _min)
            {
                _min = value;
            }

            // Count is raised before Average is read, so the returned mean already includes this
            // sample.
            Count++;

            return Average;
        }

        /// <summary>
        /// Reset internal state of the running average
        /// </summary>
        public void Reset()
        {
            // Min and Max go back to null, so the next sample sets both of them.
            _accumulator = 0.0;
            _min = null;
            _max = null;
            Count = 0;
        }
    }

    /// <summary>
    /// Same as RunningAverage but is using TimeSpan as a value input
    /// </summary>
    public class RunningTimeSpanAverage
    {
        private TimeSpan _accumulator = TimeSpan.Zero;
        private TimeSpan? _min;
        private TimeSpan? _max;

        /// <summary>
        ///     Number of samples taken so far
        /// </summary>
        public long Count { get; private set; }

        /// <summary>
        ///     Arithmetic average of all observed sample values
        /// </summary>
        public TimeSpan Average
        {
            // Integer tick division truncates: 10 and 5 ticks over 2 samples give 7 ticks, not
            // 7.5. With Count 0 the long division throws DivideByZeroException.
            get { return TimeSpan.FromTicks(_accumulator.Ticks/Count); }
        }


        /// <summary>
        ///     Minimal observed value of value parameter
        /// </summary>
        public TimeSpan Min { get { return _min.GetValueOrDefault(TimeSpan.Zero); } }

        /// <summary>
        ///     Maximal observed value of value parameter
        /// </summary>
        public TimeSpan Max { get { return _max.GetValueOrDefault(TimeSpan.Zero); } }

        /// <summary>
        ///     Add a new sample giving value. Average, Min and Max are recalculated every time this method is called.
        /// </summary>
        /// <param name="value">Sample value to add</param>
        /// <returns>Always returns arithmetical average</returns>
        public TimeSpan Add(TimeSpan value)
        {
            _accumulator += value;

            if (!_max.HasValue || value > _max)
            {
                _max = value;
            }

            if (!_min.HasValue || value < _min)
            {
                _min = value;
            }

            // Incremented before the return, so the returned average counts this sample.
            Count++;

            return Average;
        }

        /// <summary>
        /// Reset internal state of the running average
        /// </summary>
        public void Reset()
        {
            _accumulator = TimeSpan.Zero;
            _min = null;
            _max = null;
            Count = 0;
        }
    }
}
