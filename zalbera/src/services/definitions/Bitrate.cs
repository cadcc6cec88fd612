namespace zalbera.services.definitions
{
    /// <summary>
    /// Class using for bitrate related values
    /// Placed in namespace directly
    /// </summary>
    public static class Bitrate
    {
        public const int Kbps = 1000;
        /// <summary>
        /// Units are decimal: Mbps is 1,000,000 and Gbps is 1,000,000,000. Multiples of Gbps above
        /// 2 overflow int.
        /// </summary>
        public const int Mbps = 1000 * Kbps;
        public const int Gbps = 1000 * Mbps;
    }
}
