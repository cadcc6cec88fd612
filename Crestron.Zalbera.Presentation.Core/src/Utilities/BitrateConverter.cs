using System;
using System.Windows.Threading;

namespace Crestron.Zalbera.Presentation.Core.Utilities
{
    public class BitrateConverter
    {
        /// <summary>
        /// Quality 0..100 over the default bitrate range (Bitrate.Min..Bitrate.Max, in kbps).
        /// </summary>
        public BitrateConverter()
            : this(Quality.Min, Quality.Max, Bitrate.Min, Bitrate.Max)
        {
        }

        public BitrateConverter(double minQuality, double maxQuality, double minBitrate, double maxBitrate)
        {
            UpdateRanges(minQuality, maxQuality, minBitrate, maxBitrate);
        }

        public int ToQuality(double bitrate)
        {
            // This is the inverse of ToBitrate on a logarithmic scale. With the 1000..1000000 bps,
            // 100-quality range, 31623 bps rounds to quality 50, the geometric midpoint.
            return (int)Math.Round( K* Math.Log(bitrate)+C );
        }

        public int ToBitrate(double quality)
        {
            // This maps quality back through exp, so equal quality steps multiply the bitrate by a
            // fixed factor. The result is rounded and cast to int, so it tops out near 2.1 Gbps.
            return (int)Math.Round(Math.Exp( (quality - C)/K ));
        }

        public void UpdateRanges(double minQuality, double maxQuality, double minBitrate, double maxBitrate)
        {
            QualityMin = minQuality;
            QualityMax = maxQuality;
            BitrateMin = minBitrate;
            BitrateMax = maxBitrate;
            // Setters must finish before K and C are recomputed, because UpdateConstants reads
            // these properties.
            UpdateConstants();
        }

        public double QualityMin { get; private set; }
        public double QualityMax { get; private set; }
        public double BitrateMin { get; private set; }
        public double BitrateMax { get; private set; }

        private double K { get; set; }
        private double C { get; set; }

        private void UpdateConstants()
        {
            // K scales log-bitrate so that BitrateMin maps to QualityMin and BitrateMax maps to
            // QualityMax. For example, with a range of 1000..1000000 bps, QualityMin 0 and QualityMax 100, K =
            // 100 / ln(1000) ≈ 14.48.
            K = (QualityMax - QualityMin) / ( Math.Log(BitrateMax) - Math.Log(BitrateMin) );
            // C shifts the curve so that K*ln(BitrateMin)+C is QualityMin. Both bitrates must be positive
            // and must differ, or K and C become infinite or NaN.
            C = QualityMin - K * Math.Log(BitrateMin);
        }

        public static string ToStringUnits(double bitrate)
        {
            if (bitrate >= Bitrate.Gbps)
            {
                bitrate /= Bitrate.Gbps;
                return String.Format("{0:0.00} Gbps", bitrate);
            }

            if (bitrate >= Bitrate.Mbps)
            {
                bitrate /= Bitrate.Mbps;
                return String.Format("{0:0.00} Mbps", bitrate);
            }

            if (bitrate >= Bitrate.Kbps)
            {
                bitrate /= Bitrate.Kbps;
                // No fixed decimals are used here, so 1500 prints as "1.5 Kbps" while Mbps and
                // Gbps always show two places.
                return String.Format("{0} Kbps", bitrate);
            }

            return String.Format("{0} bps", bitrate);
        }
    }
}
