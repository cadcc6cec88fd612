using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    /// <summary>
    /// Specifies a bitwise-OR combination of the following targets. Not all flags are currently using, though a zero indicates no support, and a one indicates child support.
    /// </summary>
    [Flags]
    public enum DisplayConfigTargetStatus : uint
    {
        /// <summary>
        /// No flags
        /// </summary>
        Zero = 0x0,

        /// <summary>
        /// Target is in use.
        /// </summary>
        InUse = 0x00000001,

        /// <summary>
        /// From Forcible on, values equal the DisplayConfigPathTargetInfoFlags members bit for bit:
        /// 2, 4, 8 and 16.
        /// </summary>
        Forcible = 0x00000002,

        ForcedAvailabilityBoot = 0x00000004,

        ForcedAvailabilityPath = 0x00000008,

        ForcedAvailabilitySystem = 0x00000010
    }
}
