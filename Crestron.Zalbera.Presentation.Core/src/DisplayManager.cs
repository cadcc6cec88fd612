/*
 * Static extension helpers that reach Win32 display and window functions from WPF windows and
 * WinForms screens. The window helpers get a native handle through GetWindowHandle and pass it to
 * WinApi. GetCapabilities opens a device context for a screen, reads its device caps and monitor
 * DPI values into a Capabilities object, and deletes the context in all cases. The enumeration
 * methods lazily walk EnumDisplayDevices and EnumDisplaySettingsEx by index through wrappers that
 * log exceptions and return false, which ends each loop. The extended display members forward to
 * the ExtendedDisplayMgr.GetExtendedDisplayMgr accessor.
 */
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Crestron.Zalbera.Presentation.Core.DeviceContext;
using Crestron.Zalbera.Presentation.Core.DeviceContext.Enums;
using Crestron.Zalbera.Presentation.Core.DeviceContext.Structures;

namespace Crestron.Zalbera.Presentation.Core
{
    public static class DisplayManager
    {
        #region fields

        /// <summary>
        /// Tag passed to every Log call in this class so its messages share one category.
        /// </summary>
        private const string Tag = "native";

        #endregion

        #region WpfTest

        /// <summary>
        /// A null window or a zero handle makes this a silent no-op; going through GetWindowHandle
        /// also sets the window back to Normal state before it is raised.
        /// </summary>
        public static void SetForeground(this Window window)
        {
            if (window == null) return;
            IntPtr handle = window.GetWindowHandle();
            if (handle != IntPtr.Zero)  WinApi.Native.SetForegroundWindow(handle);
        }

        /// <summary>
        /// Same guards as SetForeground; only the WinApi call differs.
        /// </summary>
        public static void SetWindowTopMost(this Window window)
        {
            if (window == null) return;
            IntPtr handle = window.GetWindowHandle();
            if (handle != IntPtr.Zero) WinApi.SetWindowTopMost(handle);
        }

        public static void SetWindowNonTopMost(this Window window)
        {
            if (window == null) return;
            IntPtr handle = window.GetWindowHandle();
            if (handle != IntPtr.Zero) WinApi.SetWindowNonTopMost(handle);
        }

        /// <summary>
        /// There is no null check here, so a null window throws when WindowState is set. Every
        /// caller therefore restores a maximized or minimized window as a side effect.
        /// WindowInteropHelper.Handle is IntPtr.Zero until the window's native handle has been
        /// created, which is why the callers test for zero.
        /// </summary>
        public static IntPtr GetWindowHandle(this Window window)
        {
            // turn off forcing window to full screen on top
            window.WindowState = WindowState.Normal;
            WindowInteropHelper interopHelper = new WindowInteropHelper(window);
            return interopHelper.Handle;
        }

        /// <summary>
        /// Uses the screen's pixel bounds; for example 1920x1080 gives 1.777..., whose nearest
        /// table entry is 16:9.
        /// </summary>
        public static AspectRatio GetAspectRatio(this Screen screen)
        {
            return AspectRatio.Get(screen.Bounds.Width, screen.Bounds.Height);
        }

