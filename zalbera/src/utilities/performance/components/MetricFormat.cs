/*
 * Turns a float or double metric value into display text chosen by its MetricUnits. Counts and
 * rates get decimal K/M/G/T prefixes, byte amounts use 1024-based KB to TB steps, bit amounts use
 * 1000-based kb to tb steps, and percentages are rounded to whole numbers. The static constructor
 * sets Format for float and double only, so Format stays null for any other T. Each scaler moves
 * to the next unit once a value exceeds 95% of it, so values just under a boundary already show in
 * the larger unit.
 */
using System;
using System.Windows;

namespace zalbera.utilities.performance.components
{
	public static class MetricFormat<T>
		where T : struct
	{
		/// <summary>
		/// Set once for each element type by the static constructor; callers pass a value and its
		/// units.
		/// </summary>
		public static Func<T, MetricUnits, string> Format { get; private set; }

		// Some constants.

		private const double BYTES = 1.0;
		/// <summary>
		/// Byte steps are binary powers of 1024, while the bit steps below are decimal powers of
		/// 1000.
		/// </summary>
		private const double KBYTES = 1024.0;
		private const double MBYTES = 1024.0 * KBYTES;
		private const double GBYTES = 1024.0 * MBYTES;
		private const double TBYTES = 1024.0 * GBYTES;


		private const double BITS = 1.0;
		private const double KBITS = 1000;
		private const double MBITS = 1000 * KBITS;
		private const double GBITS = 1000 * MBITS;
		private const double TBITS = 1000 * GBITS;

		static MetricFormat()
		{
			// Format must be selected based on Unit type, conversion.

			MetricFormat<float>.Format = (in0, units) =>
			{
				switch (units)
				{
					case MetricUnits.Count:
						// The float is widened to double when it is passed to the scalers.
						return string.Format(@"{0}", Scale(in0));

					case MetricUnits.Percent:
						return string.Format(@"{0:0} %", Math.Round(in0));

					case MetricUnits.PerSecond:
						return string.Format(@"{0}/sec", Scale(in0));

					case MetricUnits.Bytes:
						return string.Format(@"{0}", ScaleBytes(in0));

					case MetricUnits.Bits:
						return string.Format(@"{0}", ScaleBits(in0));

					case MetricUnits.BytesPerSecond:
						return string.Format(@"{0}/s", ScaleBytes(in0));

					case MetricUnits.BitsPerSecond:
						return string.Format(@"{0}/s", ScaleBits(in0));

					default:
						// Units without a case show three decimals with group separators; in an
						// en-US culture 1234.5 shows as 1,234.500.
						return in0.ToString(@"#,0.000");
				}
			};

			MetricFormat<double>.Format = (in0, units) =>
			{
				switch (units)
				{
					case MetricUnits.Count:
						return string.Format(@"{0:0}", Scale(in0));

					case MetricUnits.Percent:
						return string.Format(@"{0:0} %", Math.Round(in0));

					case MetricUnits.PerSecond:
						return string.Format(@"{0}/sec", Scale(in0));

					case MetricUnits.Bytes:
						return string.Format(@"{0}", ScaleBytes(in0));

					case MetricUnits.Bits:
						return string.Format(@"{0}", ScaleBits(in0));

					case MetricUnits.BytesPerSecond:
						return string.Format(@"{0}/s", ScaleBytes(in0));

					case MetricUnits.BitsPerSecond:
						return string.Format(@"{0}/s", ScaleBits(in0));

					default:
						return in0.ToString(@"#,0.000");
				}
			};
		}

		/// <summary>
		/// Reuses the decimal bit thresholds with one-letter prefixes. For example, 960,000 exceeds
		/// 0.95 × 1,000,000 and shows as 0.960 M, while 900 stays unscaled.
		/// </summary>
		private static string Scale(double in0)
		{
			// Determine scaling factor

			var scale = 1.0;
			var postfix = string.Empty;

			if (in0 > 0.950 * TBITS)
			{
				scale = TBITS;
				postfix = @"T";
			}
			else if (in0 > 0.950 * GBITS)
			{
				scale = GBITS;
				postfix = @"G";
			}
			else if (in0 > 0.950 * MBITS)
			{
				scale = MBITS;
				postfix = @"M";
			}
			else if (in0 > 0.950 * KBITS)
			{
				scale = KBITS;
				postfix = @"K";
			}
			else
			{
				// Below the K threshold the value is rounded to a whole number, so a rate of 0.4
				// shows as 0. Negative values never pass a threshold and also end up here.
				return string.Format(@"{0:#,0} {1}", Math.Round(in0), postfix);
			}

			return string.Format(@"{0:#,0.000} {1}", in0 / scale, postfix);
		}

		/// <summary>
		/// Example: 1,000 exceeds 0.95 × 1024 = 972.8, so it shows as 0.98 KB, while 900 shows as
		/// 900 bytes.
		/// </summary>
		private static string ScaleBytes(double in0)
		{
			// Determine scaling factor

			var scale = 1.0;
			var postfix = "bytes";

			if (in0 > 0.950 * TBYTES)
			{
				scale = TBYTES;
				postfix = "TB";
			}
			else if (in0 > 0.950 * GBYTES)
			{
				scale = GBYTES;
				postfix = "GB";
			}
			else if (in0 > 0.950 * MBYTES)
			{
				scale = MBYTES;
				postfix = "MB";
			}
			else if (in0 > 0.950 * KBYTES)
			{
				scale = KBYTES;
				postfix = "KB";
			}
			else
			{
				return string.Format(@"{0:#,0} {1}", Math.Round(in0), postfix);
			}

			return string.Format(@"{0:#,0.00} {1}", in0 / scale, postfix);
		}

		/// <summary>
		/// Example: 9,600 exceeds 950, so it shows as 9.60 kb, and as 9.60 kb/s when its units are
		/// BitsPerSecond.
		/// </summary>
		private static string ScaleBits(double in0)
		{
			// Determine scaling factor

			var scale = 1.0;
			var postfix = "bits";

			if (in0 > 0.950 * TBITS)
			{
				scale = TBITS;
				postfix = "tb";
			}
			else if (in0 > 0.950 * GBITS)
			{
				scale = GBITS;
				postfix = "gb";
			}
			else if (in0 > 0.950 * MBITS)
			{
				scale = MBITS;
				postfix = "mb";
			}
			else if (in0 > 0.950 * KBITS)
			{
				scale = KBITS;
				postfix = "kb";
			}
			else
			{
				return string.Format(@"{0:#,0} {1}", Math.Round(in0), postfix);
			}

			return string.Format(@"{0:#,0.00} {1}", in0 / scale, postfix);
		}
	}

}
