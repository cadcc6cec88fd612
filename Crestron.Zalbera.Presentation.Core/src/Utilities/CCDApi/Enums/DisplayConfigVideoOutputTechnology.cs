/*
 * Mirrors the CCD output technology values. Other is 0xFFFFFFFF and Internal is 0x80000000,
 * outside the 0 to 15 sequence, and 7 has no member.
 */
namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums
{
    public enum DisplayConfigVideoOutputTechnology : uint
    {
        Other = 0xFFFFFFFF,

        HD15 = 0,

        SVideo = 1,

        CompositeVideo = 2,

        ComponentVideo = 3,

        DVI = 4,

        HDMI = 5,

        LVDS = 6,

        DJPN = 8,

        SDI = 9,

        DisplayPortExternal = 10,

        DisplayPortEmbedded = 11,

        UDIExternal = 12,

        UDIEmbedded = 13,

        SDTVDongle = 14,

        Miracast = 15,

        Internal = 0x80000000,
    }
}
