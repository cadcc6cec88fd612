/*
 * Carries the same three values as QueryDisplayConfigFlags under a different type name.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    [Flags]
    public enum QueryDisplayFlags : uint
    {
        Zero = 0,

        AllPaths = 0x00000001,

        OnlyActivePaths = 0x00000002,

        DatabaseCurrent = 0x00000004
    }
}
