/*
 * Carries one received message to subscribers: the channel it came in on, its type, its payload
 * bytes and its size, all fixed at construction and read-only afterward.
 */
using System;

namespace Crestron.Zalbera.Presentation.Core.Transport
{
    public class CommReceivedEventArgs : EventArgs
    {
        private string _channelId;
        private uint _msgType;
        private byte[] _data;
        private ulong _size;

        public string ChannelId
        {
            get
            {
                return _channelId;
            }
        }

        public uint MessageType
        {
            get
            {
                return _msgType;
            }
        }

        public byte[] Data
        {
            get
            {
                return _data;
            }
        }

        public ulong Size
        {
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// The message type comes in as a ushort and is widened to uint for storage. Size is stored
        /// as given and is not checked against Data's length.
        /// </summary>
        internal CommReceivedEventArgs(string channelId, ushort messageType, byte[] data, ulong size)
        {
            _channelId = channelId;
            _data = data;
            _size = size;
            _msgType = messageType;
        }
    }
}
