namespace zalbera.controllers.canvas.messaging
{
    /// <summary>
    /// Method and event name strings for the canvas JSON messages. The string value, not the
    /// constant name, is what has to match on the other side.
    /// </summary>
    internal static class JsonMethodNames
    {
        // constants used for all methods implemented
        internal const string RpcZalbeRaCanvasApi = "IRpcZalbeRaCanvas.";                                     // used for checks extension

        /// <summary>
        /// Each canvas method name is the RpcZalbeRaCanvasApi prefix followed by the method, so a
        /// prefix test matches all of them.
        /// </summary>
        internal const string RegisterCanvasUser = "IRpcZalbeRaCanvas.RegisterCanvasUser";
        internal const string DeregisterCanvasUser = "IRpcZalbeRaCanvas.DeregisterCanvasUser";    

        /// <summary>
        /// The wire name is GetZalbeRaInformation, which is longer than the constant name.
        /// </summary>
        internal const string GetZalbeRaInfo = "IRpcZalbeRaCanvas.GetZalbeRaInformation";
        internal const string PausePresentation = "IRpcZalbeRaCanvas.PausePresentation";
        internal const string MutePresentation = "IRpcZalbeRaCanvas.MutePresentation";
        /// <summary>
        /// On the wire this is spelled UnMutePresentation, with a capital M, unlike the constant
        /// name.
        /// </summary>
        internal const string UnmutePresentation = "IRpcZalbeRaCanvas.UnMutePresentation";
        internal const string StopPresentation = "IRpcZalbeRaCanvas.StopPresentation";
        internal const string SwapPresentation = "IRpcZalbeRaCanvas.SwapPresentation";
        internal const string StartPresentation = "IRpcZalbeRaCanvas.StartPresentation";
        internal const string SetFullScreenPresentation = "IRpcZalbeRaCanvas.SetFullScreenPresentation";
        internal const string Disconnect = "IRpcZalbeRaCanvas.Disconnect";
        internal const string RenameCanvasUser = "IRpcZalbeRaCanvas.RenameCanvasUser";
        internal const string RequestCanvasLayoutChange = "IRpcZalbeRaCanvas.RequestCanvasLayoutChange";
        internal const string UpdateSessionDelegationOption = "IRpcZalbeRaCanvas.UpdateSessionDelegationOption";
        internal const string RespondToCanvasRequest = "IRpcZalbeRaCanvas.RespondToCanvasRequest";

        // internal
        internal const string RpcInternal = "internal.";                                                        // used for checks extension
        /// <summary>
        /// Internal names start with RpcInternal instead of the canvas prefix, so a prefix test
        /// keeps them apart from canvas methods.
        /// </summary>
        internal const string ConnectCanvas = "internal.ConnectCanvas";
        internal const string DisconnectCanvas = "internal.DisconnectCanvas";

        // events
        internal const string ZalbeRaCanvasLayoutStatesChangedEvent = "IRpcZalbeRaCanvas.ZalbeRaCanvasLayoutStatesChangedEvent";
        /// <summary>
        /// Events use the same prefix as methods, so a prefix test alone does not tell them apart;
        /// only the Event suffix does.
        /// </summary>
        internal const string ZalbeRaCanvasStatusEvent = "IRpcZalbeRaCanvas.ZalbeRaCanvasStatusEvent";
        internal const string ZalbeRaCanvasRequestEvent = "IRpcZalbeRaCanvas.ZalbeRaCanvasRequestEvent";
        internal const string ZalbeRaUserListChangedEvent = "IRpcZalbeRaCanvas.ZalbeRaUserListChangedEvent";
    }
}
