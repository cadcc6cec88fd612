using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    /// <summary>
    /// A CCD source mode: pixel size, pixel format and desktop position.
    /// </summary>
    public struct DisplayConfigSourceMode
    {
        public int width;

        public int height;

        public DisplayConfigPixelFormat pixelFormat;

        public PointL position;
    }
}
