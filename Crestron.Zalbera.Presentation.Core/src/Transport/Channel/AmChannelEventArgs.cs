using System;

namespace Crestron.Zalbera.Presentation.Core.Transport.Channel
{
    /// <summary>
    /// Represents the args for the event delegate method called when data is
    /// received from the transport channel
    /// </summary>
    public class ChannelReceivedEventArgs : EventArgs
    {
        private string _channelId;
        private string _text;
        private byte[] _data;
        private ulong _size;
        private bool _isBinary;
        private bool _isText;

        /// <summary>
        /// Constructor: channel type for data packet received
        /// </summary>
        /// <param name="channelId">string the form [ip_addr]|[connection_index]</param>
        /// <param name="data">data contained in the message</param>
        /// <param name="size">number of bytes contained in the message</param>
        internal ChannelReceivedEventArgs(string channelId, byte[] data, ulong size)
        {
            _channelId = channelId;
            _data = data;
            _size = size;
            _isBinary = true;
        }

        /// <summary>
        /// Constructor: channel type for string packet received
        /// </summary>
        /// <param name="channelId">string the form [ip_addr]|[connection_index]</param>
        /// <param name="text">text contained in the message</param>
        internal ChannelReceivedEventArgs(string channelId, string text)
        {
            _channelId = channelId;
            _text = text;
            _size = Convert.ToUInt64(text.Length);
            _isText = true;
        }

        public string ChannelId => _channelId;

        public string Text => _text;

        public byte[] Data => _data;

        public ulong Size => _size;

        public bool IsBinaryData()
        {
            return _isBinary;
        }

        public bool IsTextData()
        {
            return _isText;
        }
    }

    /// <summary>
    /// Represents the args for the delegate event for when a transport channel has completed
    /// a disconnect request.
    /// </summary>
    public class ChannelDisconnectEventArgs : EventArgs
    {
        private string _channelId;
        private string _reason;
        private ushort _code;
        private string _codeType;
        private bool _clean;

        /// <summary>
        /// Constructor: channel disconnect args
        /// </summary>
        /// <param name="channelId">string for the channel identifier</param>
        /// <param name="code">disconnect status code</param>
        /// <param name="codeType">status code type</param>
        /// <param name="reason">reason for the disconnect</param>
        /// <param name="clean">flag to signal if was normal or forceful disconnect</param>
        internal ChannelDisconnectEventArgs(string channelId, ushort code, string codeType, string reason, bool clean)
        {
            _channelId = channelId;
            _reason = reason;
            _code = code;
            _codeType = codeType;
            _clean = clean;
        }

        public string ChannelId => _channelId;

        public ushort Code => _code;

        public string CodeType => _codeType;

        public string Reason => _reason;

        public bool WasClean => _clean;
    }

    /// <summary>
    /// Represents the event delegate args for when an error occurs on a communication channel
    /// </summary>
    public class ChannelErrorEventArgs
    {
        private string _channelId;
        private int _code;
        private string _reason;

        /// <summary>
        /// Constructor: channel error event generated on the transport channel
        /// </summary>
        /// <param name="channelId">channel identifier</param>
        /// <param name="code">status code for the error</param>
        /// <param name="reason">description for the error</param>
        internal ChannelErrorEventArgs(string channelId, int code, string reason)
        {
            _channelId = channelId;
            _code = code;
            _reason = reason;
        }

        public string ChannelId => _channelId;

        public int Code => _code;

        public string Reason => _reason;
    }
}
