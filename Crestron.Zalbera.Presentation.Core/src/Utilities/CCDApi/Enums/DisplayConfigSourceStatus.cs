/*
 * Source status bits for the CCD API; InUse is 1.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    [Flags]
    public enum DisplayConfigSourceStatus
    {
        Zero = 0,

        InUse = 1,
    }
}
