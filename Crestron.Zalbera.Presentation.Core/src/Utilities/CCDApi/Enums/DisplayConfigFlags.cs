/*
 * Path flags for the CCD API; PathActive is bit 0x01.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    [Flags]
    public enum DisplayConfigFlags : uint
    {
        Zero = 0,

        PathActive = 0x01
    }
}
