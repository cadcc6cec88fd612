/*
 * Declares the Win32 calls that open device contexts, read their capabilities, and enumerate and
 * change display modes. The structures and enums they take come from the sibling DeviceContext
 * namespaces.
 */
using System;
using System.Runtime.InteropServices;
using Crestron.Zalbera.Presentation.Core.DeviceContext.Enums;
using Crestron.Zalbera.Presentation.Core.DeviceContext.Structures;

namespace Crestron.Zalbera.Presentation.Core.DeviceContext
{
    /// <summary>
    /// The gdi32/user32 device context and display settings calls.
    /// </summary>
    public static class DeviceContextApi
    {
        /// <summary>
        /// A non-zero handle from CreateDC must be released with DeleteDC; zero means the call
        /// failed.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, DeviceCaps nIndex);

        /// <summary>
        /// Call with iDevNum counting up from 0 until it returns false. A null lpDevice lists
        /// adapters, and an adapter name lists its monitors.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, uint dwFlags);

        /// <summary>
        /// iModeNum -1 reads the current mode and -2 the mode stored in the registry. The
        /// DeviceMode passed in needs its Size set.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumDisplaySettingsEx(string lpszDeviceName, int iModeNum, ref DeviceMode lpDevMode, uint dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern ChangeDisplaySettingsExResults ChangeDisplaySettingsEx(string lpszDeviceName, ref DeviceMode lpDevMode, IntPtr hwnd, ChangeDisplaySettingsFlags dwflags, IntPtr lParam);

        /// <summary>
        /// With all arguments null/zero this applies the settings stored in the registry.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern ChangeDisplaySettingsExResults ChangeDisplaySettingsEx(string lpszDeviceName, IntPtr lpDevMode, IntPtr hwnd, ChangeDisplaySettingsFlags dwflags, IntPtr lParam);
    }
}
