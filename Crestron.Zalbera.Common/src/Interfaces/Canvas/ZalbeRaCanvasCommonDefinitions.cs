using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Crestron.Zalbera.Common.Interfaces.Canvas
{
    /// <summary>
    /// Outer delegates carry only a result, with no source, unlike the TaskCompleted and
    /// TaskErrored pairs below.
    /// </summary>
    public delegate void OuterTaskCompleted<in T>(T result); // data completed result
    public delegate void OuterTaskErrored<in T>(T result); // data error result

    public delegate void TaskCompleted<in TSource>(TSource source);
    public delegate void TaskCompleted<in TSource, in T>(TSource source, T result); // data completed result
    public delegate void TaskErrored<in TSource>(TSource source, ErrorCode code, string message);
    public delegate void TaskErrored<in TSource, in T>(TSource source, ErrorCode code, string message, T data); // data error/failure result
    /// <summary>
    /// Raised with both the previous and the new value so handlers can compare them without keeping
    /// their own copy.
    /// </summary>
    public delegate void TaskPropertyUpdated<in TSource, in T>(TSource source, T old, T @new);

    /// <summary>
    /// Positive values are local failures grouped by hex block per area; negative values mirror
    /// error codes returned by the remote side.
    /// </summary>
    public enum ErrorCode
    {
        // Generic
        None = 0,
        Null = 1,
        NotSupported = 0x0000_1000,
        NoActiveSender = 0x0000_1001,

        // PropertyProxy specific messages
        PropertyUpdateException = 0x0000_2000,
        PropertyNotChanged = 0x0000_2001,
        PropertyOutOfRange = 0x0000_2002,
        PropertyNotSettable = 0x0000_2003,

        // MethodProxy specific messages
        MethodInvocationException = 0x0000_3000,

        // Service specific messages
        InvalidServiceState = 0x0000_4000,
        InitializationError = 0x0000_4001,
        ServiceUnitialized = 0x0000_4002,
        QueryFailed = 0x0000_5000,
        DiscoverFailed = 0x0000_6000,
        ConnectFailed = 0x0000_7000,
        InvalidConnectState = 0x0000_7001,
        DisconnectFailed = 0x0000_8000,
        InvalidDisconnectState = 0x0000_8001,
        LoginFailed = 0x0000_9000,
        LoginRequired = 0x0000_9001,
        LoginRejected = 0x0000_9002,
        InvalidLoginState = 0x0000_9003,
        /// <summary>
        /// This breaks the 0x1000 step pattern: 0x0001_0000 follows 0x0000_9003, so codes are not
        /// contiguous per hundred.
        /// </summary>
        LoggedOut = 0x0001_0000,
        InvalidLogoutState = 0x0001_0001,
        PlayFailed = 0x0001_1000,
        InvalidPlayState = 0x0001_1001,
        PauseFailed = 0x0001_2000,
        InvalidPauseState = 0x0001_2001,
        StopFailed = 0x0001_4000,
        InvalidStopState = 0x0001_4001,


        ModeratorMode = 0x0001_5000,


        TimedOut = 0x0001_6000,


        CertificateFailed = 0x0001_7000,
        InvalidCertificate = 0x0001_7001,
        SecureChannelFailed = 0x0001_8000,
        UnSecureChannel = 0x0001_8001,

        CanvasConnectFailed = 0x0001_9000,
        CanvasDisconnectFailed = 0x0002_0000,
        CanvasRegisterFailed = 0x0002_1000,
        CanvasDeregisterFailed = 0x0002_2000,


        /// <summary>
        /// Unknown is the only small negative code; the remote block starts at -27000, so -1 cannot
        /// clash with it.
        /// </summary>
        Unknown = -1,

        // JSON-RPC Exceptions -- These correspond to the JSON-RPC as defined by http://www.jsonrpc.org/specification
        RemoteParseError = -32700,
        RemoteInvalidRequest = -32600,
        RemoteMethodNotFound = -32601,
        RemoteInvalidParameters = -32602,
        RemoteInternal = -32603,

        // ZalbeRa Exceptions -- ZalbeRa assigned error codes
        RemoteTimedOut = -31000,
        RemoteNotAuthorized = -30000,
        RemoteAuthorizationFailed = -30001,
        RemoteInvalidHandle = -30002,
        RemoteProjectionLocked = -30003,
        RemoteInvalidNotification = -29000,
        RemoteNotificationNotHandled = -29001,
        RemoteInvalidResponse = -28000,
        RemoteResponseNotHandled = -28001,
        RemotePropertyNotSettable = -27000,
        RemotePropertyNotChanged = -27001,
        RemotePropertyFailedToSet = -27002,

        // Names the callers use for the members above (each alias has the value its twin file uses)
        Unsupported = NotSupported,
        InternalError = MethodInvocationException,
        CertificateError = CertificateFailed,
        PropertyUnchanged = PropertyNotChanged,
        InvalidValue = PropertyNotSettable,
        PropertyError = PropertyUpdateException,
        ModelNotAvailable = Null,

        NotInitialized = ServiceUnitialized,
        NotLoggedIn = LoggedOut,

        ServiceLoadFailed = InvalidServiceState,
        ServiceInitializeFailed = InitializationError,
        EndpointQueryFailed = QueryFailed,
        ServiceDiscoverFailed = DiscoverFailed,
        ServiceLoginInvalidState = InvalidLoginState,
        ServiceLoginFailed = LoginFailed,
        ServiceConnectInvalidState = InvalidDisconnectState,
        ServicePlayFailed = PlayFailed,
        ServicePlayInvalidState = InvalidPlayState,
        ServicePauseFailed = PauseFailed,
        ServicePauseInvalidState = InvalidPauseState,
        ServiceStopFailed = StopFailed,
        ServiceStopInvalidState = InvalidStopState,

        ZalbeRaSender_ValueOutOfRange = PropertyOutOfRange,
        ZalbeRaSender_PropertyNotSettable = PropertyNotSettable,
        ZalbeRaSender_LoadingFailure = InvalidServiceState,
        ZalbeRaSender_QueryFailure = QueryFailed,
        ZalbeRaSender_DiscoveryFailure = DiscoverFailed,
        ZalbeRaSender_LoginFailure = LoginRejected,
        ZalbeRaSender_ConnectionFailure = ConnectFailed,
        ZalbeRaSender_StartingFailure = PlayFailed,
        ZalbeRaSender_ModeratorRequired = ModeratorMode,
        ZalbeRaSender_PausingFailure = PauseFailed,
        ZalbeRaSender_StoppingFailure = StopFailed,
        ZalbeRaSender_NotSupported = NotSupported,

        UnknownFailure = InvalidServiceState,
        ServiceNotInitialized = InitializationError,
        InvalidAddress = SecureChannelFailed,
        StreamNotReceived = QueryFailed,
        CertificateMismatch = CertificateFailed,
        TryingToConnect = ConnectFailed,
        AuthorizationFailed = LoginRejected,
        PasscodeRequired = LoginRequired,
        PropertyUpdateFailed = PlayFailed,
        FeatureNotSupported = PropertyNotSettable,
        RemoteRequestFailed = PropertyUpdateException,
        ValueMismatch = PropertyNotChanged,
        ValueOutOfRange = PropertyOutOfRange,
        ApiErrorTimeoutReached = DiscoverFailed,

        CONNECT_ERROR = CanvasConnectFailed,
        DISCONNECT_ERROR = CanvasDisconnectFailed,
        REGISTER_USER_ERROR = CanvasRegisterFailed,
        DEREGISTER_USER_ERROR = CanvasDeregisterFailed,
        TIMEOUT = TimedOut,
        NO_CONNECT = InvalidConnectState,
        UNKNOWN = InvalidDisconnectState,
        INTERNAL_ERROR = MethodInvocationException,
        AUTHORIZATION_FAILED = LoginRejected,
        AUTHORIZATION_REQUIRED = LoginRequired,
        ERROR_INVALID_RESPONSE = ConnectFailed,

        AuthorizationRequired = LoginRejected,      // m360.net.client: "Incorrect passcode"
        AuthorizationNeeded = LoginRequired,        // m360.net.client: "Passcode required"
        ProtocolError = ConnectFailed,

        InvalidSecurityCode = LoginRejected,
        SecurityCodeRequired = LoginRequired,
        HttpsCertificatesValidationFailed = CertificateFailed,
        SECURE_CHANNEL_REQUIRED = SecureChannelFailed,

        PeripheralBusy = InvalidServiceState
    }

    #region 4SeriesReasonCode

    /// <summary>
    /// Serialized by name, so "E1000" appears in JSON rather than 0; renaming a member changes the
    /// wire format.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ZalbeRaStatusCode
    {
        /// <summary>
        /// Members have no explicit values, so their integer values follow declaration order, not
        /// the number in the name; insert new ones only by name-based use.
        /// </summary>
        E1000,      /* INT: Internal Server Error*/
        E1001,      /* MD_UIDS: MD_UID(s) not found*/
        E1002,      /* DEVICE_NAME_NOT_FOUND: Zalbera 4.0 receiver cannot be found*/
        E1003,      /* SEND_ERR: Unknown error occurred while sending the message*/
        E1004,      /* INVALID_PARAMS: Invalid params in the schema*/
        E1005,      /* INVALID_METHOD: Method not found*/
        E1006,      /* INVALID_JSON_FOR MAT: Invalid format JSON packet received*/
        E1007,      /* MESSAGE_DELIVERY_FAILED: Hosted service error*/
        E1008,      /* INVALID_ID: ID not found*/
        E1009,      /* WATERMARK_MUST_BE_DE FINED: Watermark Image must be defined*/
        E1010,      /* MICROPHONE_MUST_BE_D EFINED: Microphone Gain must be defined*/
        E1011,      /* RESOLUTION_MUST_BE_D EFINED: Streaming Resolution must be defined*/
        E1012,      /* WATERMARK_MUST_BE_A RRAY: Watermark array must be defined*/
        E1013,      /* INVALID_MODE_VALUE: Invalid mode specified*/
        E1014,      /* Invalid Watermark Id specified. Id can only be ‘left’ and ‘right.’ */
        E1015,      /* Invalid file size of display image.*/
        E1016,      /* Display Image file creation failed.*/
        E1017,      /* DEVICE_IDS_MUST_BE_DE FINED: Device IDs must be defined*/
        E1018,      /* DESCRIPTOR_PATH_MUST_ BE_DEFINED: Descriptor path must be defined*/
        E1019,      /* Resolution not supported*/
        E1020,      /* DEVICE_ID_ALREADY_EXI STS: Device ID already exists*/
        E1060,      /* The specified Device ID(s) are not found.*/
        E1061,      /* Decoder using requested MD_UID.*/
        E1062,      /* Unknown encoder type*/
        E1063,      /* Invalid packet. Packet does not contain the device ID */
        E1064,      /* Device independent mode is disabled in the system. */
        E1070,      /* 5x series - Only Moderator is allowed to select source */
        E1071,      /* 5x series - Sharing Content cannot select source*/
        E1072,      /* 5x series - Only Moderator or HOST can lock receiver source */
        E1073,      /* 5x series - Only Moderator or HOST can unlock receiver source */
        E1074,      /* 5x series - Only Moderator actions are performed in this state */

        // 10000-series - Icon GW specific rc
        E10001,  /* GW_SEND_ERR: Unknown error occurred while sending the message from Icon GW */
        E10002,  /* GW_STATUS_NOT_READY: Specified Icon GW is not in READY state */
        E10003,  /* GW_VERSION_UNSUPPORTED: Specified Icon GW version is not supported by Applet */
        E10004,  /* GW_PARAMS_INVALID: Invalid params to/from a Icon GW */
        E10005,  /* GW_METHOD_NOT_FOUND: Method is not found in Icon GW */
        E10006,  /* GW_JSON_INVALID: JSON format is not valid received by Icon GW */
        E10007,  /* GW_APPLET_NOT_RUNNING: Applet is not running in Icon GW */
        E10008,  /* GW_NOT_FOUND: Icon Gateway not found */

        // Names the callers use, by position (E1019 has none)
        SUCCESS = E1000,
        BAD_PARAMETER = E1001,
        OPERATION_TIMEOUT = E1013,
        OperationComplete = E1000,
        OperationFailedInternalError = E1001,
        AllocateTxFailedInternalError = E1002,
        EstablishCryptoFailedInternalError = E1003,
        SenderBusy = E1004,
        PresentationInProgress = E1005,
        ReadyToPresent = E1006,
        FailedDuringRelease = E1007,
        InvalidSourceString = E1008,
        FailedHandleInstanceMismatch = E1009,
        Reserved = E1010,
        FailedMemoryAllocation = E1011,
        UserNotFound = E1012,
        InvalidHandle = E1013,
        ByodUserStatusNotDetected = E1014,
        ConnectionNotEstablished = E1015,
        ConnectionClosed = E1016,
        SenderNameNotInUse = E1017,
        FailedDueToFaultyProjectionState = E1018,
        SessionPasswordNotEnforced = E1020,
        SessionUninitialized = E1060,
        FailedSessionUserNotFound = E1061,
        FailedSessionUserHandleInstanceMismatch = E1062,
        FailedSessionUserAccessDenied = E1063,
        FailedSessionUserAcknowledgementTimedOut = E1064,
        FailedSessionEvent = E1070,
        SessionUserAccessGranted = E1071,
        SessionUserAcknowledgementTimedOut = E1072,
        SessionUserAcknowledgementAccessDenied = E1073,
        SessionUserAcknowledgementAccessGranted = E1074,
        FailedAcrobatWorkerMethod = E10001,
        UserClientConnectionfailed = E10002,
        UserClientLoginRequired = E10003,
        UserClientLoginRejected = E10004,
        UserClientInvalidConnectState = E10005,
        UserClientInvalidDisconnectState = E10006,
        UserClientDisconnectfailed = E10007,
        UserClientRegisterFailed = E10008,
    }

    /// <summary>
    /// Also serialized by name; Uninitialized is first, so a default-initialized value reads as
    /// Uninitialized, not Success.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ZalbeRaCanvasStatusCode
    {
        Uninitialized,
        Success,
        UnexpectedError,
        InternalError,
        NotImplemented,
        AuthenticationFailed,
        TimeOut,

        COMPLETE = Success,
        IN_PROGRESS = Uninitialized,
        FAILED = UnexpectedError,
        TASK_TIMED_OUT = TimeOut,
    }
    #endregion
}
