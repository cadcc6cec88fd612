using zalbera.communications.channel;

namespace zalbera.communications
{
    public class CommErrorEventArgs : ChannelErrorEventArgs
    {
        internal CommErrorEventArgs(ChannelErrorEventArgs channelErrorArgs)
        : base(channelErrorArgs.ChannelId, channelErrorArgs.Code, channelErrorArgs.Reason)
        {
        }
    }
}
