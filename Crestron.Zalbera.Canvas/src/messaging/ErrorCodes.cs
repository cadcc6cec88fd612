namespace Crestron.Zalbera.Canvas.messaging
{
    /// <summary>
    /// Codes -32700 to -32603 are the standard JSON-RPC 2.0 reserved codes. The codes below them
    /// are specific to this application and lie outside that range.
    /// </summary>
    public enum ErrorCodes
    {
        //JSON RPC Error codes
        ParseError       = -32700,  ///< invalid JSON was received by the server.
        InvalidRequest   = -32600,  ///< The JSON sent is not a valid Request object.
        MethodNotFound   = -32601,  ///< The method does not exist / is not available.
        /// <summary>
        /// The member name is misspelled. Renaming it would break source that refers to it, though
        /// the numeric value is what is sent.
        /// </summary>
        InvlaidParameters= -32602,  ///< Invalid method parameter(s).
        Internal         = -32603, ///<Inernal JSON-RPC error

        //Application Error codes
        TimedOut            = -31000,///<Endpoint Timeout 
        /// <summary>
        /// Codes -30000 to -30002 form the authorization group.
        /// </summary>
        NotAuthorized       = -30000,///<Include this method in the Unauthorized method list to bypass methods for which Authorization is not required
        AuthorizationFailed = -30001,///<Authorization failed for an unknown reason
        InvalidHandle       = -30002,///<Authentication request was invlaid because there was no prior outstanding Authorization Challenge.

        /// <summary>
        /// Codes -29000/-29001 cover notifications, and -28000/-28001 cover responses. In each
        /// pair, 000 means malformed and 001 means valid but not handled.
        /// </summary>
        InvalidNotification    = -29000,///<Notification was malformed
        NotificationNotHandled = -29001,///<Notification was valid but not handled
        InvalidResponse        = -28000,///<Response was malformed
        ResponseNotHandled     = -28001,///<Response was valid but not handled

        AuthorizationRequired     = NotAuthorized,
        UserAuthorizationRequired = AuthorizationFailed
    }
}

namespace Crestron.Zalbera.Canvas.messaging
{
    /// <summary>
    /// Each full method name is a prefix plus an operation, for example "IRpcZalbeRaCanvas." +
    /// "RegisterCanvasUser" gives "IRpcZalbeRaCanvas.RegisterCanvasUser". These strings must match
    /// the peer exactly, including case.
    /// </summary>
    internal static class JsonMethodNames
    {
        /*
        * JSON RPC Request Method Names
        **/

        //Canvas
        internal const string RpcZalbeRaCanvasApi = "IRpcZalbeRaCanvas.";
        internal const string RegisterCanvasUser = RpcZalbeRaCanvasApi + "RegisterCanvasUser";
        internal const string DeregisterCanvasUser = RpcZalbeRaCanvasApi + "DeregisterCanvasUser";
        internal const string GetZalbeRaInfo = RpcZalbeRaCanvasApi + "GetZalbeRaInformation";
        internal const string PausePresentation = RpcZalbeRaCanvasApi + "PausePresentation";
        internal const string MutePresentation = RpcZalbeRaCanvasApi + "MutePresentation";
        /// <summary>
        /// Written as "UnMute" on the wire, although the constant is named Unmute.
        /// </summary>
        internal const string UnmutePresentation = RpcZalbeRaCanvasApi + "UnMutePresentation";
        internal const string StopPresentation = RpcZalbeRaCanvasApi + "StopPresentation";
        internal const string SwapPresentation = RpcZalbeRaCanvasApi + "SwapPresentation";
        internal const string StartPresentation = RpcZalbeRaCanvasApi + "StartPresentation";
        internal const string SetFullScreenPresentation = RpcZalbeRaCanvasApi + "SetFullScreenPresentation";
        internal const string Disconnect = RpcZalbeRaCanvasApi + "Disconnect";
        internal const string RenameCanvasUser = RpcZalbeRaCanvasApi + "RenameCanvasUser";
        internal const string RequestCanvasLayoutChange = RpcZalbeRaCanvasApi + "RequestCanvasLayoutChange";
        internal const string UpdateSessionDelegationOption = RpcZalbeRaCanvasApi + "UpdateSessionDelegationOption";
        internal const string RespondToCanvasRequest = RpcZalbeRaCanvasApi + "RespondToCanvasRequest";

        //Peripherals
        internal const string RpcPeripheralControlApi = "PeripheralControlApi.";
        /// <summary>
        /// The peripheral operation names are camelCase, unlike the PascalCase canvas names.
        /// </summary>
        internal const string SendPeripheralRegister = RpcPeripheralControlApi + "register";
        internal const string SendPeripheralUnRegister = RpcPeripheralControlApi + "unregister";
        internal const string SendPeripheralHIDConnect = RpcPeripheralControlApi + "connectHIDStream";
        internal const string SendPeripheralHIDDisconnect = RpcPeripheralControlApi + "disconnectHIDStream";
        internal const string SendPeripheralAcquire = RpcPeripheralControlApi + "connectConferencingPeripherals";
        internal const string SendPeripheralRelease = RpcPeripheralControlApi + "disconnectConferencingPeripherals";

        //Internal
        internal const string RpcInternal = "internal.";
        /// <summary>
        /// The "internal." prefix sets these names apart from remote API calls.
        /// </summary>
        internal const string ConnectCanvas = RpcInternal + "ConnectCanvas";
        internal const string DisconnectCanvas = RpcInternal + "DisconnectCanvas";


        /* 
        * JSON RPC Response Method Names
        **/

        //Canvas
        internal const string ZalbeRaCanvasLayoutStatesChangedEvent = RpcZalbeRaCanvasApi + "ZalbeRaCanvasLayoutStatesChangedEvent";
        /// <summary>
        /// These are inbound event names and share the canvas prefix with the outbound requests.
        /// </summary>
        internal const string ZalbeRaCanvasStatusEvent = RpcZalbeRaCanvasApi + "ZalbeRaCanvasStatusEvent";
        internal const string ZalbeRaCanvasRequestEvent = RpcZalbeRaCanvasApi + "ZalbeRaCanvasRequestEvent";
        internal const string ZalbeRaUserListChangedEvent = RpcZalbeRaCanvasApi + "ZalbeRaUserListChangedEvent";

        //Peripheral
        internal const string PeripheralOnStatusEvent = RpcPeripheralControlApi + "OnStatus";
    }
}
