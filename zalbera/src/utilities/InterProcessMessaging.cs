/*
 * Passes one-frame messages between processes over a named pipe. A server thread accepts one
 * client at a time on a pipe named after the instance, reads a fixed little-endian header and a
 * UTF-16 payload, and raises MessageReceived on that thread. Senders queue a work item that
 * connects as a client, writes one frame and then calls an optional completion callback.
 * Initialize must run before messages can arrive. Close clears the active flag, disposes the
 * server pipe, sends a Close frame to the same name and waits briefly for the server thread.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Crestron.Zalbera.Common.Impl.Logger;

namespace zalbera.utilities
{
    public class InterProcessMessaging
    {
        /// <summary>
        /// Values for the frame's type field; Close frames are never passed to MessageReceived, and
        /// their send path writes no log entries.
        /// </summary>
        public static class Types
        {
            // ReSharper disable InconsistentNaming
            public const int Close = -1;
            public const int Message = 0;
            public const int InputFile = 1;
            public const int SetForeground = 2;
            // ReSharper restore InconsistentNaming
        }

        private const string Tag = "ipc";
        /// <summary>
        /// Transaction value used for internal Close frames and by the Send overload that takes no
        /// transaction.
        /// </summary>
        private const int DefaultTransaction = -1;
        private readonly string _instance;
        private Thread _thread;

        private NamedPipeServerStream _pipe;
        /// <summary>
        /// Read by the server loop after each connection; it is cleared first in Close so that a
        /// frame or exception that arrives during shutdown ends the loop quietly.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Raised on the server thread with the sender, the frame type and the decoded message; the
        /// transaction number is not passed on.
        /// </summary>
        public event Action<InterProcessMessaging, int, string> MessageReceived;

        public InterProcessMessaging(string instance)
        {
            _instance = instance;
        }

        public void Initialize()
        {
            Log.Highlight(Tag, "ipc.initialize[" + _instance + "]");
            try
            {
                // A maximum of one server instance means a second process that calls Initialize
                // with the same name gets an exception, which is logged, and does not become a
                // server.
                _pipe = new NamedPipeServerStream(_instance, PipeDirection.InOut, 1, PipeTransmissionMode.Byte);

                // A background thread, so it does not keep the process alive if Close is never
                // called.
                _thread = new Thread(o => Server((NamedPipeServerStream)o))
                {
                    IsBackground = true,
                    Name = "ipc." + _instance,
                    Priority = ThreadPriority.BelowNormal,
                };
                // Set before Start so that the server loop's first check of _isActive sees true.
                _isActive = true;
                _thread.Start(_pipe);
            }
            catch (Exception e)
            {
                Log.Error(Tag, string.Format("ipc.initialize[{0}]  EXCEPTION  {1}", _instance, e));
            }
        }

        /// <summary>
        /// Safe to call more than once, because the pipe and the thread are set to null after their
        /// first teardown.
        /// </summary>
        public void Close()
        {
            Log.Info(Tag, "ipc.close[" + _instance + "]");
            try
            {
                _isActive = false;
                if (_pipe != null)
                {
                    _pipe.Dispose();
                    // Connects to the same pipe name with a 0.25 s timeout and sends a Close
                    // frame; any failure is caught inside SendInternal without logging.
                    SendClose();
                    _pipe = null;
                }
                if (_thread != null)
                {
                    if (_thread.IsAlive)
                    {
                        // The wait is bounded, so Close returns after at most about a quarter
                        // second even if the server thread is still blocked.
                        _thread.Join(TimeSpan.FromSeconds(0.25));
                    }
                    _thread = null;
                }
            }
            catch (Exception e)
            {
                Log.Error(Tag, string.Format("ipc.close[{0}]  EXCEPTION  {1}", _instance, e));
            }
        }

        private void SendClose()
        {
            SendInternal(_instance, DefaultTransaction, Types.Close, string.Empty, null, TimeSpan.FromSeconds(0.25));
        }

        /// <summary>
        /// Targets the pipe named after this object's own instance. The send runs on the thread
        /// pool and returns at once.
        /// </summary>
        public void Send(int transaction, int type, string message, Action<string, int /*transaction*/, int /*type*/, string /*message*/> onComplete)
        {
            Send(_instance, transaction, type, message, onComplete);
        }

        /// <summary>
        /// Uses DefaultTransaction. The work is queued to the thread pool, so the caller never
        /// blocks on the connection, and SendInternal(SendContext) allows a 5 s connect timeout.
        /// </summary>
        public static void Send(string instance, int type, string message, Action<string, int /*transaction*/, int /*type*/, string /*message*/> onComplete)
        {               
            WaitCallback callback = o => SendInternal((SendContext) o);
            ThreadPool.QueueUserWorkItem(callback, new SendContext(){Instance = instance, Transaction = DefaultTransaction, Type = type, Message = message, OnComplete = onComplete});
        }

        public static void Send(string instance, int transaction, int type, string message, Action<string, int /*transaction*/, int /*type*/, string /*message*/> onComplete)
        {
            WaitCallback callback = o => SendInternal((SendContext)o);
            ThreadPool.QueueUserWorkItem(callback, new SendContext() { Instance = instance, Transaction = transaction, Type = type, Message = message, OnComplete = onComplete });
        }

        /// <summary>
        /// Bundles the Send arguments into the single state object that
        /// ThreadPool.QueueUserWorkItem accepts.
        /// </summary>
        private class SendContext
        {
            public string Instance { get; set; }
            public int Transaction { get; set; }
            public int Type { get; set; }
            public string Message { get; set; }
            public Action<string, int /*transaction*/, int /*type*/, string /*message*/> OnComplete { get; set; }
        }

        private static void SendInternal(SendContext context)
        {
            SendInternal(context.Instance, context.Transaction, context.Type, context.Message, context.OnComplete, TimeSpan.FromSeconds(5));
        }

        /// <summary>
        /// Frame layout, each int32 little-endian as BinaryWriter writes it: 1, 0, transaction,
        /// type, byte length, then the UTF-16 bytes. For example, "hi" gives a 4-byte payload and a
        /// 24-byte frame. onComplete runs in finally, on the calling thread, whether the send
        /// succeeded, timed out or threw.
        /// </summary>
        private static void SendInternal(
                string instance, int transaction, int type, string message,
                Action<string, int /*transaction*/, int /*type*/, string /*message*/> onComplete,
                TimeSpan timeout)
        {
            if (type != Types.Close)
            {
                Log.Info(Tag, "ipc.send[" + instance + "]  message= " + message);
            }
            try
            {
                using (var pipe = new NamedPipeClientStream(".", instance, PipeDirection.InOut, PipeOptions.WriteThrough, TokenImpersonationLevel.Impersonation))
                {
                    // If no server accepts within the timeout, Connect throws, and the catch block
                    // below handles it.
                    pipe.Connect((int)timeout.TotalMilliseconds);
                    if (pipe.IsConnected)
                    {
                        if (type != Types.Close)
                        {
                            Log.Info(Tag, "ipc.send[" + instance + "]  CONNECTED");
                        }
                        // Disposing the writer also closes the pipe stream, and Flush pushes the
                        // whole frame out before that happens.
                        using (var writer = new BinaryWriter(pipe))
                        {
                            // The server reads these two values as major and minor version
                            // numbers.
                            writer.Write((int)1);
                            writer.Write((int)0);
                            writer.Write(transaction);
                            writer.Write(type);
                            // A null message makes GetBytes throw ArgumentNullException; this is
                            // caught below, and onComplete still runs.
                            var buffer = Encoding.Unicode.GetBytes(message);
                            var length = buffer.Length;
                            writer.Write(length);
                            writer.Write(buffer);
                            writer.Flush();
                        }                        
                        if (type != Types.Close)
                        {
                            Log.Info(Tag, "ipc.send[" + instance + "]  SENT  message= " + message);
                        }
                    }
                    else if (type != Types.Close)
                    {
                        Log.Info(Tag, "ipc.send[" + instance + "]  FAILED TO CONNECT");
                    }
                }
            }
            catch (Exception e)
            {
                if (type != Types.Close)
                {
                    Log.Error(Tag, string.Format("ipc.send[{0}]  EXCEPTION  {1}", instance, e));
                }
            }
            finally
            {
                if (type != Types.Close)
                {
                    Log.Info(Tag, "ipc.send[" + instance + "]  COMPLETED  message= " + message);
                }
                if (onComplete != null)
                {
                    onComplete(instance, transaction, type, message);
                }
            }
        }
        /// <summary>
        /// Handles one frame per connection. Disconnect in finally frees the single-instance pipe
        /// for the next WaitForConnection. Any exception that escapes the inner block ends the
        /// loop, and it is logged only while the object is still active. The two version fields are
        /// read but never checked.
        /// </summary>
        private void Server(NamedPipeServerStream pipe)
        {
            Log.Info(Tag, "ipc.service[" + _instance + "]  STARTED");
            try
            {
                using (var reader = new BinaryReader(pipe))
                {
                    while (_isActive)
                    {
                        try
                        {
                            // Blocks until a client connects; after Close disposes the pipe, this
                            // call or the reads after it throw, and the thread exits.
                            pipe.WaitForConnection();
                            // A connection accepted after Close has cleared the flag is not read;
                            // it is disconnected, and the loop then ends.
                            if (_isActive)
                            {
                                Log.Info(Tag, "ipc.service[" + _instance + "]  CONNECTED");
                                var versionMajor = reader.ReadInt32();
                                var versionMinor = reader.ReadInt32();
                                var transaction = reader.ReadInt32();
                                var type = reader.ReadInt32();
                                var length = reader.ReadInt32();
                                var buffer = ReadPayload(reader, length);
                                if (buffer == null)
                                {
                                    Log.Info(Tag, "ipc.service[" + _instance + "]  INVALID LENGTH  length= " + length);
                                }
                                else if (type != Types.Close)
                                {
                                    var message = Encoding.Unicode.GetString(buffer);
                                    Log.Info(Tag, "ipc.service[" + _instance + "]  message= " + message);
                                    // Copies the event into a local so that a handler removed on
                                    // another thread between the null check and the call cannot
                                    // cause a NullReferenceException.
                                    var messageReceived = MessageReceived;
                                    if (messageReceived != null)
                                    {
                                        // Runs on the server thread, so a slow handler delays the
                                        // next client's connection.
                                        messageReceived(this, type, message);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            pipe.Disconnect();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (_isActive)
                {
                    Log.Error(Tag, string.Format("ipc.service[{0}]  EXCEPTION  {1}", _instance, e));
                }
            }
            Log.Info(Tag, "ipc.service[" + _instance + "]  EXITED");
        }

        /// <summary>
        /// Returns null for a negative length and an empty array for zero. It reads in chunks of at
        /// most 4096 bytes; for example, 10000 is read as 4096, 4096 and 1808. If the stream ends
        /// early, the loop stops and the shorter array is returned.
        /// </summary>
        private static byte[] ReadPayload(BinaryReader reader, int length)
        {
            if (length < 0)
                return null;
            using (var stream = new MemoryStream())
            {
                var chunk = new byte[4096];
                var remaining = length;
                while (remaining > 0)
                {
                    var read = reader.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                    if (read <= 0)
                        break;
                    stream.Write(chunk, 0, read);
                    remaining -= read;
                }
                return stream.ToArray();
            }
        }
    }
}
