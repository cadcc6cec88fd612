/*
 * Selects which display paths a CCD query returns: all, active only, or the current database.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    [Flags]
    public enum QueryDisplayConfigFlags : uint
    {
        Zero = 0,

        AllPaths = 0x00000001,

        OnlyActivePaths = 0x00000002,

        DatabaseCurrent = 0x00000004
    }
}
