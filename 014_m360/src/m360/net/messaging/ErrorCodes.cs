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
    };
}
