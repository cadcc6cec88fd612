/*
 * Splits outgoing messages into one start frame and zero or more continuation frames, each with at
 * most 16000 payload bytes, and writes them on a ZalbeRaCommChannel. It also rebuilds incoming
 * frames into whole messages. Send stamps each message with a fresh ID and queues it on a
 * MessageSchedulerQueue that Init creates, so Init must run before Send. FrameAndSend turns a
 * queued item into frames and writes them in order. Connect attaches handlers to the channel's
 * four events; those handlers track the connected flag, feed binary frames to reassemblers keyed
 * by message ID, and re-raise channel events as framer events. A disconnect detaches the handlers,
 * so Connect must be called again to resume.
 */
#region

using System;
using System.Collections.Generic;
using Crestron.Zalbera.Presentation.Core.Transport.Channel;
using Crestron.Zalbera.Presentation.Core.Transport.Scheduler;
using CSharp.Toolkit.Logging;

#endregion

namespace Crestron.Zalbera.Presentation.Core.Transport.Framing
{
    /// <summary>
    /// Represents a message framer for ZalbeRa use. This component acts as a message assembler and packetizer
    /// to partition messages into packets to transmit over the channel.  It acts as a message reassembler
    /// from data packets received over the channel as well. Therefore it will also need a way to send any
    /// received messages that have been reassembled to any consumers of the messages.
    /// </summary>
    internal class AmMessageFramer
    {
        private const string Tag = "zalbera.comm.framer";
        /// <summary>
        /// Static, so ID generation is serialized across every framer instance even though each
        /// instance keeps its own _id counter.
        /// </summary>
        private static readonly object IdSync = new object();
        private static readonly object _inboundMsgsSync = new object();
        /// <summary>
        /// Largest payload one frame carries; used both to split outgoing messages and as the frame
        /// size handed to each inbound reassembler.
        /// </summary>
        private static long _maxFramePayloadSize = 16000;

        /// <summary>
        /// Set only by the channel's connected event and cleared only by its disconnected event;
        /// Send and Connect both check it.
        /// </summary>
        private bool _channelConnected;
        private MessageSchedulerQueue _messageQueue;
        private bool _isInit;
        /// <summary>
        /// Seed for GetNextMsgId, which increments before returning, so the first message sent gets
        /// ID 2.
        /// </summary>
        private uint _id = 1;

        /// <summary>
        /// Reassemblers for multi-frame inbound messages, keyed by message ID; an entry lives from
        /// its start frame until its last continuation frame arrives.
        /// </summary>
        private readonly Dictionary<uint, MessageFramesRessembler> _inboundMessages =
            new Dictionary<uint, MessageFramesRessembler>();

        /// <summary>
        /// Constructor: Message framer that surrounds a transport channel provider used to
        /// send and receive framed messages
        /// </summary>
        /// <param name="channel">channel provider to use for sending and receiving framed messages</param>
        internal AmMessageFramer(ZalbeRaCommChannel channel)
        {
            _channel = channel;
        }

        /// <summary>
        /// Parameterless construction is private, so every framer is built around a channel.
        /// </summary>
        private AmMessageFramer()
        {
        }

        private ZalbeRaCommChannel _channel { get; }

        public string ChannelId => _channel.ChannelId;

        public bool IsConnected()
        {
            return _channelConnected;
        }

        public event EventHandler<string> OnConnected;
        public event EventHandler<CommDisconnectEventArgs> OnDisconnected;
        public event EventHandler<CommReceivedEventArgs> OnReceived;
        public event EventHandler<CommErrorEventArgs> OnError;

        /// <summary>
        /// Repeated calls are harmless: the queue is created and its dispatcher started only on the
        /// first call, and every call returns true.
        /// </summary>
        public bool Init()
        {
            // If not already initialized...
            if (!_isInit)
            {
                _messageQueue = new MessageSchedulerQueue();

                Log.Debug(Tag, "Initializing message queue...");
                _messageQueue.StartDispatcher(this);

                _isInit = true;
            }

            return true;
        }

