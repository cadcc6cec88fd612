namespace Crestron.Zalbera.Presentation.Core.Enums
{
    /// <summary>
    /// Unknown is 0 and Auto is 1, so an unset value reads as Unknown.
    /// </summary>
    public enum VideoCodec
    {
        Unknown,
        Auto,
        JPEG,
        H264,
        H265,
        VP8,
        VP9,
        H265_QuasaviaLl,

        Automatic = Auto,
        MJpeg = JPEG,
        MpegH264 = H264,
        None = Unknown,
    }
}
