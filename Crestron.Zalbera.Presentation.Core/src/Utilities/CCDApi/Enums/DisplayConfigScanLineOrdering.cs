/*
 * CCD scan-line ordering, distinguishing progressive output from the two interlaced field orders.
 */
namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    public enum DisplayConfigScanLineOrdering : uint
    {
        NotSpecified = 0,

        Progressive = 1,

        InterlacedWithUpperFieldFirst = 2,

        InterlacedWithLowerFieldFirst = 3,
    }
}
