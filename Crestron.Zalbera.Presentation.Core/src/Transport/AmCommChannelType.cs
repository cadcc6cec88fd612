/*
 * Flags naming a channel's transport; Websocket aliases AmWebSocket, both 0x01.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Transport
{
    [Flags]
    public enum AmCommChannelType
    {
        None = 0x00,
        AmWebSocket = 0x01,

        Websocket = AmWebSocket,
    }
}
