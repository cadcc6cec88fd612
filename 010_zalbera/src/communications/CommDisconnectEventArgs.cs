using zalbera.communications.channel;

namespace zalbera.communications
{
    public class CommDisconnectEventArgs : ChannelDisconnectEventArgs
    {
        internal CommDisconnectEventArgs(ChannelDisconnectEventArgs channelDiscArgs)
        : base(channelDiscArgs.ChannelId, channelDiscArgs.Code, channelDiscArgs.CodeType, channelDiscArgs.Reason, channelDiscArgs.WasClean)
        {
        }
    }
}
