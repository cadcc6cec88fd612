using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    /// <summary>
    /// Specifies a bitwise-OR combination of supported flags. Not all flags are currently using, though a zero indicates no support, and a one indicates child support.
    /// </summary>
    [Flags]
    public enum DisplayConfigPathSourceInfoFlags : uint
    {
        /// <summary>
        /// Source is not in use.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Source is in use.
        /// </summary>
        InUse = 0x00000001,
    }
}
