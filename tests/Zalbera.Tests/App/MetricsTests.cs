/*
 * Tests how MetricFormat turns a value into text by its unit, and the running statistics from
 * MetricOperations. Formatting runs under the invariant culture, which is restored in finally, so
 * the decimal points match the expected strings on any machine.
 */
namespace Zalbera.Tests.App
{
	using System;
	using System.Globalization;
	using zalbera.utilities.performance.components;
	using Xunit;

	public class MetricsTests
	{
		/// <summary>
		/// Worked rows: a count of 960 is shown as 0.960 K while 940 stays plain, and 1000 bytes is
		/// 1000/1024 KB, shown as 0.98 KB.
		/// </summary>
		[Theory]
		[InlineData(MetricUnits.Count, 940, "940 ")]
		[InlineData(MetricUnits.Count, 960, "0.960 K")]
		[InlineData(MetricUnits.Bytes, 1000, "0.98 KB")]
		[InlineData(MetricUnits.Bytes, 1048576, "1.00 MB")]
		[InlineData(MetricUnits.BitsPerSecond, 8000, "8.00 kb/s")]
		[InlineData(MetricUnits.Percent, 42.6, "43 %")]
		public void ValuesAreFormattedByTheirUnits(MetricUnits units, double value, string expected)
		{
			var culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				Assert.Equal(expected, MetricFormat<double>.Format(value, units));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void StatisticsAverageThePlainMeanUntilHalfTheWindowThenSmooth()
		{
			var statistics = MetricOperations<double>.Statistics();
			for (var value = 1; value <= 15; value++)
				statistics.Add(value);

			// After the values 1 to 15 the plain mean is 120/15 = 8. Previous is the value before
			// the last one added.
			Assert.Equal(8, statistics.Average, 6);
			Assert.Equal(1, statistics.Min);
			Assert.Equal(15, statistics.Max);
			Assert.Equal(14, statistics.Previous);

			statistics.Add(40);

			// The 16th value is blended with weight 1/30 against the prior average of 8, which
			// gives 40/30 + 8*29/30.
			Assert.Equal(40.0 / 30 + 8 * 29.0 / 30, statistics.Average, 6);
			Assert.Equal(40, statistics.Max);
		}
	}
}
