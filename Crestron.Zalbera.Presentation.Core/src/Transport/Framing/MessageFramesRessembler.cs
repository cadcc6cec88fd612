/*
 * Collects the frames of one multi-frame message into slots and joins them once every slot holds
 * data. The constructor sizes the slot list from the message size and maximum frame size and puts
 * the first frame in slot 0. Later frames arrive through AddFrame by 1-based sequence number, and
 * a caller checks AllFramesLoaded before reading GetMessagePayload.
 */
using System;
using System.Collections.Generic;

namespace Crestron.Zalbera.Presentation.Core.Transport.Framing
{
    internal class MessageFramesRessembler
    {
        public MessageFramesRessembler(string channelId, uint messageType, ulong messageSize, uint messageId, uint maxFrameSize, byte[] startFrameData)
        {
            this.ChannelId = channelId;
            this.MessageType = messageType;
            this.MessageSize = messageSize;
            this.MessageId = messageId;

            // This is ceiling division. A 2500-byte message with 1000-byte frames gives 2 full
            // frames plus a remainder, so 3 slots.
            var frameCount = (int)(messageSize / maxFrameSize);
            if ((int)(messageSize % maxFrameSize) > 0)
                frameCount++;

            Frames = new List<byte[]>(frameCount);
            // AllFramesLoaded and AddFrame treat a zero-length slot as not yet received.
            for (int i = 0; i < frameCount; i++)
                Frames.Add(new byte[0]);
            Frames[0] = startFrameData;
        }

        public string ChannelId { get; set; }
        public uint MessageType { get; set; }
        public ulong MessageSize { get; set; }
        public uint MessageId { get; set; }

        public List<byte[]> Frames { get; set; }

        public int ExpectedFrameCount()
        {
            return Frames.Count;
        }

        public bool AllFramesLoaded()
        {
            foreach (var f in Frames)
            {
                if (f.Length == 0)
                {
                    return false;
                }
            }
            return true;
        }

        public void AddFrame(uint frameSeqNum, byte[] frameData)
        {
            // Sequence numbers start at 1, so the last frame's number equals the frame count.
            if (frameSeqNum > ExpectedFrameCount())
            {
                throw new ArgumentOutOfRangeException("Frame sequence number greater than number of frames expected");
            }

            // A slot that already holds data rejects a repeated frame instead of overwriting it.
            if (Frames[(int)(frameSeqNum - 1)].Length > 0)
            {
                throw new ArgumentOutOfRangeException("Frame sequence number data already loaded");
            }

            Frames[(int)(frameSeqNum - 1)] = frameData;
        }

        public byte[] GetMessagePayload()
        {
            var retVal = new List<byte>();
            // Frames are joined in slot order, so the payload follows sequence numbers whatever
            // order the frames arrived in.
            foreach (byte[] f in Frames)
            {
                retVal.AddRange(f);
            }

            return retVal.ToArray();
        }
    }
}
