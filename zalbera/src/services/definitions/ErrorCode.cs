/*
 * Error codes grouped into blocks: each failure kind starts a block at a fixed value and the
 * members after it count up by one, e.g. InvalidConnectState is 0x7001 and InvalidLoginState
 * 0x9003. Null is 1 because it follows None.
 */
namespace zalbera.services.definitions
{
    public enum ErrorCode
    {
        None        = 0x0000,

        Null,
        NotSupported    = 0x1000,
        NoActiveSender,

        PropertyUpdateException = 0x2000,

        PropertyNotChanged,
        PropertyOutOfRange,
        PropertyNotSettable,

        MethodInvocationException = 0x3000,

        InvalidServiceState     = 0x4000,
        InitializationError,
        ServiceUnitialized,

        QueryFailed             = 0x5000,

        DiscoverFailed          = 0x6000,

        ConnectFailed           = 0x7000,
        InvalidConnectState,

        DisconnectFailed        = 0x8000,
        InvalidDisconnectState,

        LoginFailed             = 0x9000,
        LoginRequired,
        LoginRejected,
        InvalidLoginState,

        /// <summary>
        /// 0x10000 comes straight after 0x9000, so block starts are not evenly spaced, and no block
        /// starts at 0x13000.
        /// </summary>
        LoggedOut               = 0x10000,
        InvalidLogoutState,

        PlayFailed              = 0x11000,
        InvalidPlayState,

        PauseFailed             = 0x12000,
        InvalidPauseState,

        StopFailed              = 0x14000,
        InvalidStopState,

        ModeratorMode           = 0x15000,

        TimedOut                = 0x16000,

        CertificateFailed       = 0x17000,
        InvalidCertificate,

        SecureChannelFailed     = 0x18000,
        UnSecureChannel,

        CanvasConnectFailed     = 0x19000,

        CanvasDisconnectFailed  = 0x20000,

        CanvasRegisterFailed    = 0x21000,

        CanvasDeregisterFailed  = 0x22000,
    };
}
