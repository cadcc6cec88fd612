using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    /// <summary>
    /// Specifies a bitwise-OR combination of the following values. Not all flags are currently using, though a zero indicates no support, and a one indicates child support.
    /// </summary>
    [Flags]
    public enum DisplayConfigPathTargetInfoFlags : uint
    {
        /// <summary>
        /// Target is not in use.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Target is in use.
        /// </summary>
        InUse = 0x00000001,

        /// <summary>
        /// When passed to the SetDisplayConfig function in the pathArray parameter, this flag indicates that the target should be forcibly connected and that the user should not be asked to confirm the action. When appearing in output from QueryDisplayConfig, this flag indicates that this target is being forcibly connected using the DISPLAYCONFIG_PATH_FORCIBLE flag.
        /// </summary>
        Forcible = 0x00000002,

        /// <summary>
        /// The three ForcedAvailability members are separate bits (4, 8 and 16), so test each with
        /// a mask rather than equality.
        /// </summary>
        ForcedAvailabilityBoot = 0x00000004,

        ForcedAvailabilityPath = 0x00000008,

        /// <summary>
        /// These values match DisplayConfigTargetStatus bit for bit, so a value cast between the
        /// two keeps its meaning.
        /// </summary>
        ForcedAvailabilitySystem = 0x00000010
    }
}
