/*
 * Holds one conversion delegate for each pair of numeric source and target types, so generic
 * metric code can turn a float, double or int reading into its declared type. The static
 * constructor fills in float, double and int sources with short, int, long, float and double
 * targets. Any other pair leaves Convert null.
 */
using System;

namespace zalbera.utilities.performance.components
{
	public static class MetricConversions<TFrom, TTo>
		where TFrom : struct
		where TTo : struct
	{
        public static Func<TFrom, TTo> Convert { get; private set; }

		static MetricConversions()
		{
			// Implicit conversions

			MetricConversions<float, short>.Convert = @in => (short)Math.Round(@in);
			MetricConversions<float, int>.Convert = @in => (int)Math.Round(@in);
			MetricConversions<float, long>.Convert = @in => (long)Math.Round(@in);
			MetricConversions<float, float>.Convert = @in => @in;
			MetricConversions<float, double>.Convert = @in => @in;

			MetricConversions<double, short>.Convert = @in => (short)Math.Round(@in);
			MetricConversions<double, int>.Convert = @in => (int)Math.Round(@in);
			MetricConversions<double, long>.Convert = @in => (long)Math.Round(@in);
			MetricConversions<double, float>.Convert = @in => (float)@in;
			MetricConversions<double, double>.Convert = @in => @in;

			// Narrowing from int to short uses a plain cast with no rounding step.
			MetricConversions<int, short>.Convert = @in => (short)@in;
			MetricConversions<int, int>.Convert =  @in => @in;
			MetricConversions<int, long>.Convert = @in => @in;
			MetricConversions<int, float>.Convert = @in => @in;
			MetricConversions<int, double>.Convert = @in => @in;
		}
	}

}
