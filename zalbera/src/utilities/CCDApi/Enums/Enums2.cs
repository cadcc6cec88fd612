using System;

namespace zalbera.utilities.CCDApi.Enums
{
    /// <summary>
    /// PathActive is bit 0 of a path's flags, so test it with a bitwise and.
    /// </summary>
    [Flags]
    public enum DisplayConfigFlags : uint
    {
        Zero                = 0x00000000,
        PathActive          = 0x00000001
    }

    /// <summary>
    /// Mode kinds are plain codes from 1 to 3. DesktopImage, 3, equals Source|Target, so compare
    /// with == rather than HasFlag.
    /// </summary>
    [Flags]
    public enum DisplayConfigModeInfoType : uint
    {
        Invalid             = 0x00000000,
        Source              = 0x00000001,
        Target              = 0x00000002,
        DesktopImage        = 0x00000003
        // When the value of infoType is DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE or DISPLAYCONFIG_MODE_INFO_TYPE_TARGET, the
        // value of id is the source identifier or the index value of the target, respectively.
        // When the value of infoType is DISPLAYCONFIG_MODE_INFO_TYPE_DESKTOP_IMAGE, these bits control the
        // interpretation of the w (quad link width) and h (quad link height) values in the
        // DISPLAYCONFIG_2DREGION structure.
        // The value of the id member is not valid and should be ignored.   
    }

    /// <summary>
    /// The kind of device information to get or set.
    /// </summary>
    public enum DisplayConfigDeviceInfoType : uint
    {
        /// <summary>
        /// Values start at 1 and must keep the native request numbers. There is no 0 member, so an
        /// unset value matches no request type.
        /// </summary>
        GetSourceName       = 1,
            // A get request. Retrieve the device name of the source device specified by the given adapter identifier and source 
            // identifier. The uint8 array specified by viewGdiDeviceName receives the DISPLAYCONFIG_SOURCE_DEVICE_NAME structure.
        GetTargetName       = 2,
            // A get request. Retrieve the friendly name and the monitor device interface name for 
            // the target device specified by the given adapter identifier and target identifier. The uint8 array
            // specified by viewGdiDeviceName receives the DISPLAYCONFIG_TARGET_DEVICE_NAME structure.
        GetTargetPreferredMode = 3,
            // A get request. Retrieve the preferred monitor mode. The type is specified by flagsType.
        GetAdapterName      = 4,
            // A get request. Retrieve the GDI adapter name of the adapter associated with the specified adapter device ID.
            // The uint8 array specified by adapterName receives the DISPLAYCONFIG_ADAPTER_NAME structure.
        SetTargetPersistence    = 5,
            // A set request. Persist the specified display configuration information using in the specified
            // target adapter device ID and the enumeration order of the target.
        GetTargetBaseType   = 6,

        GetSupportVirtualResolution = 7,
        // Get whether VRR is supported or not.

        SetSupportVirtualResolution = 8
        // Set whether VRR is supported or not.
    }
}
