/*
 * P/Invoke bindings to a native logger library, using cdecl to match its exports; strings are
 * marshaled as ANSI since no CharSet is given.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Crestron.Zalbera.PeripheralLib
{
    public static class WCHostLogging
    {
        /// <summary>
        /// The native result comes back as a one-byte bool (U1). errorMessage is a caller-sized
        /// StringBuilder buffer the native side can fill, and length is passed by reference, so the
        /// call can both read and update it.
        /// </summary>
        [DllImport("Crestron.Zalbera.PeripheralHost.Logger.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool Initialize(string logFilePath, 
                                            string logFilePrefix, 
                                            int logLevel,
                                            int logRotationSize,
                                            int logRotationSizeMultiplier,
                                            int logMaxFiles,
                                            StringBuilder errorMessage, ref int length);

        /// <summary>
        /// Each level method takes a channel name and a message; the six levels run from Trace to
        /// Fatal.
        /// </summary>
        [DllImport("Crestron.Zalbera.PeripheralHost.Logger.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogTrace(string channel, string message);

        [DllImport("Crestron.Zalbera.PeripheralHost.Logger.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogDebug(string channel, string message);

        [DllImport("Crestron.Zalbera.PeripheralHost.Logger.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogInfo(string channel, string message);

        [DllImport("Crestron.Zalbera.PeripheralHost.Logger.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogWarn(string channel, string message);

        [DllImport("Crestron.Zalbera.PeripheralHost.Logger.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogError(string channel, string message);

        [DllImport("Crestron.Zalbera.PeripheralHost.Logger.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void LogFatal(string channel, string message);

    }
}