        /// <summary>
        /// Initiate an asynchronous connection request to the server using the underlying transport channel.  Results
        /// from the attempt are handled on the callback events from the transport channel and relayed to the framer
        /// binding object
        /// </summary>
        public void Connect()
        {
            // Handlers are attached before the channel connect starts so that a connected event
            // raised during the call is not missed; they stay attached until the channel reports a
            // disconnect.
            if (!_channelConnected)
            {
                Log.Debug(Tag, "Connect - initiating...");
                _channel.OnConnected += OnChannelConnected;
                _channel.OnReceived += OnChannelReceive;
                _channel.OnDisconnected += OnChannelDisconnected;
                _channel.OnError += OnChannelError;

                _channel.Connect();
            }
            else
            {
                Log.Debug(Tag, "Connect - channel already connected...");
            }
        }

        /// <summary>
        /// Send a message to the server asynchronously using the underlying transport channel
        /// </summary>
        /// <param name="messageType">message type</param>
        /// <param name="data">byte array for message data to transmit</param>
        /// <param name="size">size in bytes for message data</param>
        public void Send(uint messageType, byte[] data, ulong size)
        {
            // Throws instead of queueing while disconnected, so callers must wait for OnConnected
            // first.
            if (!_channelConnected)
            {
                Log.Error(Tag, "Send - error: Channel not connected");
                throw new ArgumentException("Framer - Send() - channel not connected");
            }

            // When size is smaller than the array, only the first size bytes are sent; for
            // example, a 100-byte buffer with size 10 yields a 10-byte payload. A size equal to or
            // larger than the array sends the whole array unchanged.
            var payload = data;
            if (data != null && size < (ulong) data.Length)
            {
                payload = new byte[size];
                Array.Copy(data, payload, (long) size);
            }

            // The type is cut to its low 16 bits because frames carry a 16-bit message type; for
            // example, 0x00010002 goes out as 2.
            var messageData = new MessageQueueItem
            {
                MessageType = (ushort) messageType,
                Id = GetNextMsgId(),
                Data = payload
            };
            // The item is only queued here; nothing is framed or written to the channel during
            // this call.
            _messageQueue.QueueDataPacket(messageData);
        }

        /// <summary>
        /// Frames are written in sequence order with the start frame first; the receive path needs
        /// this, because it drops continuation frames that arrive before a reassembler exists for
        /// their ID.
        /// </summary>
        public void FrameAndSend(MessageQueueItem messageDataPacket)
        {
            List<byte[]> frames = GenerateFrames(messageDataPacket);

            foreach (var frameData in frames)
            {
                _channel.Send(frameData, Convert.ToUInt64(frameData.Length));
            }
        }

