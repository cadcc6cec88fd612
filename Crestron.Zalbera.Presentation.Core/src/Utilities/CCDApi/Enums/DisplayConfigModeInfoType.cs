/*
 * Tells which union member of a CCD mode-info record is valid.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    [Flags]
    public enum DisplayConfigModeInfoType : uint
    {
        Invalid = 0,
        Source = 1,
        Target = 2,
        DesktopImage = 3
    }
}
