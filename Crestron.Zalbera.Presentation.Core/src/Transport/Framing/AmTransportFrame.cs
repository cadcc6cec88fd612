/*
 * Defines the binary layout of the two transport frame kinds and converts them to and from byte
 * arrays. Every frame begins with one identifying byte. A continuation frame then carries a 32-bit
 * message ID, a 32-bit sequence number, a 32-bit payload size and the payload; a start frame puts
 * a 16-bit message type and a 64-bit total message size before those fields. All multi-byte fields
 * are written and read big-endian: AmFrameExt reverses BitConverter output when needed, and the
 * base class reverses bytes it reads before BitConverter decodes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WebSocketSharp;

namespace Crestron.Zalbera.Presentation.Core.Transport.Framing
{
    internal abstract class AmTransportFrame
    {
        /// <summary>
        /// Values for the first byte of a frame; Unknown is what GetFrameIdFromData returns for any
        /// first byte that matches neither frame kind.
        /// </summary>
        internal enum FrameType : byte
        {
            Start = 0x53,
            Continuation = 0x43,
            Unknown = 0x2E,
        }

        public const byte StartFrameId = (byte) FrameType.Start;
        public const byte ContinueFrameId = (byte)FrameType.Continuation;
        public const byte UnknownFrameId = (byte)FrameType.Unknown;

        public AmTransportFrame()
        {
        }

        public static byte GetFrameType(FrameType frameTypeVal)
        {
            return (byte) frameTypeVal;
        }

        /// <summary>
        /// Reads only the first byte; an empty array throws IndexOutOfRangeException.
        /// </summary>
        public static FrameType GetFrameIdFromData(byte[] frameData)
        {
            var returnVal = FrameType.Unknown;

            if (frameData[0] == StartFrameId)
                returnVal = FrameType.Start;
            else if (frameData[0] == ContinueFrameId)
                returnVal = FrameType.Continuation;

            return returnVal;
        }

        public byte MagicId { get; protected set; }
        public string Tag { get; protected set; }

        /// <summary>
        /// Each byte becomes eight binary digits, and bytes are separated by spaces; for example,
        /// {5, 255} gives "00000101 11111111".
        /// </summary>
        public static string ByteArrayToBinaryString(byte[] ba)
        {
            return string.Join(" ", ba.Select(x => Convert.ToString(x, 2 ).PadLeft(8, '0' )));
        }

        /// <summary>
        /// For example, {255, 1} gives "0xFF 0x01".
        /// </summary>
        public static string ByteArrayToHexString(byte[] ba)
        {
            return string.Join(" ", ba.Select(x => $"0x{x:X2}"));
        }

        internal static readonly byte[] _emptyBytes = new byte[0];

        /// <summary>
        /// The field width comes from the type code: 2, 4 or 8 bytes, and any other code yields a
        /// zero-length array. Bytes are copied from index and reversed when the requested order is
        /// not the host's, so BitConverter then decodes them correctly. Array.Copy throws if fewer
        /// bytes than the field width remain after index.
        /// </summary>
        private static byte[] GetFieldFromBytes(byte[] byteData, TypeCode fieldType, long index, ByteOrder byteOrder)
        {
            var returnVal = _emptyBytes;
            long fieldByteLen = 0;

            switch (fieldType)
            {
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    fieldByteLen = 2;
                    break;
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    fieldByteLen = 4;
                    break;
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    fieldByteLen = 8;
                    break;
            }

            returnVal = new byte[fieldByteLen];
            Array.Copy(byteData, (int) index, returnVal, 0, (int) fieldByteLen);

            if (!byteOrder.IsHostOrder())
                Array.Reverse(returnVal);

            return returnVal;
        }

        /// <summary>
        /// Each reader decodes its field as big-endian whatever order is passed in; for example,
        /// bytes 01 00 at index give 256.
        /// </summary>
        protected static ushort GetUInt16FromBytes(byte[] byteData, long index, ByteOrder byteOrder)
        {
            return BitConverter.ToUInt16(GetFieldFromBytes(byteData, TypeCode.UInt16, index, ByteOrder.Big), 0);
        }

        protected static uint GetUInt32FromBytes(byte[] byteData, long index, ByteOrder byteOrder)
        {
            return BitConverter.ToUInt32(GetFieldFromBytes(byteData, TypeCode.UInt32, index, ByteOrder.Big), 0);
        }

        protected static ulong GetUInt64FromBytes(byte[] byteData, long index, ByteOrder byteOrder)
        {
            return BitConverter.ToUInt64(GetFieldFromBytes(byteData, TypeCode.UInt64, index, ByteOrder.Big), 0);
        }
    }

    /// <summary>
    /// Layout: one ID byte, then message ID, sequence number and payload size as big-endian 32-bit
    /// values, then the payload, making a 13-byte header.
    /// </summary>
    internal class AmContinueFrame : AmTransportFrame
    {
        public AmContinueFrame()
        {
            MagicId = ContinueFrameId;
            Tag = _tag;
        }

        public uint MsgId { get; set; }
        public uint FrameSeqNum { get; set; }
        public uint PayloadSize { get; set; }
        public byte[] Payload { get; set; }

        /// <summary>
        /// Throws FormatException when the first byte is not the continuation ID. If the stated
        /// payload size is larger than the bytes after the 13-byte header, Array.Copy throws; extra
        /// trailing bytes are ignored.
        /// </summary>
        public static AmContinueFrame Parse(byte[] data)
        {
            if (GetFrameIdFromData(data) != FrameType.Continuation)
                throw new FormatException("Invalid continuation frame byte detected in frame payload");

            var byteOrder = ByteOrder.Big;
            var index = 1;

            var messageId = GetUInt32FromBytes(data, index, byteOrder);
            index += 4;
            var frameSeqNum = GetUInt32FromBytes(data, index, byteOrder);
            index += 4;
            var payloadSize = GetUInt32FromBytes(data, index, byteOrder);
            index += 4;

            var payload = new byte[payloadSize];
            Array.Copy(data, index, payload, 0, payloadSize );

            var returner = new AmContinueFrame
            {
                MagicId = ContinueFrameId,
                MsgId = messageId,
                FrameSeqNum = frameSeqNum,
                PayloadSize = payloadSize,
                Payload = payload
            };

            return returner;
        }

        /// <summary>
        /// Writes the fields in the same order Parse reads them; Payload must be set, because
        /// List.AddRange rejects null.
        /// </summary>
        public virtual byte[] ToArray()
        {
            var byteArray = new List<byte>();
            var byteOrder = ByteOrder.Big;

            byteArray.Add(MagicId);
            byteArray.AddRange(MsgId.InternalToByteArray(byteOrder));
            byteArray.AddRange(FrameSeqNum.InternalToByteArray(byteOrder));
            byteArray.AddRange(PayloadSize.InternalToByteArray(byteOrder));
            byteArray.AddRange(Payload);

            return byteArray.ToArray();
        }

        public override string ToString()
        {
            // At most the first 100 payload bytes are decoded as UTF-8 for display.
            var strMaxLen = PayloadSize < 100 ? (int)PayloadSize : 100;
            return
                $"AmContinueFrame - MsgType: MsgId: {MsgId}  |  FrameSeqNum: {FrameSeqNum}  |  PayloadSize: {PayloadSize}  |  Payload: [{System.Text.Encoding.UTF8.GetString(Payload.Take(strMaxLen).ToArray())}]";
        }

        private static string _tag = "zalbera.comm.frame.continue";
    }

    /// <summary>
    /// The base constructor runs first and sets the continuation ID and tag, and this constructor
    /// then overwrites both. Layout: ID byte, 16-bit type, 64-bit total size, then the continuation
    /// fields, giving a 23-byte header before the payload.
    /// </summary>
    internal class AmStartFrame : AmContinueFrame
    {
        public AmStartFrame()
        {
            MagicId = StartFrameId;
            Tag = _tag;
        }

        public ushort MsgType { get; set; }
        public ulong MsgSize { get; set; }

        /// <summary>
        /// Hides the base Parse. Offsets are 1 for type, 3 for total size, 11 for message ID, 15
        /// for sequence number and 19 for payload size, and the payload starts at 23.
        /// </summary>
        public new static AmStartFrame Parse(byte[] data)
        {
            if (GetFrameIdFromData(data) != FrameType.Start)
                throw new FormatException("Invalid start frame byte detected in frame payload");

            var byteOrder = ByteOrder.Big;
            var index = 1;

            var messageType = GetUInt16FromBytes(data, index, byteOrder);
            index += 2;
            var messageSize = GetUInt64FromBytes(data, index, byteOrder);
            index += 8;
            var messageId = GetUInt32FromBytes(data, index, byteOrder);
            index += 4;
            var frameSeqNum = GetUInt32FromBytes(data, index, byteOrder);
            index += 4;
            var payloadSize = GetUInt32FromBytes(data, index, byteOrder);
            index += 4;

            var payload = new byte[payloadSize];
            Array.Copy(data, index, payload, 0, payloadSize);

            var returner = new AmStartFrame
            {
                MagicId = StartFrameId,
                MsgType = messageType,
                MsgSize = messageSize,
                MsgId = messageId,
                FrameSeqNum = frameSeqNum,
                PayloadSize = payloadSize,
                Payload = payload
            };

            return returner;
        }

        /// <summary>
        /// Type and total size come before the inherited fields, matching the offsets Parse reads.
        /// </summary>
        public override byte[] ToArray()
        {
            var byteArray = new List<byte>();
            var byteOrder = ByteOrder.Big;

            byteArray.Add(MagicId);
            byteArray.AddRange(MsgType.InternalToByteArray(byteOrder));
            byteArray.AddRange(MsgSize.InternalToByteArray(byteOrder));
            byteArray.AddRange(MsgId.InternalToByteArray(byteOrder));
            byteArray.AddRange(FrameSeqNum.InternalToByteArray(byteOrder));
            byteArray.AddRange(PayloadSize.InternalToByteArray(byteOrder));
            byteArray.AddRange(Payload);

            return byteArray.ToArray();
        }

        public override string ToString()
        {
            var strMaxLen = PayloadSize < 100 ? (int)PayloadSize : 100;
            return
                $"AmStartFrame - MsgType: {MsgType}  |  MsgSize: {MsgSize}  |  MsgId: {MsgId}  |  FrameSeqNum: {FrameSeqNum}  |  PayloadSize: {PayloadSize}  |  Payload: [{System.Text.Encoding.UTF8.GetString(Payload.Take(strMaxLen).ToArray())}]";
        }

        private static string _tag = "zalbera.comm.frame.start";
    }

    /// <summary>
    /// Each overload takes BitConverter's host-order bytes and reverses them when WebSocketSharp's
    /// IsHostOrder says the requested order is not the host's; for example, 1u in big-endian order
    /// becomes 00 00 00 01.
    /// </summary>
    public static class AmFrameExt
    {
        internal static byte[] InternalToByteArray(this uint value, ByteOrder order)
        {
            var ba = BitConverter.GetBytes(value);
            if (!order.IsHostOrder())
                Array.Reverse(ba);

            return ba;
        }

        internal static byte[] InternalToByteArray(this ushort value, ByteOrder order)
        {
            var ba = BitConverter.GetBytes(value);
            if (!order.IsHostOrder())
                Array.Reverse(ba);

            return ba;
        }

        internal static byte[] InternalToByteArray(this ulong value, ByteOrder order)
        {
            var ba = BitConverter.GetBytes(value);
            if (!order.IsHostOrder())
                Array.Reverse(ba);

            return ba;
        }
    }
}