        /// <summary>
        /// Example with a 40000-byte message: the start frame carries bytes 0-15999 with MsgSize
        /// 40000 and sequence 1. Continuation frames then carry 16000 bytes as sequence 2 and 8000
        /// bytes as sequence 3. An empty message yields a single start frame with an empty payload.
        /// </summary>
        private List<byte[]> GenerateFrames(MessageQueueItem messageDataPacket)
        {
            var returnFrames = new List<byte[]>();

            uint frameSeqNum = 1;
            var framePayload = new byte[0];
            long remain = Convert.ToInt64(messageDataPacket.Data.Length);
            var startIndex = 0;

            int payloadSize = 0;

            // The first chunk goes in the start frame, which also carries the message type and the
            // total message size.
            if (remain <= _maxFramePayloadSize)
            {
                payloadSize = (int) remain;
                remain = 0;
            }
            // msg is larger than max payload size
            else
            {
                payloadSize = (int) _maxFramePayloadSize;
                remain -= _maxFramePayloadSize;
            }

            // Skipped for an empty message, leaving the zero-length payload set above.
            if (payloadSize > 0)
            {
                framePayload = new byte[payloadSize];
                Array.Copy(messageDataPacket.Data, startIndex, framePayload, 0, payloadSize);
                startIndex += payloadSize;
            }

            var startFrame = new AmStartFrame();
            startFrame.MsgType = AmCommExt.MessageTypeUInt16(messageDataPacket.MessageType);
            startFrame.MsgSize = Convert.ToUInt32(messageDataPacket.Data.Length);
            startFrame.MsgId = messageDataPacket.Id;
            startFrame.FrameSeqNum = frameSeqNum;
            startFrame.PayloadSize = Convert.ToUInt32(payloadSize);
            startFrame.Payload = framePayload;

            returnFrames.Add(startFrame.ToArray());

            // Each pass moves the next chunk of at most _maxFramePayloadSize bytes into a
            // continuation frame; remain reaches zero after the last chunk, which may be shorter.
            while (remain > 0)
            {
                if (remain <= _maxFramePayloadSize)
                {
                    payloadSize = (int) remain;
                    remain = 0;
                }
                // msg is larger than max payload size
                else
                {
                    payloadSize = (int) _maxFramePayloadSize;
                    remain -= _maxFramePayloadSize;
                }

                framePayload = new byte[payloadSize];
                Array.Copy(messageDataPacket.Data, startIndex, framePayload, 0, payloadSize);
                startIndex += payloadSize;

                frameSeqNum++;
                var continueFrame = new AmContinueFrame();
                continueFrame.MsgId = messageDataPacket.Id;
                continueFrame.FrameSeqNum = frameSeqNum;
                continueFrame.PayloadSize = Convert.ToUInt32(payloadSize);
                continueFrame.Payload = framePayload;

                returnFrames.Add(continueFrame.ToArray());
            }

            return returnFrames;
        }

        /// <summary>
        /// Skips 0 when the counter wraps past uint.MaxValue, so 0 is never issued as an ID.
        /// </summary>
        private uint GetNextMsgId()
        {
            lock (IdSync)
            {
                _id++;
                if (_id == 0)
                    _id++;
                return _id;
            }
        }

        /// <summary>
        /// Disconnect from the connected server using the underlying transport channel.  Results
        /// from the attempt are handled on the callback events from the transport channel and relayed to the framer
        /// binding object
        /// </summary>
        public void Disconnect()
        {
            // The connected flag and the handlers stay as they are here; they change only when the
            // channel raises its disconnected event.
            _channel.Disconnect();
        }

        private void OnChannelConnected(object sender, EventArgs e)
        {
            _channelConnected = true;

            Log.Debug(Tag, $"Received channel connected event for channel {_channel.ChannelId}");
            OnConnected?.Invoke(this, ChannelId);
        }

