/*
 * Win32 constant sets for the device context and display settings calls, kept as enums so the call
 * signatures are typed.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.DeviceContext.Enums
{
    /// <summary>
    /// GetDeviceCaps indexes (wingdi.h values).
    /// </summary>
    public enum DeviceCaps
    {
        DRIVERVERSION = 0,
        HORZSIZE = 4,
        VERTSIZE = 6,
        /// <summary>
        /// HORZRES and VERTRES can report a DPI-scaled size in processes that are not DPI aware,
        /// while DESKTOPHORZRES and DESKTOPVERTRES report the physical size.
        /// </summary>
        HORZRES = 8,
        VERTRES = 10,
        BITSPIXEL = 12,
        PLANES = 14,
        ASPECTX = 40,
        ASPECTY = 42,
        ASPECTXY = 44,
        LOGPIXELSX = 88,
        LOGPIXELSY = 90,
        SCALINGFACTORX = 114,
        SCALINGFACTORY = 115,
        VREFRESH = 116,
        DESKTOPVERTRES = 117,
        DESKTOPHORZRES = 118,
    }

    /// <summary>
    /// The DEVMODE fields that hold a value (dmFields).
    /// </summary>
    [Flags]
    public enum DeviceModeFields : uint
    {
        None = 0,
        Position = 0x00000020,
        BitsPerPixel = 0x00040000,
        PixelsWidth = 0x00080000,
        PixelsHeight = 0x00100000,
        DisplayFrequency = 0x00400000,
    }

    /// <summary>
    /// UpdateRegistry with NoReset stores a mode without applying it. A later call with a null mode
    /// then applies all stored changes together.
    /// </summary>
    [Flags]
    public enum ChangeDisplaySettingsFlags : uint
    {
        None = 0,
        UpdateRegistry = 0x00000001,
        Test = 0x00000002,
        Global = 0x00000008,
        NoReset = 0x10000000,
    }

    public enum ChangeDisplaySettingsExResults
    {
        Successful = 0,
        /// <summary>
        /// Restart means the change only takes effect after a reboot.
        /// </summary>
        Restart = 1,
        Failed = -1,
        BadMode = -2,
        NotUpdated = -3,
        BadFlags = -4,
        BadParam = -5,
        BadDualView = -6,
    }

    public enum MONITOR_DPI_TYPE
    {
        MDT_EFFECTIVE_DPI = 0,
        MDT_ANGULAR_DPI = 1,
        MDT_RAW_DPI = 2,
    }
}
