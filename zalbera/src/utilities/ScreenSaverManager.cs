/*
 * Wraps the Win32 SystemParametersInfo call to query whether a screen saver is running and to
 * switch the screen saver setting off or on.
 */
using System;
using System.Runtime.InteropServices;

namespace zalbera.utilities
{
    /// <summary>
    /// Turns the Windows screen saver off while presenting and on again afterwards.
    /// </summary>
    public static class ScreenSaverManager
    {
        private const uint SPI_SETSCREENSAVEACTIVE = 0x0011;
        private const uint SPI_GETSCREENSAVERRUNNING = 0x0072;
        private const uint SPIF_SENDWININICHANGE = 0x0002;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint action, uint param, ref bool vparam, uint init);

        /// <summary>
        /// The IntPtr overload serves the set calls, which take their value in param and pass no
        /// buffer.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint action, uint param, IntPtr vparam, uint init);

        public static bool IsScreensaverRunning()
        {
            bool running = false;
            // If the call fails, running keeps its false initial value.
            SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref running, 0);
            return running;
        }

        public static void DisableScrenSaver()
        {
            // SPIF_SENDWININICHANGE broadcasts the change so other windows see the new setting.
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, 0, IntPtr.Zero, SPIF_SENDWININICHANGE);
        }

        public static void EnableScrenSaver()
        {
            SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, 1, IntPtr.Zero, SPIF_SENDWININICHANGE);
        }
    }
}
