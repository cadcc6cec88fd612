/*
 * Layout modes are numbered in sequence despite [Flags]: combining Mixed and Fullscreen gives 3,
 * which reads as FourScreen, so values must be compared, not combined.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Enums
{
    /// <summary>
    /// ScreenLayout
    /// Bitwise support not implied.
    /// </summary>
    [Flags]
    public enum ScreenLayout
    {
        None        = 0x0000,
        Mixed       = 0x0001,

        Fullscreen  = 0x0002,
        FourScreen  = 0x0003,
        SixScreen   = 0x0004,
        NineScreen  = 0x0005,

        Auto        = None,
        Collage     = Mixed,
        FullScreen  = Fullscreen,
        Quad        = FourScreen,
        Multiple    = Quad,
    }
}