        /// <summary>
        /// Only binary messages go through framing; text messages and empty binary messages are
        /// ignored without logging. The first byte decides between start and continuation parsing.
        /// </summary>
        private void OnChannelReceive(object sender, ChannelReceivedEventArgs e)
        {
            try
            {
                // binary message - handle transport framing
                if (e.IsBinaryData())
                {
                    if (e.Data.Length > 0)
                    {
                        // handle framing
                        if (e.Data[0] == AmTransportFrame.StartFrameId)
                        {
                            var receivedFrame = AmStartFrame.Parse(e.Data);

                            // single frame message - no ressembly needed
                            if (receivedFrame.MsgSize == receivedFrame.PayloadSize)
                            {
                                // A start frame whose payload already holds the whole message,
                                // including a zero-size message, is delivered at once without a
                                // reassembler.
                                RaiseOnReceived(new CommReceivedEventArgs(e.ChannelId,
                                    receivedFrame.MsgType, receivedFrame.Payload, receivedFrame.PayloadSize));
                            }
                            else
                            {
                                // Otherwise the start frame seeds a reassembler with the total
                                // size, the frame size and the first chunk. A second start frame
                                // for an ID that is still pending makes Dictionary.Add throw; the
                                // outer catch logs it and the frame is dropped.
                                var assembler = new MessageFramesRessembler(e.ChannelId, receivedFrame.MsgType, receivedFrame.MsgSize,
                                    receivedFrame.MsgId, (uint) _maxFramePayloadSize, receivedFrame.Payload);
                                _inboundMessages.Add(receivedFrame.MsgId, assembler);
                            }
                        }
                        // check for continue frame header
                        else if (e.Data[0] == AmTransportFrame.ContinueFrameId)
                        {
                            var receivedFrame = AmContinueFrame.Parse(e.Data);

                            try
                            {
                                MessageFramesRessembler assembler;

                                if (_inboundMessages.TryGetValue(receivedFrame.MsgId, out assembler))
                                {
                                    // The continuation frame's sequence number goes to the
                                    // reassembler for its message ID along with its payload.
                                    assembler.AddFrame(receivedFrame.FrameSeqNum, receivedFrame.Payload);

                                    // Once every frame is loaded, the assembled message is raised
                                    // and its entry is removed, so the ID can be used again.
                                    if (assembler.AllFramesLoaded())
                                    {
                                        // ReSharper disable once PossibleInvalidCastException
                                        RaiseOnReceived(new CommReceivedEventArgs(e.ChannelId, (ushort) assembler.MessageType,
                                            assembler.GetMessagePayload(), assembler.MessageSize));

                                        _inboundMessages.Remove(receivedFrame.MsgId);
                                    }
                                }
                                else
                                {
                                    // A continuation frame whose start frame was never seen, or
                                    // whose message has already completed, is logged and dropped.
                                    Log.Error(Tag,
                                        $"AMF-OnChannelReceive - No assembler exists for continue frame with message ID of {receivedFrame.MsgId}");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(Tag,
                                    $"AMF-OnChannelReceive - Error processing continue frame: Exception - {ex.Message}");
                            }
                        }
                        else
                        {
                            Log.Error(Tag, "AMF-OnChannelReceive - Unknown Magic ID received");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches parse errors, such as a frame shorter than its header or stated payload
                // size. It also catches exceptions from OnReceived subscribers, because
                // RaiseOnReceived runs inside this try. The frame is dropped and receiving
                // continues.
                Log.Error(Tag, $"AMF-OnChannelReceive - Exception on receiving frame: {ex.Message}");
            }
        }

        private void RaiseOnReceived(CommReceivedEventArgs args)
        {
            OnReceived?.Invoke(this, args);
        }

        private void OnChannelDisconnected(object sender, ChannelDisconnectEventArgs e)
        {
            Log.Debug(Tag, "Received channel disconnect event...");
            Log.Debug(Tag,
                $"   Code: [{e.Code}]  |  Code Type: [{e.CodeType}]  |  Closed cleanly: [{e.WasClean}]  |  Reason: {e.Reason}");
            var args = new CommDisconnectEventArgs(e);

            // The flag is cleared before OnDisconnected is raised, so subscribers already see
            // IsConnected() as false and any Send throws.
            _channelConnected = false;

            // Detaching here lets a later Connect attach the handlers again without duplicates.
            _channel.OnConnected -= OnChannelConnected;
            _channel.OnReceived -= OnChannelReceive;
            _channel.OnDisconnected -= OnChannelDisconnected;
            _channel.OnError -= OnChannelError;

            OnDisconnected?.Invoke(this, args);
        }

        private void OnChannelError(object sender, ChannelErrorEventArgs e)
        {
            // The error is written to the console and re-raised wrapped in CommErrorEventArgs; the
            // connected flag is left as it is.
            Console.WriteLine("OnWsError: Received error event - " + e.Reason);

            RaiseOnError(new CommErrorEventArgs(e));
        }

        private void RaiseOnError(CommErrorEventArgs args)
        {
            OnError?.Invoke(this, args);
        }
    }
}
