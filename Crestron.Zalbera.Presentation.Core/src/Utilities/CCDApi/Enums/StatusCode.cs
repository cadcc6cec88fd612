namespace Crestron.Zalbera.Presentation.Core.Utilities.CCDApi.Enums 
{
    /// <summary>
    /// Same values as Win32Status. InSufficientBuffer (122) means the supplied arrays were too
    /// small for the configuration.
    /// </summary>
    public enum StatusCode : uint
    {
        Success = 0x00,

        /// <summary>
        /// An invalid parameter was passed.
        /// </summary>
        InvalidParameter = 0x57,

        NotSupported = 0x32,

        AccessDenied = 0x05,

        GenFailure = 0x1F,

        /// <summary>
        /// Indicates that the configuration of display monitors is not valid. This error can occur if the session is remoted from a session with a richer display topology, if one or more monitors is removed from the desktop, or if the video mode does not support multi-mon.
        /// </summary>
        BadConfiguration = 0x64A,

        InSufficientBuffer = 0x7A
    }
}
