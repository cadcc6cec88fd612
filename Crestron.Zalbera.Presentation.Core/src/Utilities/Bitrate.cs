/*
 * Unit multipliers: Mbps is 1,000,000 and Gbps 1,000,000,000, which still fits in an int.
 */
namespace Crestron.Zalbera.Presentation.Core.Utilities
{
    public static class Bitrate
    {
        public const int Kbps = 1000;

        public const int Mbps = Kbps * Kbps;

        public const int Gbps = Kbps * Kbps * Kbps;

        public const double Max = 8500d;

        public const double Min = 250d;
    }
}