        /// <summary>
        /// A null screen or a failed CreateDC returns a Capabilities whose values are all defaults
        /// (zero). The context is created from the screen's device name and is released by DeleteDC
        /// in the finally block, even when a query throws.
        /// </summary>
        public static Capabilities GetCapabilities(this Screen screen)
        {
            if (screen == null) return new Capabilities();
            
            IntPtr context = DeviceContextApi.CreateDC(screen.DeviceName, null, null, IntPtr.Zero);
            if (context == IntPtr.Zero) return new Capabilities();
            try
            {
                Size graphicsDpi = new Size();
                using (Graphics graphics = Graphics.FromHdc(context))
                {
                    // Graphics reports DPI as floats; they are rounded to the nearest whole
                    // number, so 95.9 becomes 96.
                    graphicsDpi.X = (int)Math.Round(graphics.DpiX);
                    graphicsDpi.Y = (int)Math.Round(graphics.DpiY);
                }
                
                // This handle, built from the screen's hash code, is what the three
                // GetDpiForMonitor calls and GetScaleFactorForMonitor receive.
                IntPtr hmonitor = new IntPtr(screen.GetHashCode());

                // ScalingFactor divides the desktop resolution by the resolution reported to this
                // context; for example 3840 / 2560 gives 1.5. Because the division is in float, a
                // zero HORZRES or VERTRES yields infinity or NaN rather than an exception.
                return new Capabilities
                {
                    DriverVersion = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.DRIVERVERSION),
                    DesktopSize = new Size
                    {
                        X = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.DESKTOPHORZRES),
                        Y = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.DESKTOPVERTRES)
                    },
                    PhysicalSize = new Size
                    {
                        X = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.HORZSIZE),
                        Y = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.VERTSIZE)
                    },
                    PixelSize = new Size
                    {
                        X = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.HORZRES),
                        Y = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.VERTRES)
                    },
                    LogicalSize = new Size
                    {
                        X = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.LOGPIXELSX),
                        Y = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.LOGPIXELSY)
                    },
                    GraphicsDpiSize = graphicsDpi,
                    MonitorEffectiveDpiSize = WinApi.GetDpiForMonitor(hmonitor, MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI),
                    MonitorAngularDpiSize = WinApi.GetDpiForMonitor(hmonitor, MONITOR_DPI_TYPE.MDT_ANGULAR_DPI),
                    MonitorRawDpiSize = WinApi.GetDpiForMonitor(hmonitor, MONITOR_DPI_TYPE.MDT_RAW_DPI),
                    ScalingFactorSize = new Size
                    {
                        X = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.SCALINGFACTORX),
                        Y = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.SCALINGFACTORY)
                    },
                    AspectSize = new Size
                    {
                        X = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.ASPECTX),
                        Y = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.ASPECTY)
                    },
                    Aspect = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.ASPECTXY),
                    BitsPerPixel = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.BITSPIXEL),
                    ColorPlanes = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.PLANES),
                    VerticalRefreshRate = DeviceContextApi.GetDeviceCaps(context, DeviceCaps.VREFRESH),
                    ScalingFactor = new SizeF
                    {
                        X = (float)DeviceContextApi.GetDeviceCaps(context, DeviceCaps.DESKTOPHORZRES) / (float)DeviceContextApi.GetDeviceCaps(context, DeviceCaps.HORZRES),
                        Y = (float)DeviceContextApi.GetDeviceCaps(context, DeviceCaps.DESKTOPVERTRES) / (float)DeviceContextApi.GetDeviceCaps(context, DeviceCaps.VERTRES)
                    },
                    MonitorScaleFactor = WinApi.GetScaleFactorForMonitor(hmonitor)
                };
            }
            finally
            {
                DeviceContextApi.DeleteDC(context);
            }
        }


        /// <summary>
        /// Capabilities.ToString reads the same WinApi flag to decide whether to print the monitor
        /// DPI values.
        /// </summary>
        public static bool WindowsHasDpiAwareApi
        {
            get { return WinApi.InternalWindowsHasDpiAwareApi; }
        }

        #endregion

        #region Display Devices

        public static IEnumerable<MONITORINFOEX> DisplayMonitors()
        {
            // The monitor list comes straight from WinApi.EnumMonitors; nothing is filtered here.
            return WinApi.EnumMonitors.Monitors;
        }

        public static IEnumerable<DISPLAY_DEVICE> DisplayDevices()
        {
            DISPLAY_DEVICE display = DISPLAY_DEVICE.Initialize();
            // The loop asks for index 0, 1, 2… and ends at the first false from the wrapper, which
            // covers both the end of the list and a caught exception. Nothing is queried until the
            // result is enumerated, and each enumeration queries again.
            for (uint number = 0; EnumDisplayDevicesWrapper(null, number, ref display, 0); number++)
            {
                yield return display;
                // The struct is re-initialized before the next call so every query starts from the
                // same initial state.
                display = DISPLAY_DEVICE.Initialize();
            }
        }

        /// <summary>
        /// Passing the screen's device name with index 0 asks EnumDisplayDevices for the first
        /// device under that name. The boolean result is ignored, so on failure the freshly
        /// initialized struct is returned.
        /// </summary>
        public static DISPLAY_DEVICE DisplayDevice(this Screen screen)
        {
            DISPLAY_DEVICE display = DISPLAY_DEVICE.Initialize();
            EnumDisplayDevicesWrapper(screen.DeviceName, 0, ref display, 0);
            return display;
        }

        /// <summary>
        /// Same as the Screen overload but takes the device name directly; failure again returns
        /// the initialized struct.
        /// </summary>
        public static DISPLAY_DEVICE DisplayDevice(string name)
        {
            DISPLAY_DEVICE display = DISPLAY_DEVICE.Initialize();
            EnumDisplayDevicesWrapper(name, 0, ref display, 0);
            return display;
        }

        public static IEnumerable<DeviceMode> DisplaySettings()
        {
            // Flattens the modes of every device from DisplayDevices, in device order, each
            // device's modes in index order.
            return DisplayDevices().SelectMany(display => DisplaySettings(display.DeviceName));
        }

        public static IEnumerable<DeviceMode> DisplaySettings(string displayDevice)
        {
            // Each mode is created for the given device with DeviceModeFields.None and recreated
            // after each yield, so a returned mode is not written by the next call.
            DeviceMode deviceMode = new DeviceMode(displayDevice, DeviceModeFields.None);
            for (int number = 0; EnumDisplaySettingsWrapper(displayDevice, number, ref deviceMode, 0); number++)
            {
                yield return deviceMode;
                deviceMode = new DeviceMode(displayDevice, DeviceModeFields.None);
            }
        }

        /// <summary>
        /// Turns any exception from the native call into a logged error with the arguments and a
        /// false result, so the enumeration loops stop instead of throwing.
        /// </summary>
        private static bool EnumDisplayDevicesWrapper(string name, uint number, ref DISPLAY_DEVICE display, uint flags)
        {
            try
            {
                bool result = DeviceContextApi.EnumDisplayDevices(name, number, ref display, flags);
                return result;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "EnumDisplayDevicesWrapper  name= {0}  number= {1}  flags= {2}  EXCEPTION  {3}", name, number, flags, e);
            }
            return false;
        }

        /// <summary>
        /// Same pattern as EnumDisplayDevicesWrapper, for display modes.
        /// </summary>
        private static bool EnumDisplaySettingsWrapper(string name, int number, ref DeviceMode display, uint flags)
        {
            try
            {
                bool result = DeviceContextApi.EnumDisplaySettingsEx(name, number, ref display, flags);
                return result;
            }
            catch (Exception e)
            {
                Log.Error(Tag, "EnumDisplaySettingsWrapper  name= {0}  number= {1}  flags= {2}  EXCEPTION  {3}", name, number, flags, e);
            }
            return false;
        }

        #endregion

        #region ExtendedDisplayDevice
        /// <summary>
        /// True only when the OS product is Win7 and the manager reports support. The debug line
        /// reads IsExtendedDeviceSupported as well, so that property is evaluated twice per call.
        /// </summary>
        public static bool SupportsExtendedDisplay
        {
            get
            {
                Log.Debug(Tag, $"SupportsExtendedDisplay  Product: {SystemInfo.OS.Product}  ExtendedDisplayMgr.GetExtendedDisplayMgr.IsExtendedDeviceSupported: {ExtendedDisplayMgr.GetExtendedDisplayMgr.IsExtendedDeviceSupported}");
                return SystemInfo.OS.Product == SystemInfo.TypeOfProduct.Win7 &&
                       ExtendedDisplayMgr.GetExtendedDisplayMgr.IsExtendedDeviceSupported;
            }
        }

        public static ExtendedDisplayMgr.ExtendedDisplay ExtendedDisplay
        {
            get { return ExtendedDisplayMgr.GetExtendedDisplayMgr.ExtendedDisplayDevice; }
        }

        /// <summary>
        /// Returns the manager's own result; this method only logs and forwards.
        /// </summary>
        public static bool CreateExtendedDisplay()
        {
            Log.Info(Tag, "CreateExtendedDisplay");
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
        /// When a device is already attached this returns true without calling
        /// AttachExtendedDisplay, so the given display and setting are not applied. Otherwise the
        /// manager's attach result is returned.
        /// </summary>
        public static bool AttachExtendedDesktop(string display, ExtendedDisplayMgr.DisplaySetting setting)
        {
            ExtendedDisplayMgr manager = ExtendedDisplayMgr.GetExtendedDisplayMgr;
            if (!manager.IsExtendedDeviceAttached)
            {                
                // The name and setting come from the arguments.
                return manager.AttachExtendedDisplay(display, setting);
            }

            return true;
        }

        public static void DetachExtendedDisplay()
        {
            ExtendedDisplayMgr.GetExtendedDisplayMgr.DetachExtendedDisplay();
        }

        /// <summary>
        /// Forwards to the manager's ChangeExtendedDisplayPostion, spelled as it is there.
        /// </summary>
        public static bool ChangeExtendedDisplayPosition()
        {
            return ExtendedDisplayMgr.GetExtendedDisplayMgr.ChangeExtendedDisplayPostion();
        }

        /// <summary>
        /// Logs how many displays the manager returned; the Count read means a null list from the
        /// manager would throw here.
        /// </summary>
        public static IList<ExtendedDisplayMgr.ActiveDisplay> GetActiveDisplays(int maxMonitors)
        {
            var activeDisplays = ExtendedDisplayMgr.GetExtendedDisplayMgr.GetActiveDisplays(maxMonitors);
            Log.Info(Tag, "ActiveDisplay: active displays: {0}", activeDisplays.Count);
            return activeDisplays;
        }

        public static void UpdateExtendedDisplayPosition()
        {
            ExtendedDisplayMgr.GetExtendedDisplayMgr.UpdateExtendedDisplayPosition();
        }

        /// <summary>
        /// Both accessors forward to the manager without checking the value.
        /// </summary>
        public static ExtendedDisplayPosition ExtendedDisplayPosition
        {
            get { return ExtendedDisplayMgr.GetExtendedDisplayMgr.ExtendedDisplayPosition; }
            set { ExtendedDisplayMgr.GetExtendedDisplayMgr.ExtendedDisplayPosition = value; }
        }
        #endregion

        #region inner types

        /// <summary>
        /// Integer pair filled by this assembly only, since the setters are internal; it prints as
        /// "&lt;1920 x 1080&gt;".
        /// </summary>
        public struct Size
        {
            public int X { get; internal set; }
            public int Y { get; internal set; }

            public override string ToString()
            {
                return string.Format("<{0} x {1}>", X, Y);
            }
        }

        /// <summary>
        /// Float pair printed with two decimals, for example "&lt;1.50 x 1.50&gt;".
        /// </summary>
        public struct SizeF
        {
            public float X { get; internal set; }
            public float Y { get; internal set; }

            public override string ToString()
            {
                return string.Format("<{0:0.00} x {1:0.00}>", X, Y);
            }
        }

        /// <summary>
        /// A width and height pair used both as table entries and as the result of Get.
        /// </summary>
        public class AspectRatio
        {
            public double Width { get; set; }
            public double Height { get; set; }

            public double Ratio {
                get {
                    // A zero or negative height gives a ratio of 0 instead of dividing, which also
                    // makes Label empty.
                    if (Height <= 0) return 0;
                    return Width / Height;
                }
            }

            public string Label {
                get {
                    // The label uses Width and Height as stored, so 16:10 prints "16:10" and is
                    // not reduced to "8:5"; Empty has a ratio of 0 and prints an empty string.
                    if (Math.Abs(Ratio) <= 0.001) return string.Empty;
                    return string.Format("{0}:{1}", Width, Height);
                }
            }

            /// <summary>
            /// Candidate ratios searched by Get. Because Get replaces its pick only on a strictly
            /// smaller distance, an earlier entry wins an exact tie.
            /// </summary>
            static AspectRatio[] Table =
            {
                new AspectRatio{Width=1, Height=1},
                new AspectRatio{Width=6, Height=5},
                new AspectRatio{Width=5, Height=4},
                new AspectRatio{Width=4, Height=3},
                new AspectRatio{Width=3, Height=2},
                new AspectRatio{Width=16, Height=10},
                new AspectRatio{Width=5, Height=3},
                new AspectRatio{Width=16, Height=9},
                new AspectRatio{Width=1.85, Height=1},
                new AspectRatio{Width=18, Height=9},
                new AspectRatio{Width=2.35,Height=1},
                new AspectRatio{Width=2.39,Height=1},
                new AspectRatio{Width=2.414, Height=1},
                new AspectRatio{Width=2.76, Height=1}
            };
            
            /// <summary>
            /// Returned by Get when no table entry is close enough; its width and height are 0.
            /// </summary>
            public static readonly AspectRatio Empty = new AspectRatio();
            public static AspectRatio Get(double width, double height)
            {
                // Only entries within 0.1 of this ratio are kept, and the closest one wins. For
                // example 1280x1024 gives 1.25: 5:4 is 0 away and 6:5 is 0.05 away, so 5:4 is
                // chosen. A zero height gives infinity, or NaN for 0/0; no entry passes the 0.1
                // test, so Empty is returned.
                double r = width / height;
                AspectRatio aspectRatio = null;
                double d = double.MaxValue;

                foreach (AspectRatio ratio in Table)
                {
                    double dd = Math.Abs(ratio.Ratio - r);
                    if (dd <= 0.1)
                    {
                        if (dd < d)
                        {
                            d = dd;
                            aspectRatio = ratio;
                        }
                    }
                }

                return aspectRatio ?? Empty;
            }
        }

        /// <summary>
        /// Values read by GetCapabilities; all remain zero when the screen is null or the device
        /// context could not be created.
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
                // Both branches pass the same eleven arguments. Without the DPI-aware API the
                // format leaves out the monitor effective and raw DPI ({4} and {6}). The angular
                // DPI ({5}) and ScalingFactorSize ({8}) appear in neither format.
                if (WinApi.InternalWindowsHasDpiAwareApi)
                {
                    return string.Format("desktop{7}|pixel{1}|logical{2}||scaling factor{9}|monitor scale<{10}%>|physical size{0}|graphics dpi{3}|monitor effective dpi{4}|monitor raw dpi{6}",
                        PhysicalSize, PixelSize, LogicalSize, GraphicsDpiSize, MonitorEffectiveDpiSize, MonitorAngularDpiSize, MonitorRawDpiSize, DesktopSize, ScalingFactorSize, ScalingFactor, MonitorScaleFactor);
                }
                else
                {
                    return string.Format("desktop{7}|pixel{1}|logical{2}||scaling factor{9}|monitor scale<{10}%>|physical size{0}|graphics dpi{3}",
                        PhysicalSize, PixelSize, LogicalSize, GraphicsDpiSize, MonitorEffectiveDpiSize, MonitorAngularDpiSize, MonitorRawDpiSize, DesktopSize, ScalingFactorSize, ScalingFactor, MonitorScaleFactor);
                }
            }
        }


        /// <summary>
        /// Thin accessors over WinApi; setting Awareness changes the DPI awareness of the whole
        /// process.
        /// </summary>
        public static class Dpi
        {
            public static ProcessDpiAwareness Awareness
            {
                get { return WinApi.GetProcessDpiAwareness(); }
                set { WinApi.SetProcessDpiAwareness(value); }
            }

            public static bool IsProcessAware
            {
                get { return WinApi.IsProcessDpiAware(); }
            }
        }

        // PROCESS_DPI_AWARENESS  
        public enum ProcessDpiAwareness
        {
            /// <summary>
            /// Unaware, System and PerMonitor follow the PROCESS_DPI_AWARENESS values 0 to 2 named
            /// above; Unknown at -1 is not one of those native values.
            /// </summary>
            Unknown = -1,
            Unaware = 0,
            System = 1,
            PerMonitor = 2
        }
        
        #endregion
    }
}
