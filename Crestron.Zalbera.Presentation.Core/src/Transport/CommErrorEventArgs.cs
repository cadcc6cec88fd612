/*
 * Rewraps a channel-level error event as a transport-level one by copying its channel ID, code and
 * reason.
 */
using Crestron.Zalbera.Presentation.Core.Transport.Channel;

namespace Crestron.Zalbera.Presentation.Core.Transport
{
    public class CommErrorEventArgs : ChannelErrorEventArgs
    {
        internal CommErrorEventArgs(ChannelErrorEventArgs channelErrorArgs)
        : base(channelErrorArgs.ChannelId, channelErrorArgs.Code, channelErrorArgs.Reason)
        {
        }
    }
}
