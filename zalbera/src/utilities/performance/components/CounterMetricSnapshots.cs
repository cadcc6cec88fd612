/*
 * Wraps one Windows performance counter as a snapshot metric of value type T. Each Query reads the
 * counter's next value as a float, converts it to T through MetricConversions, and multiplies it
 * by a fixed scale through MetricOperations. If reading fails, Query returns default(T).
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace zalbera.utilities.performance.components
{
    public class CounterMetricSnapshots<T> : MetricSnapshots<T> where T : struct
    {
		public readonly PerformanceCounter Counter;

		/// <summary>
		/// Uses the counter's own name as the metric name; both constructors take the description
		/// from the counter's help text.
		/// </summary>
		public CounterMetricSnapshots(PerformanceCounter counter, MetricUnits units, T scale, bool ignoreFirstMeasure = true)
			: this(counter, counter.CounterName, units, scale, ignoreFirstMeasure)
		{
		}

		public CounterMetricSnapshots(PerformanceCounter counter, string name, MetricUnits units, T scale, bool ignoreFirstMeasure)
			: base(name, units, counter.CounterHelp, ignoreFirstMeasure)
		{
			Counter = counter;
			_scale = scale;
		}

        /// <summary>
        /// Multiplier applied to every reading, such as 8 to turn bytes into bits.
        /// </summary>
        private readonly T _scale;

        public override void Dispose()
        {
            if (Counter != null)
            {
                Counter.Dispose();
            }
        }

		protected override T Query()
		{
			try
			{
				// https://msdn.microsoft.com/ja-jp/library/system.diagnostics.performancecounter.nextvalue(v=vs.110).aspx
				// https://msdn.microsoft.com/ja-jp/library/system.diagnostics.performancecounter.rawvalue(v=vs.110).aspx

				var f = Counter.NextValue();
				// Needs a float-to-T converter set up by MetricConversions; for T as float the
				// value passes through unchanged.
				var value = MetricConversions<float, T>.Convert(f);
				// Example: a reading of 1200 with a scale of 8 gives 9600.
				var scaled = MetricOperations<T>.Multiply(value, _scale);
				return scaled;
			}
			catch (Exception e)
			{
                Console.WriteLine(@"CounterMetricSnapshots.Query  EXCEPTION  {0}", e);
			}

			// A failed read is written to the console and reported as default(T), which is zero
			// for numeric types.
			return default(T);
		}
	}
}
