/*
 * Mirrors the Windows CCD DISPLAYCONFIG_DEVICE_INFO_TYPE values, choosing which request a
 * DisplayConfigGetDeviceInfo header makes.
 */
namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    public enum DisplayConfigDeviceInfoType : uint
    {
        GetSourceName = 1,
        GetTargetName = 2,
        GetTargetPreferredMode = 3,
        GetAdapterName = 4,
        SetTargetPersistence = 5,
        GetTargetBaseType = 6,
        GetSupportVirtualResolution = 7,
        SetSupportVirtualResolution = 8
    }
}
