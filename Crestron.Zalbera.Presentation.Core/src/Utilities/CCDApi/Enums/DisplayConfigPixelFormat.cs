/*
 * CCD source pixel formats; values 1 to 4 step through 8, 16, 24 and 32 bits per pixel.
 */
namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    public enum DisplayConfigPixelFormat : uint
    {
        NotSpecified = 0,

        PixelFormat8Bpp = 1,

        PixelFormat16Bpp = 2,

        PixelFormat24Bpp = 3,

        PixelFormat32Bpp = 4,

        PixelFormatNonGDI = 5,
    }
}
