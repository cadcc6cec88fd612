/*
 * CCD scaling modes; Preferred is 128, not the next value after Custom's 5.
 */
namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    public enum DisplayConfigScaling : uint
    {
        NotSpecified = 0,

        Identity = 1,

        Centered = 2,

        Stretched = 3,

        AspectRatioCenteredMax = 4,

        Custom = 5,

        Preferred = 128,
    }
}
