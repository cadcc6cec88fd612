namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    /// <summary>
    /// Pixel area is cx * cy; for example, 1920 × 1080 = 2,073,600.
    /// </summary>
    public struct DisplayConfig2DRegion
    {
        /// <summary>
        /// The width, in pixels.
        /// </summary>
        public uint cx;

        /// <summary>
        /// The height, in pixels.
        /// </summary>
        public uint cy;
    }
}
