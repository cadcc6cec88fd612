/*
 * Rewraps a channel-level disconnect event as a transport-level one by copying its channel ID,
 * code, code type, reason and clean-close flag.
 */
using Crestron.Zalbera.Presentation.Core.Transport.Channel;

namespace Crestron.Zalbera.Presentation.Core.Transport
{
    public class CommDisconnectEventArgs : ChannelDisconnectEventArgs
    {
        internal CommDisconnectEventArgs(ChannelDisconnectEventArgs channelDiscArgs)
        : base(channelDiscArgs.ChannelId, channelDiscArgs.Code, channelDiscArgs.CodeType, channelDiscArgs.Reason, channelDiscArgs.WasClean)
        {
        }
    }
}
