using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    /// <summary>
    /// Specifies a bitwise-OR combination of zero or more additional path information.
    /// </summary>
    [Flags]
    public enum DisplayConfigPathInfoFlags : uint
    {
        /// <summary>
        /// The path is to be ignored by SetDisplayConfig unless the DisplayConfigPathInfo::flags member specifies the DISPLAYCONFIG_PATH_ACTIVE flag.
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// The path is active and eligible to be used in a mode set operation.
        /// </summary>
        Active = 0x00000001,

        /// <summary>
        /// The path should support the virtual mode aware application. If preserved, then this path will remain optimized for DWM glitch-free transitions and maintain virtual modes.
        ///
        /// Windows 8:  This member is not supported.
        /// </summary>
        SupportVirtualMode = 0x00000008
    }
}
