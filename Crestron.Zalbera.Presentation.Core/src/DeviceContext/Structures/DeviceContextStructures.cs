/*
 * Sequential Unicode layouts of the Win32 display structures passed by reference to the
 * DeviceContextApi calls and to monitor queries. Field order, types and fixed string lengths
 * decide the marshalled size, which Windows checks against the size field each structure carries.
 * Initialize and the DeviceMode constructors fill that field.
 */
using System.Runtime.InteropServices;
using Crestron.Zalbera.Presentation.Core.DeviceContext.Enums;
using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures;

namespace Crestron.Zalbera.Presentation.Core.DeviceContext.Structures
{
    /// <summary>
    /// DISPLAY_DEVICEW. cb must hold the structure size before the call (Initialize).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DISPLAY_DEVICE
    {
        public int cb;

        /// <summary>
        /// Fixed 32-character buffer; longer names are cut when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceString;

        public int StateFlags;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceID;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceKey;

        /// <summary>
        /// The returned value is what must be passed to EnumDisplayDevices, since a
        /// default-constructed value has cb 0.
        /// </summary>
        public static DISPLAY_DEVICE Initialize()
        {
            var display = new DISPLAY_DEVICE();
            display.cb = Marshal.SizeOf(typeof(DISPLAY_DEVICE));
            return display;
        }

        public override string ToString()
        {
            // For example, DeviceName \\.\DISPLAY1, DeviceString Display, StateFlags 5 and
            // DeviceID ID1 give "\\.\DISPLAY1 [Display] state= 0x5 id= ID1".
            return string.Format("{0} [{1}] state= 0x{2:X} id= {3}", DeviceName, DeviceString, StateFlags, DeviceID);
        }
    }

    /// <summary>
    /// Right and Bottom are the first column and row past the rectangle, so the width is Right
    /// minus Left.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// MONITORINFOEXW. Size must hold the structure size before the call (Initialize).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MONITORINFOEX
    {
        /// <summary>
        /// Set by Initialize. The monitor and work rectangles are in virtual-screen coordinates.
        /// </summary>
        public int Size;
        public RECT Monitor;
        public RECT WorkArea;
        public uint Flags;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;

        public static MONITORINFOEX Initialize()
        {
            var info = new MONITORINFOEX();
            info.Size = Marshal.SizeOf(typeof(MONITORINFOEX));
            return info;
        }
    }

    /// <summary>
    /// DEVMODEW in its display form (dmPosition, dmDisplayOrientation, dmDisplayFixedOutput in
    /// the first union), 220 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DeviceMode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string DeviceName;
        public ushort SpecificationVersion;
        public ushort DriverVersion;
        public ushort Size;
        public ushort DriverExtra;
        public DeviceModeFields Fields;

        /// <summary>
        /// Position of the display in desktop coordinates, with the primary display at 0,0. PointL
        /// comes from the CCD structures.
        /// </summary>
        public PointL Position;
        public uint DisplayOrientation;
        public uint DisplayFixedOutput;

        public short Color;
        public short Duplex;
        public short YResolution;
        public short TTOption;
        public short Collate;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string FormName;
        public ushort LogicalInchPixels;
        public uint BitsPerPixel;
        public uint PixelsWidth;
        public uint PixelsHeight;
        public uint DisplayFlags;
        /// <summary>
        /// Refresh rate in hertz, read only when Fields includes DisplayFrequency.
        /// </summary>
        public uint DisplayFrequency;

        public uint ICMMethod;
        public uint ICMIntent;
        public uint MediaType;
        public uint DitherType;
        public uint Reserved1;
        public uint Reserved2;
        public uint PanningWidth;
        public uint PanningHeight;

        public DeviceMode(DeviceModeFields fields) : this(null, fields)
        {
        }

        public DeviceMode(string deviceName, DeviceModeFields fields)
        {
            // Zeroes every field first, so any field not set below is 0, and a DriverExtra of 0
            // tells Windows that no driver data follows.
            this = default(DeviceMode);
            DeviceName = deviceName;
            FormName = null;
            // Size tells Windows which DEVMODE layout it was given.
            Size = (ushort)Marshal.SizeOf(typeof(DeviceMode));
            Fields = fields;
        }

        /// <summary>
        /// Marks all five values as set, so ChangeDisplaySettingsEx applies position, depth,
        /// resolution and frequency together.
        /// </summary>
        public DeviceMode(string deviceName, PointL position, uint bitsPerPixel, uint width, uint height, uint frequency)
            : this(deviceName, DeviceModeFields.Position | DeviceModeFields.BitsPerPixel | DeviceModeFields.PixelsWidth | DeviceModeFields.PixelsHeight | DeviceModeFields.DisplayFrequency)
        {
            Position = position;
            BitsPerPixel = bitsPerPixel;
            PixelsWidth = width;
            PixelsHeight = height;
            DisplayFrequency = frequency;
        }
    }
}
