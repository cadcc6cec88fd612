namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    /// <summary>
    /// A locally unique identifier.
    /// </summary>
    public struct LUID
    {
        /// <summary>
        /// The full 64-bit value is HighPart * 2^32 + LowPart.
        /// </summary>
        public uint LowPart;

        public uint HighPart;
    }
}
