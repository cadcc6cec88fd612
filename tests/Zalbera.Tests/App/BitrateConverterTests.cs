/*
 * Checks the app's BitrateConverter: the mapping of quality to bitrate over its default and
 * updated ranges, and how a bitrate is written with its unit under the invariant culture.
 */
namespace Zalbera.Tests.App
{
	using System.Globalization;
	using System.Threading;
	using Crestron.Zalbera.Presentation.Core.Utilities;
	using Xunit;

	public class BitrateConverterTests
	{
		[Fact]
		public void QualityMapsOntoTheBitrateRangeAndBack()
		{
			// The app's converter (app/Settings: new BitrateConverter()).
			var converter = new BitrateConverter();

			Assert.Equal(250, converter.ToBitrate(0));
			Assert.Equal(8500, converter.ToBitrate(100));
			// The quality midpoint expects the geometric mean of the bounds, √(250 × 8500) ≈
			// 1457.7, rounded to 1458.
			Assert.Equal(1458, converter.ToBitrate(50));
			Assert.Equal(85, converter.ToQuality(converter.ToBitrate(85)));

			converter.UpdateRanges(0, 100, 1000, 1000000);

			Assert.Equal(1000, converter.ToBitrate(0));
			// With the bitrate bounds 1000 and 1000000, √1e9 ≈ 31623 is expected to map back to
			// quality 50.
			Assert.Equal(50, converter.ToQuality(31623));
		}

		[Theory]
		[InlineData(999, "999 bps")]
		[InlineData(1500, "1.5 Kbps")]
		[InlineData(2.5e6, "2.50 Mbps")]
		[InlineData(3e9, "3.00 Gbps")]
		public void BitratesAreWrittenInTheirLargestUnit(double bitrate, string expected)
		{
			var culture = Thread.CurrentThread.CurrentCulture;
			// The expected strings use '.' as the decimal separator, so the thread's culture is
			// swapped and restored in finally for the other tests.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				Assert.Equal(expected, BitrateConverter.ToStringUnits(bitrate));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
