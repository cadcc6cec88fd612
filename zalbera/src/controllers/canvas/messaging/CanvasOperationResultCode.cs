using System.Windows.Controls;

namespace zalbera.controllers.canvas.messaging
{
    /// <summary>
    /// Uninitialized is zero, so a default result reads as still in progress, not as Success.
    /// </summary>
    public enum CanvasOperationResultCode
    {
        /// <summary>Response still in progress</summary>
        Uninitialized,
        /// <summary>Authentication failed</summary>
        AuthenticationFailed,
        /// <summary>Operation Rejected</summary>
        Rejected,
        /// <summary>Success</summary>
        Success,
        /// <summary>Error</summary>
        Error,
    }
}
