/*
 * Transport kinds for comm channels, plus the default WebSocket port.
 */
using System;

namespace zalbera.communications
{
    [Flags]
    public enum AmCommChannelType
    {
        None,
        AmWebSocket =1,
    }

    public static class AmWebSocketDefault
    {
        public const ushort Port = 58887;
    }
}
