namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    /// <summary>
    /// The x- and y-coordinates of a point.
    /// </summary>
    public struct PointL
    {
        /// <summary>
        /// Negative for displays to the left of or above the primary display.
        /// </summary>
        public int x;

        public int y;
    }
}
