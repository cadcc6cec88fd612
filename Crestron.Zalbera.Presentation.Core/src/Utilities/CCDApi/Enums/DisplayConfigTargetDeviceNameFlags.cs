using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    /// <summary>
    /// Specifies a bitwise-OR combination of additional flags applicable to the target device name. Not all flags are currently using, though a zero indicates no support, and a one indicates child support.
    /// </summary>
    [Flags]
    public enum DisplayConfigTargetDeviceNameFlags : uint
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// The friendly name of the target device was obtained from the monitor's EDID.
        /// </summary>
        FriendlyNameFromEDID = 0x00000001,

        /// <summary>
        /// The friendly name of the target device was overridden, and the device friendly-name string was not retrieved from the monitor's EDID.
        /// </summary>
        FriendlyNameForced = 0x00000002,

        /// <summary>
        /// The values of the productCodeID, manufacture ID (manufactureID), connector instance, and monitorFriendlyDeviceName members of the target device were obtained from the monitor's EDID.
        /// </summary>
        EDIDIdsValid = 0x00000004
    }
}
