// Stand-in for CSharp.Toolkit's Log (the library is not served by any registry): a static logger
// that hands each enabled message to MessageEvent (the toolkit console listens there) and to Trace.
namespace CSharp.Toolkit.Logging
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    public static class Log
    {
        /// <summary>
        /// Ascending bits, so Verbose &lt; Info &lt; Critical holds for the level comparisons of
        /// the web socket logger. Warn, Exception and EXCEPTION are aliases: the toolkit console
        /// styles messages by type and knows only Warning and Error of these.
        /// </summary>
        [Flags]
        public enum MessageType
        {
            None = 0,
            Verbose = 0x1,
            Debug = 0x2,
            ApiDebug = 0x4,
            Info = 0x8,
            Notice = 0x10,
            Header = 0x20,
            Highlight = 0x40,
            Warning = 0x80,
            Warn = Warning,
            Error = 0x100,
            Exception = Error,
            EXCEPTION = Exception,
            Critical = 0x200
        }

        /// <summary>
        /// Verbose stays off: the console has no style for it.
        /// </summary>
        private const MessageType Enabled = MessageType.Debug | MessageType.ApiDebug | MessageType.Info | MessageType.Notice
            | MessageType.Header | MessageType.Highlight | MessageType.Warning | MessageType.Error | MessageType.Critical;

        /// <summary>
        /// Raised with type, timestamp, thread id, module and the formatted message.
        /// </summary>
        public static event Action<MessageType, DateTime, int, string, string> MessageEvent;

        public static void Verbose(string module, string format, params object[] args)
        {
            Write(MessageType.Verbose, module, format, args);
        }

        public static void Debug(string module, string format, params object[] args)
        {
            Write(MessageType.Debug, module, format, args);
        }

        public static void Info(string module, string format, params object[] args)
        {
            Write(MessageType.Info, module, format, args);
        }

        public static void Warn(string module, string format, params object[] args)
        {
            Write(MessageType.Warning, module, format, args);
        }

        public static void Error(string module, string format, params object[] args)
        {
            Write(MessageType.Error, module, format, args);
        }

        /// <summary>
        /// Writes the message whatever types are enabled. With no arguments the text is taken as
        /// it is, so braces in it need no escaping.
        /// </summary>
        public static void WriteAlways(MessageType type, string module, string format, params object[] args)
        {
            var message = args == null || args.Length == 0 ? format : string.Format(format, args);
            var timestamp = DateTime.Now;
            Trace.WriteLine(string.Format("[{0:yyyy-MM-dd HH:mm:ss.fff}]  <{1}>  <{2}>  {3}", timestamp, type, module, message));
            MessageEvent?.Invoke(type, timestamp, Thread.CurrentThread.ManagedThreadId, module, message);
        }

        private static void Write(MessageType type, string module, string format, object[] args)
        {
            if ((Enabled & type) == 0)
                return;
            WriteAlways(type, module, format, args);
        }
    }
}
