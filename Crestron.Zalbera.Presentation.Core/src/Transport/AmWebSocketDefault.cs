namespace Crestron.Zalbera.Presentation.Core.Transport
{
    /// <summary>
    /// The default settings for the port number.
    /// </summary>
    public static class AmWebSocketDefault
    {
        /// <summary>
        /// The default port.
        /// </summary>
        public const ushort Port = 58887;
    }
}
