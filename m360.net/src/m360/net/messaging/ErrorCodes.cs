namespace m360.net.messaging
{
    /// <summary>
    /// The first group keeps the fixed JSON-RPC 2.0 values; the others sit in separate negative
    /// bands per category.
    /// </summary>
    public enum ErrorCodes
    {
        // JSON-RPC-defined error codes:
        ParseError = -32700,
        InvalidRequest = -32600,
        MethodNotFound = -32601,
        InvlaidParameters = -32602,
        Internal = -32603,

        // HiveOS-defined error codes:
        TimedOut = -31000,
        NotAuthorized = -30000,
        AuthorizationFailed = -30001,
        InvalidHandle = -30002,
        InvalidNotification = -29000,
        NotificationNotHandled = -29001,
        InvalidResponse = -28000,
        ResponseNotHandled = -28001,

        // Authorization errors whose data carries the receiver's nonce (AuthorizationRequired):
        ClientAuthorizationRequired = NotAuthorized,
        ClientBearerAuthorizationRequired = AuthorizationFailed,

        // The names the senders use for the codes above:
        Unauthorized = NotAuthorized,
        AuthorizationNeeded = NotAuthorized,
        AuthorizationRequired = AuthorizationFailed,
        OperationTimedOut = TimedOut,
        InitializationError = TimedOut,
        InternalError = Internal,
        RuntimeError = Internal,
    };
}
