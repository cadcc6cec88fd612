using System.Runtime.InteropServices;
using Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Structures
{
    // The DisplayConfigGetDeviceInfo/SetDeviceInfo requests the display managers send. Each
    // starts with the header, which names the request by the structure's type and size.

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DisplayConfigSourceDeviceName
    {
        private readonly DisplayConfigDeviceInfoHeader _Header;

        /// <summary>
        /// The GDI device name, e.g. \\.\DISPLAY1.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public readonly string DeviceName;

        public DisplayConfigSourceDeviceName(LUID adapter, uint sourceId)
        {
            this = default(DisplayConfigSourceDeviceName);
            _Header = new DisplayConfigDeviceInfoHeader(adapter, sourceId, GetType());
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DisplayConfigTargetDeviceName
    {
        private readonly DisplayConfigDeviceInfoHeader _Header;

        public readonly DisplayConfigTargetDeviceNameFlags Flags;

        public readonly DisplayConfigVideoOutputTechnology OutputTechnology;

        public readonly ushort EDIDManufactureId;

        public readonly ushort EDIDProductCodeId;

        public readonly uint ConnectorInstance;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public readonly string MonitorFriendlyDeviceName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public readonly string MonitorDevicePath;

        public DisplayConfigTargetDeviceName(LUID adapter, uint targetId)
        {
            this = default(DisplayConfigTargetDeviceName);
            _Header = new DisplayConfigDeviceInfoHeader(adapter, targetId, GetType());
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DisplayConfigTargetPreferredMode
    {
        private readonly DisplayConfigDeviceInfoHeader _Header;

        public readonly uint Width;

        public readonly uint Height;

        public readonly DisplayConfigTargetMode TargetMode;

        public DisplayConfigTargetPreferredMode(LUID adapter, uint targetId)
        {
            this = default(DisplayConfigTargetPreferredMode);
            _Header = new DisplayConfigDeviceInfoHeader(adapter, targetId, GetType());
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DisplayConfigSetTargetPersistence
    {
        private readonly DisplayConfigDeviceInfoHeader _Header;

        /// <summary>
        /// Bit 0: boot persistence on.
        /// </summary>
        public readonly uint StateFlags;

        public DisplayConfigSetTargetPersistence(LUID adapter, uint targetId, bool bootPersistenceOn)
        {
            this = default(DisplayConfigSetTargetPersistence);
            _Header = new DisplayConfigDeviceInfoHeader(adapter, targetId, GetType());
            StateFlags = bootPersistenceOn ? 1u : 0u;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DisplayConfigTargetBaseType
    {
        private readonly DisplayConfigDeviceInfoHeader _Header;

        public readonly DisplayConfigVideoOutputTechnology BaseOutputTechnology;

        public DisplayConfigTargetBaseType(LUID adapter, uint targetId)
        {
            this = default(DisplayConfigTargetBaseType);
            _Header = new DisplayConfigDeviceInfoHeader(adapter, targetId, GetType());
        }
    }
}
