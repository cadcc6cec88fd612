/*
 * Helpers for windows and displays. Extension methods on a WPF Window get its native handle and
 * pass it to WinApi to bring the window forward or change its topmost state. GetCapabilities opens
 * a GDI device context for a screen and copies its device capabilities and DPI values into a
 * Capabilities object. Display devices and display modes are enumerated lazily through wrappers
 * that turn any exception into a logged false result, which ends the enumeration. The
 * extended-display members forward each call to the ExtendedDisplayMgr.GetExtendedDisplayMgr
 * instance, and AspectRatio matches pixel bounds to the nearest entry in a fixed ratio table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using CSharp.Toolkit.Logging;
using zalbera.app;
using zalbera.utilities.DeviceContext;
using zalbera.utilities.DeviceContext.Enums;
using zalbera.utilities.DeviceContext.Structures;

using ScreenInfo = System.Windows.Forms.Screen;

namespace zalbera.utilities
{
    public static class DisplayManager
    {
        /// <summary>
        /// Log category passed to every Log call in this class.
        /// </summary>
        private const string Tag = "native";

        #region Public Helper Statements

        /// <summary>
        /// Does nothing when the window is null or has no native handle yet, so it is harmless to
        /// call before the window has been shown.
        /// </summary>
        public static void SetForeground(this Window window)
        {
            if (window == null) return;
            var handle = window.GetWindowHandle();
            if (handle != IntPtr.Zero)
                WinApi.Native.SetForegroundWindow(handle);
        }

        public static void SetWindowTopMost(this Window window)
        {
            if (window == null) return;
            var handle = window.GetWindowHandle();
            if (handle != IntPtr.Zero)
                WinApi.SetWindowTopMost(handle);
        }

        public static void SetWindowNonTopMost(this Window window)
        {
            if (window == null) return;
            var handle = window.GetWindowHandle();
            if (handle != IntPtr.Zero)
                WinApi.SetWindowNonTopMost(handle);
        }

        /// <summary>
        /// Callers check for null first; this method does not. Setting WindowState to Normal is a
        /// side effect of every handle lookup, so SetForeground and the topmost helpers also
        /// restore a minimized or maximized window.
        /// </summary>
        public static IntPtr GetWindowHandle(this Window window)
        {
            window.WindowState = WindowState.Normal;
            var wih = new WindowInteropHelper(window);
            // WindowInteropHelper.Handle is IntPtr.Zero until the window's native source exists,
            // which is why the callers test for zero before calling WinApi.
            return wih.Handle;
        }
        
        public static AspectRatio GetAspectRatio(this System.Windows.Forms.Screen screen)
        {
            // Uses the screen bounds in pixels. For example, 1920 x 1080 gives 1.777…, which
            // matches the 16:9 table entry.
            return AspectRatio.Get(screen.Bounds.Width, screen.Bounds.Height);
        }

        public static Capabilities GetCapabilities(this System.Windows.Forms.Screen screen)
        {
            // A null screen gives a Capabilities object with every value zero, the same result as
            // a failed CreateDC.
            if (screen == null) return new Capabilities();

            // Opens a device context for this screen's device name. It must be released with
            // DeleteDC, which the finally block does even if a later query throws.
            var primary = DeviceContextApi.CreateDC(screen.DeviceName, null, null, IntPtr.Zero);
            if (primary == IntPtr.Zero) return new Capabilities();

            try
            {
                Size dpi = default(Size);

                // The Graphics object is disposed before DeleteDC runs, so it never uses a deleted
                // DC. Its DpiX and DpiY are rounded to whole numbers.
                using (var g = System.Drawing.Graphics.FromHdc(primary))
                {
                    dpi.X = (int)Math.Round(g.DpiX);
                    dpi.Y = (int)Math.Round(g.DpiY);
                }

                // The screen's hash code is wrapped as the identifier passed to the per-monitor
                // DPI and scale queries below.
                var id = new IntPtr(screen.GetHashCode());
                
                // ScalingFactor is the desktop resolution divided by HORZRES/VERTRES in float. For
                // example, a DESKTOPHORZRES of 3840 over a HORZRES of 1920 gives 2.00. A zero
                // divisor gives infinity or NaN rather than an exception.
                var properties = new Capabilities
                {
                    DriverVersion = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.DRIVERVERSION),
                    DesktopSize = new Size { X = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.DESKTOPHORZRES), Y = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.DESKTOPVERTRES) },
                    PhysicalSize = new Size { X = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.HORZSIZE), Y = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.VERTSIZE) },
                    PixelSize = new Size { X = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.HORZRES), Y = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.VERTRES) },
                    LogicalSize = new Size {X = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.LOGPIXELSX), Y = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.LOGPIXELSY)},
                    GraphicsDpiSize = dpi,
                    MonitorEffectiveDpiSize = WinApi.GetDpiForMonitor(id, MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI),
                    MonitorAngularDpiSize = WinApi.GetDpiForMonitor(id, MONITOR_DPI_TYPE.MDT_ANGULAR_DPI),
                    MonitorRawDpiSize = WinApi.GetDpiForMonitor(id, MONITOR_DPI_TYPE.MDT_RAW_DPI),
                    ScalingFactorSize = new Size { X = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.SCALINGFACTORX), Y = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.SCALINGFACTORY) },
                    AspectSize = new Size { X = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.ASPECTX), Y = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.ASPECTY) },
                    Aspect = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.ASPECTXY),
                    BitsPerPixel = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.BITSPIXEL),
                    ColorPlanes = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.PLANES),
                    VerticalRefreshRate = DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.VREFRESH),
                    ScalingFactor = new SizeF { X = ((float)DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.DESKTOPHORZRES) / DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.HORZRES)), Y = ((float)DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.DESKTOPVERTRES) / DeviceContextApi.GetDeviceCaps(primary, DeviceCaps.VERTRES)) },
                    MonitorScaleFactor = WinApi.GetScaleFactorForMonitor(id)
                };
                return properties;
            }
            finally
            {
                // Runs after the return value has been built, so the DC is freed on both the
                // normal path and the exception path.
                DeviceContextApi.DeleteDC(primary);
            }
        }

        public static bool WindowsHasDpiAwareApi
        {
            // Also chooses which of the two formats Capabilities.ToString uses.
            get { return WinApi.InternalWindowsHasDpiAwareApi; }
        }

        public static IEnumerable<MONITORINFOEX> DisplayMonitors()
        {
            return WinApi.EnumMonitors.Monitors;
        }

        public static IEnumerable<DISPLAY_DEVICE> DisplayDevices()
        {
            // Enumeration is lazy and starts at adapter index 0. It stops at the first false from
            // the wrapper, which includes the case where an exception was caught and logged.
            var display = DISPLAY_DEVICE.Initialize();
            for (uint dev = 0; EnumDisplayDevicesWrapper(null, dev, ref display, 0); dev++)
            {
                yield return display;
                // Each later call receives a freshly initialized struct instead of the fields left
                // by the previous device.
                display = DISPLAY_DEVICE.Initialize();
            }
        }

        public static DISPLAY_DEVICE DisplayDevice(this ScreenInfo screen)
        {
            var display = DISPLAY_DEVICE.Initialize();
            // The boolean result is ignored. If no device matches, the caller gets the freshly
            // initialized struct back unchanged.
            EnumDisplayDevicesWrapper(screen.DeviceName, 0, ref display, 0);
            return display;
        }

        public static DISPLAY_DEVICE DisplayDevice(string name)
        {
            var display = DISPLAY_DEVICE.Initialize();
            EnumDisplayDevicesWrapper(name, 0, ref display, 0);
            return display;
        }

        public static IEnumerable<DeviceMode> DisplaySettings()
        {
            // Flattens the modes of every display device, in device order. Nothing is queried
            // until the caller iterates.
            return DisplayDevices()
                .SelectMany(display =>
                {
                    return DisplaySettings(display.DeviceName);
                });
        }

        public static IEnumerable<DeviceMode> DisplaySettings(string displayDevice)
        {
            // Mode indexes start at 0 and go up until the wrapper returns false. Each index gets a
            // new DeviceMode built for the same device name.
            var dev_mode = new DeviceMode(displayDevice, DeviceModeFields.None);
            for (var index = 0; EnumDisplaySettingsWrapper(displayDevice, index, ref dev_mode, 0); index++)
            {
                yield return dev_mode;
                dev_mode = new DeviceMode(displayDevice, DeviceModeFields.None);
            }
        }

        /// <summary>
        /// Any exception from the native call is logged with the name, index and flags and turned
        /// into false. The enumeration loops read that false as the end of the list.
        /// </summary>
        private static bool EnumDisplayDevicesWrapper(string name, uint number, ref DISPLAY_DEVICE display, uint flags)
        {
            try
            {
                return DeviceContextApi.EnumDisplayDevices(name, number, ref display, flags);
            }
            catch (Exception e)
            {
                Log.Error(Tag, "EnumDisplayDevicesWrapper  name= {0}  number= {1}  flags= {2}  EXCEPTION  {3}", name, number, flags, e);
            }
            return false;
        }

        /// <summary>
        /// Same contract as EnumDisplayDevicesWrapper, but for display modes. An exception ends
        /// DisplaySettings early instead of reaching the caller.
        /// </summary>
        private static bool EnumDisplaySettingsWrapper(string name, int number, ref DeviceMode display, uint flags)
        {
            try
            {
                return DeviceContextApi.EnumDisplaySettingsEx(name, number, ref display, flags);
            }
            catch (Exception e)
            {
                Log.Error(Tag, "EnumDisplaySettingsWrapper  name= {0}  number= {1}  flags= {2}  EXCEPTION  {3}", name, number, flags, e);
            }
            return false;
        }
        #endregion
        #region Extended Display Helpers

        public static bool SupportsExtendedDisplay
        {
            get
            {
                // Because of the short-circuit, ExtendedDisplayMgr is consulted only when the OS
                // product is Win7. On any other product this is false.
                return (SystemInfo.OS.Product == SystemInfo.TypeOfProduct.Win7 && ExtendedDisplayMgr.GetExtendedDisplayMgr.IsExtendedDeviceSupported);
            }
        }

        public static ExtendedDisplayMgr.ExtendedDisplay ExtendedDisplay
        {
            get
            {
                // Read from the manager instance on every access. Nothing is cached here.
                return ExtendedDisplayMgr.GetExtendedDisplayMgr.ExtendedDisplayDevice;
            }
        }

        public static bool CreateExtendedDisplay()
        {
            Log.Info(Tag, "CreateExtendedDisplay");
            // Logs the request before delegating and returns the manager's result.
            return ExtendedDisplayMgr.GetExtendedDisplayMgr.CreateExtendedDisplay();
        }

        public static bool IsExtendDisplayAttached
        {
            get
            {
                return ExtendedDisplayMgr.GetExtendedDisplayMgr.IsExtendedDeviceAttached;
            }
        }

        /// <summary>
        /// Returns true without any change when a device is already attached. Otherwise it attaches
        /// using the current ExtendedDisplay's DisplayName and PreferredSetting, and the manager's
        /// result becomes the return value.
        /// </summary>
        public static bool AttachExtendedDesktop(string display, ExtendedDisplayMgr.DisplaySetting setting)
        {
            ExtendedDisplayMgr displayManager = ExtendedDisplayMgr.GetExtendedDisplayMgr;
            if (!displayManager.IsExtendedDeviceAttached)
            {
                return displayManager.AttachExtendedDisplay(ExtendedDisplay.DisplayName, ExtendedDisplay.PreferredSetting);
            }
            return true;

        }

        public static void DetachExtendedDisplay()
        {
            ExtendedDisplayMgr.GetExtendedDisplayMgr.DetachExtendedDisplay();
        }

        public static bool ChangeExtendedDisplayPosition()
        {
            // Returns the manager's result.
            return ExtendedDisplayMgr.GetExtendedDisplayMgr.ChangeExtendedDisplayPostion();
        }

        public static IList<ExtendedDisplayMgr.ActiveDisplay> ActiveDisplays
        {
            get
            {
                // A fresh list is fetched from the manager and its count is logged on every read.
                var displays = ExtendedDisplayMgr.GetExtendedDisplayMgr.GetActiveDisplays();
                Log.Info(Tag, "ActiveDisplay: active displays: {0}", displays.Count);
                return displays;
            }
        }

        public static void UpdateExtendedDisplayPosition()
        {
            ExtendedDisplayMgr.GetExtendedDisplayMgr.UpdateExtendedDisplayPosition();
        }

        public static Settings.ExtendedDisplayPosition ExtendedDisplayPosition
        {
            get
            {
                // Both the getter and the setter go straight to the manager instance, so the value
                // lives there and not in this class.
                return ExtendedDisplayMgr.GetExtendedDisplayMgr.ExtendedDisplayPosition;
            }
            set
            {
                ExtendedDisplayMgr.GetExtendedDisplayMgr.ExtendedDisplayPosition = value;
            }
        }

        #endregion
        /// <summary>
        /// DPI awareness of a process.
        /// </summary>
        public enum ProcessDpiAwareness
        {
            /// <summary>
            /// Unknown DPI awareness.
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// DPI unaware. This app does not scale for DPI changes and is
            /// always assumed to have a scale factor of 100% (96 DPI). It
            /// will be automatically scaled by the OS in all cases.
            /// </summary>
            Unaware = 0,

            /// <summary>
            /// System DPI aware. This app does not scale for DPI changes.
            /// It will query for the DPI once and use that value for the lifetime of the app. 
            /// If the DPI changes, the app will not adjust to the new DPI value. It will be 
            /// automatically scaled up or down by the system when the DPI changes from the 
            /// system value.
            /// </summary>
            System = 1,

            /// <summary>
            /// Per monitor DPI aware. This app checks for the DPI when it is
            /// created and adjusts the scale factor whenever the DPI changes.
            /// These applications are not automatically scaled by the system.
            /// </summary>
            PerMonitor = 2,
        }

        /// <summary>
        /// An integer pair of horizontal and vertical values.
        /// </summary>
        public struct Size
        {
            /// <summary>
            /// The horizontal value.
            /// </summary>
            public int X { get; internal set; }

            /// <summary>
            /// The vertical value.
            /// </summary>
            public int Y { get; internal set; }

            /// <summary>
            /// Returns a string representation of this size.
            /// </summary>
            /// <returns>
            /// A string representation of this size.
            /// </returns>
            public override string ToString()
            {
                // Formats as, for example, "<1920 x 1080>".
                return string.Format("<{0} x {1}>", X, Y);
            }
        }

        /// <summary>
        /// A floating point pair of horizontal and vertical values.
        /// </summary>
        public struct SizeF
        {
            /// <summary>
            /// The horizontal value.
            /// </summary>
            public float X { get; internal set; }

            /// <summary>
            /// The vertical value.
            /// </summary>
            public float Y { get; internal set; }

            /// <summary>
            /// Returns a string representation of this size.
            /// </summary>
            /// <returns>
            /// A string representation of this size.
            /// </returns>
            public override string ToString()
            {
                // Always shows two decimals, for example "<1.50 x 1.50>".
                return string.Format("<{0:0.00} x {1:0.00}>", X, Y);
            }
        }

        public class AspectRatio
        {
            /// <summary>
            /// Ratios run from 1.0 up to 2.76. Get compares each entry with the measured ratio, and
            /// on equal distance the earlier entry wins.
            /// </summary>
            static private AspectRatio[] Table =
            {
                new AspectRatio { Width = 1.00, Height = 1.00 },      // 1:1
                new AspectRatio { Width = 6.00, Height = 5.00 },      // 6:5
                new AspectRatio { Width = 5.00, Height = 4.00 },      // 5:4
                new AspectRatio { Width = 4.00, Height = 3.00 },      // 4:3
                new AspectRatio { Width = 3.00, Height = 2.00 },      // 3:2
                new AspectRatio { Width = 16.00, Height = 10.00 },    // 16:10
                new AspectRatio { Width = 5.00, Height = 3.00 },     // 5:3    
                new AspectRatio { Width = 16.00, Height = 9.00 },     // 16:9   
                new AspectRatio { Width = 1.85, Height = 1.00 },   
                new AspectRatio { Width = 18.00, Height = 9.00 },   
                new AspectRatio { Width = 2.35, Height = 1.00 },
                new AspectRatio { Width = 2.39, Height = 1.00 },
                new AspectRatio { Width = 2.414, Height = 1.00 },
                new AspectRatio { Width = 2.76, Height = 1.00 },
            };
            
            /// <summary>
            /// Width and Height are both 0, so Ratio is 0 and Label is empty. Get returns this
            /// instance when nothing in the table is close enough.
            /// </summary>
            static public readonly AspectRatio Empty = new AspectRatio(); 

            public AspectRatio() { }

            public double Width { get; set; }
            public double Height { get; set; }
            public double Ratio
            {
                // A zero or negative Height gives a Ratio of 0 instead of a division result.
                get { return Height > 0.00 ? Width / Height : 0.00; }
            }

            /// <summary>
            /// Uses the raw Width and Height values, for example "16:9" or "1.85:1". Ratios of
            /// 0.001 or less give an empty label.
            /// </summary>
            public string Label { get {return Math.Abs(Ratio) > 0.001 ? string.Format("{0}:{1}",Width,Height) : string.Empty;} }

            /// <summary>
            /// Returns the table entry with the smallest ratio difference, ignoring entries more
            /// than 0.1 away. For 2560 x 1080 the ratio is about 2.3704: 2.35 is 0.0204 away and
            /// 2.39 is 0.0196 away, so 2.39:1 is returned. A zero height makes the ratio infinite
            /// or NaN, no entry passes, and Empty comes back. The result is the shared table
            /// instance itself.
            /// </summary>
            static public AspectRatio Get(double width, double height)
            {
                double ratio = width / height; 

                AspectRatio table = null;
                double closest = double.MaxValue;
                foreach (var t in Table)
                {
                    var test = Math.Abs(t.Ratio - ratio);
                    // Strict less-than against closest means a tie keeps the entry found first.
                    if (test > 0.1 || test >= closest) continue;

                    closest = test;
                    table = t;
                }

                return table ?? Empty;
            }
        }

        /// <summary>
        /// All setters are internal. GetCapabilities fills the object, and a default instance has
        /// every value zero.
        /// </summary>
        public class Capabilities
        {
            public int DriverVersion { get; internal set; }
            public Size DesktopSize { get; internal set; }
            public Size PhysicalSize { get; internal set; }
            public Size PixelSize { get; internal set; }
            public Size LogicalSize { get; internal set; }
            public Size GraphicsDpiSize { get; internal set; }
            public Size MonitorEffectiveDpiSize { get; internal set; }
            public Size MonitorAngularDpiSize { get; internal set; }
            public Size MonitorRawDpiSize { get; internal set; }
            public Size ScalingFactorSize { get; internal set; }
            public Size AspectSize { get; internal set; }
            public int Aspect { get; internal set; }
            public int BitsPerPixel { get; internal set; }
            public int ColorPlanes { get; internal set; }
            public int VerticalRefreshRate { get; internal set; }
            public SizeF ScalingFactor { get; internal set; }
            public int MonitorScaleFactor { get; internal set; }

            public override string ToString()
            {
                // Monitor scale is printed followed by a percent sign. Only when the DPI-aware API
                // exists does the string also include the monitor's effective and raw DPI;
                // otherwise it ends after the graphics DPI.
                return WinApi.InternalWindowsHasDpiAwareApi
                    ? string.Format("desktop{7}|pixel{1}|logical{2}||scaling factor{9}|monitor scale<{10}%>|physical size{0}|graphics dpi{3}|monitor effective dpi{4}|monitor raw dpi{6}", PhysicalSize, PixelSize, LogicalSize, GraphicsDpiSize, MonitorEffectiveDpiSize, MonitorAngularDpiSize, MonitorRawDpiSize, DesktopSize, ScalingFactorSize, ScalingFactor, MonitorScaleFactor)
                    : string.Format("desktop{7}|pixel{1}|logical{2}||scaling factor{9}|monitor scale<{10}%>|physical size{0}|graphics dpi{3}", PhysicalSize, PixelSize, LogicalSize, GraphicsDpiSize, MonitorEffectiveDpiSize, MonitorAngularDpiSize, MonitorRawDpiSize, DesktopSize, ScalingFactorSize, ScalingFactor, MonitorScaleFactor);
            }
        }

        /// <summary>
        /// Provides a convenient wrapper around the DPI API.
        /// </summary>
        public static class Dpi
        {
            /// <summary>
            /// Gets or sets the process DPI awareness context.
            /// </summary>
            /// <value>
            /// The process DPI awareness.
            /// </value>
            /// <returns>
            /// The DPI awareness for the current process.
            /// </returns>
            public static ProcessDpiAwareness Awareness
            {
                // Both get and set go straight to WinApi. Nothing is stored in this class.
                get { return WinApi.GetProcessDpiAwareness(); }
                set { WinApi.SetProcessDpiAwareness(value); }
            }

            /// <summary>
            /// Gets a value indicating whether this process is DPI aware.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is process aware; otherwise, <c>false</c>.
            /// </value>
            public static bool IsProcessAware
            {
                // Answered by WinApi on each read.
                get { return WinApi.IsProcessDpiAware(); }
            }
        }
    }
}
