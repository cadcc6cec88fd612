/*
 * Frames string messages and moves them over a PipeStream that a subclass supplies. Write encodes
 * a 24-byte header of six little-endian ints (magic 1, major 0, transaction, channel, type,
 * payload byte count), follows it with the UTF-16 payload, and writes it on the thread pool.
 * Reading is a chain of async continuations: ReadNextMessage starts a header read, ReadHeaderAsync
 * checks the header, ReadMessageAsync reads the payload, and MessageReceived hands the text to
 * OnReceived before starting the next header read, so one read is pending at a time. A zero-byte
 * read or a bad header calls OnDisconnected and ends the chain.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Crestron.Zalbera.Common.Impl;
using Logger = Crestron.Zalbera.Common.Impl.Logger;

namespace m360.net.ipc
{
    public abstract partial class InterProcessBase<T>
        where T : InterProcessBase
    {
    }

    public abstract class InterProcessBase
    {
        protected abstract string Tag { get; }

        /// <summary>
        /// The first payload buffer is at most this size (64 KiB) and grows only as bytes actually
        /// arrive, so a large size field does not allocate its whole length up front.
        /// </summary>
        private const int ReadChunkSize = 64 * 1024;

        protected abstract void OnConnected();
        protected abstract void OnDisconnected();
        protected abstract void OnReceived(int transaction, InterProcessChannel channel, InterProcessMessageType type, string message);

        public string Instance { get; }
        /// <summary>
        /// The subclass constructor assigns this. Close sets it to null, after which Write, Flush
        /// and the read methods must not be used.
        /// </summary>
        protected PipeStream Pipe { get; set; }

        protected InterProcessBase(string instance) { Instance = instance; }

        public void Write(int transaction, InterProcessChannel channel, InterProcessMessageType type, string message)
        {
            // Returns before any bytes are written, and callers cannot await the write. Pipe is
            // read when the task runs, not when Write is called. Each call schedules its own task,
            // so this method does not fix the order in which two quick calls reach the pipe.
            Task.Run(() => { return WriteInternal(Pipe, transaction, channel, type, message); });
        }

        public void Close()
        {
            Logger.Log.Highlight(Tag, "close");

            // The pipe is taken into a local and Pipe is cleared first. A second Close then
            // returns at the null check, and the rest of this method works on the old instance.
            var pipe = Pipe;
            if (pipe == null)
                return;
            
            Pipe = null;

            // Drain, close and dispose each have their own try block, so an exception in one step
            // is logged and the next step still runs.
            try
            {
                if (pipe.IsConnected)
                {
                    Logger.Log.Highlight(Tag, "close.pipe.drain");
                    // WaitForPipeDrain blocks until the other end has read everything written, so
                    // queued bytes are not dropped by the close.
                    pipe.WaitForPipeDrain();
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(Tag, $"close.pipe.drain.error  {ex}");
            }

            Logger.Log.Highlight(Tag, "close.pipe.close");
            try
            {
                pipe.Close();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(Tag, $"close.pipe.close.error  {ex}");
            }

            Logger.Log.Highlight(Tag, "close.pipe.dispose");
            try
            {
                pipe.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(Tag, $"close.pipe.dispose.error  {ex}");
            }
        }

        public void Flush()
        {
            Logger.Log.Highlight(Tag, "flush");
            
            // Throws if called after Close, because Pipe is then null.
            Pipe.Flush();
        }

        protected void ReadNextMessage()
        {
            // 24 bytes is the fixed header: the six 32-bit ints written by WriteInternal.
            var header = new byte[24];

            ReadHeaderAsync(header, 0, 24);
        }

        private void MessageReceived(int transaction, InterProcessChannel channel, InterProcessMessageType type, string message)
        {
            // The handler runs synchronously, and the next header read is queued only after it
            // returns. Messages therefore arrive in order, and a slow handler holds back every
            // later message.
            OnReceived(transaction, channel, type, message);
            Task.Run(() => { ReadNextMessage(); });
        }

        private void ReadHeaderAsync(byte[] header, int offset, int count)
        {
            // A read may return fewer bytes than requested. The continuation then calls itself
            // with the offset moved forward until the header is full; for example, reads of 10 and
            // then 14 bytes fill offsets 0-9 and then 10-23.
            Pipe.ReadAsync(header, offset, count).ContinueWith(task =>
            {
                var read = task.Result;
                // A read of zero bytes means the other end closed the pipe.
                if (read == 0)
                {
                    OnDisconnected();
                    return;
                }

                if (read < count)
                {
                    ReadHeaderAsync(header, offset + read, count - read);
                    return;
                }

                // BinaryReader reads the ints little-endian, which matches BinaryWriter in
                // WriteInternal.
                using (var memory = new MemoryStream(header))
                using (var reader = new BinaryReader(memory))
                {
                    var magic = reader.ReadInt32();
                    var major = reader.ReadInt32();
                    var transaction = reader.ReadInt32();
                    var channel = (InterProcessChannel) reader.ReadInt32();
                    var cmd = (InterProcessMessageType) reader.ReadInt32();
                    var size = reader.ReadInt32();
                    // All six fields are read before this check. Any header whose magic is not 1
                    // or whose major is not 0 drops the connection instead of trying to resync the
                    // stream.
                    if (magic != 0x01 || major != 0x00)
                    {
                        Logger.Log.Error(Tag, $"read.header.error  magic= {magic}  major= {major}");
                        OnDisconnected();
                        return;
                    }

                    ReadMessageAsync(transaction, channel, cmd, size);
                }
            });
        }

        private void ReadMessageAsync(int transaction, InterProcessChannel channel, InterProcessMessageType command, int size)
        {
            // A size of zero or less carries no payload and delivers an empty string. Otherwise
            // the first buffer is capped at ReadChunkSize; for example, a size of 100000 starts
            // with a 65536-byte buffer.
            if (size > 0)
            {
                var data = new byte[Math.Min(size, ReadChunkSize)];
                ReadMessageAsync(transaction, channel, command, data, 0, size);
            }
            else
            {
                Task.Run(() => MessageReceived(transaction, channel, command, string.Empty));
            }
        }

        private void ReadMessageAsync(int transaction, InterProcessChannel channel, InterProcessMessageType type, byte[] data, int offset, int count)
        {
            // Each read asks for no more than the free space left in data, so the buffer is never
            // overrun.
            Pipe.ReadAsync(data, offset, Math.Min(count, data.Length - offset)).ContinueWith(task =>
            {
                var read = task.Result;
                if (read == 0)
                {
                    OnDisconnected();
                    return;
                }

                if (read < count)
                {
                    var filled = offset + read;
                    var remaining = count - read;
                    // When the buffer is full and bytes remain, it grows by the smaller of the
                    // remaining count and its current length. Tracing a size of 100000: the first
                    // read fills 65536, leaving 34464, so data grows to 100000 and the next read
                    // fills the rest.
                    if (filled == data.Length)
                        Array.Resize(ref data, filled + Math.Min(remaining, filled));
                    ReadMessageAsync(transaction, channel, type, data, filled, remaining);
                    return;
                }

                // Growth never exceeds the remaining count, so by this point data.Length equals
                // size and the whole buffer is the payload.
                var message = Encoding.Unicode.GetString(data);
                Task.Run(() => MessageReceived(transaction, channel, type, message));
            });
        }

        private static Task WriteInternal(Stream pipe, int transaction, InterProcessChannel channel, InterProcessMessageType type, string message)
        {
            using (var memory = new MemoryStream())
            using (var writer = new BinaryWriter(memory))
            {
                // A reader must see these values unchanged; ReadHeaderAsync disconnects on any
                // others.
                const int magic = 0x01;
                const int major = 0x00;

                writer.Write(magic);
                writer.Write(major);
                writer.Write(transaction);
                writer.Write((int) channel);
                writer.Write((int) type);
                // Null and empty messages both send size 0 with no payload, so the reader receives
                // either as an empty string.
                if (string.IsNullOrEmpty(message))
                {
                    writer.Write(0);
                }
                else
                {
                    // The size is the UTF-16 byte count, two bytes per char; for example, "hi"
                    // gives a size of 4.
                    var data = Encoding.Unicode.GetBytes(message);
                    var size = data.Length;
                    writer.Write(size);
                    writer.Write(data);
                }

                writer.Flush();

                // ToArray copies the bytes into a new array, so the pending write is unaffected
                // when the using blocks dispose the stream and the writer.
                var buffer = memory.ToArray();
                return pipe.WriteAsync(buffer, 0, buffer.Length);
            }
        }
    }
}
