/*
 * Positions a source can take on the screen grid. Unlike ScreenLayout, None is zero, Auto is 0x1
 * and every cell after that is a single distinct bit, so several cells can share one value without
 * colliding.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Enums
{
    /// <summary>
    /// ScreenPosition
    /// Bitwise support not implied.
    /// </summary>
    [Flags]
    public enum ScreenPosition
    {
        None                = 0x000000,     // Unkonwn/not set
        Auto                = 0x000001,     // Auto (will determine proper position)

        /// <summary>
        /// Cells are grouped by grid: four-up uses 0x4 to 0x20, six-up 0x40 to 0x800 and nine-up
        /// 0x1000 to 0x100000.
        /// </summary>
        Fullscreen          = 0x000002,
        FourUpperLeft       = 0x000004,
        FourUpperRight      = 0x000008,
        FourLowerLeft       = 0x000010,
        FourLowerRight      = 0x000020,
        SixUpperLeft        = 0x000040,
        SixUpperRight       = 0x000080,
        SixCenterRight      = 0x000100,
        SixLowerLeft        = 0x000200,
        SixLowerCenter      = 0x000400,
        SixLowerRight       = 0x000800,
        NineUpperLeft       = 0x001000,
        NineUpperCenter     = 0x002000,
        NineUpperRight      = 0x004000,
        NineCenterLeft      = 0x008000,
        NineCenter          = 0x010000,
        NineCenterRight     = 0x020000,
        NineLowerLeft       = 0x040000,
        NineLowerCenter     = 0x080000,
        NineLowerRight      = 0x100000,
        // there are additional values depending on layout model

        Unknown             = None,
        Any                 = Auto,
        AutoSwitch          = Auto,
        Full                = Fullscreen,
        Single              = Fullscreen,
        /// <summary>
        /// The short corner names and the Arrow names all map to the four-up quadrants, never to
        /// the six-up or nine-up corners.
        /// </summary>
        UpperLeft           = FourUpperLeft,
        UpperRight          = FourUpperRight,
        LowerLeft           = FourLowerLeft,
        LowerRight          = FourLowerRight,
        TopLeft             = FourUpperLeft,
        ArrowUpperLeft      = FourUpperLeft,
        ArrowUpperRight     = FourUpperRight,
        ArrowBottomLeft     = FourLowerLeft,
        ArrowBottomRight    = FourLowerRight,
    }
}
