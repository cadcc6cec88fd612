/*
 * Video source ids; None, Unspecified and InvalidSource are zero, Last equals Primary (0x100), and
 * Desktop and Default sit at 0x2000 and 0x2001.
 */
namespace Crestron.Zalbera.Presentation.Core.Enums
{
    public enum VideoSource
    {
        None        = 0x000,
        Primary     = 0x100,
        Extended    = 0x101,
        // there are additional values depending on layout model

        Unspecified     = None,
        InvalidSource   = None,
        DisplayPrimary  = Primary,
        DisplaySecondary = Extended,
        Last            = Primary,
        Desktop         = 0x2000,
        Default         = 0x2001,
    }
}
