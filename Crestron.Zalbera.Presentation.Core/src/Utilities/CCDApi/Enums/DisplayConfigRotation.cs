/*
 * CCD rotation values; Identity is 1 because 0 means not specified.
 */
namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    public enum DisplayConfigRotation : uint
    {
        NotSpecified = 0,

        Identity = 1,

        Rotate90 = 2,

        Rotate180 = 3,

        Rotate270 = 4,
    }
}
