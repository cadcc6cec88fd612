/*
 * Opens the stopwatch dialog through the Caliburn.Micro window manager and tracks whether one is
 * showing through a static flag. Launch returns early while the flag is set. Otherwise it shows a
 * resizable window placed at the origin and sized from the display width adjusted for DPI scaling.
 * Activation sets the flag, deactivation clears it, and Hide asks the screen to close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using zalbera.app.Settings;
using zalbera.Properties;
using Settings = zalbera.app.Settings.Settings;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using Wpf.Toolkit.Extensions;

namespace zalbera.dialogs.stopwatch
{
    [Export]
    public class StopwatchViewModel : ScreenEx
    {
        private static object _sync = new object();
        private static bool _isShowing = false;

        public static void Launch(Size display)
        {
            if (IsShowing)
            {
                return;
            }

            IWindowManager manager = IoC.Get<IWindowManager>();
            Settings settings = IoC.Get<Settings>();
            float scalingFactor = WpfExtension.DpiScaleFactor;
            var width = (int)Math.Round(display.Width / scalingFactor);
            // Height is also taken from the display width, giving a 3.6:1 window: for a 1920-wide
            // display at scale 1.25, width is 1536 and height is round(533.33 / 1.25) = 427.
            var height = (int)Math.Round((display.Width / 3.6)/scalingFactor);

            var settingss = new Dictionary<string, object>
            {
                {"ShowInTaskbar", false},
                {"WindowStartupLocation", WindowStartupLocation.CenterOwner},
                {"WindowStyle", WindowStyle.SingleBorderWindow},
                {"ResizeMode", ResizeMode.CanResize},
                {"SizeToContent", SizeToContent.Manual},
                {"AllowsTransparency", false}, //Must be disabled to receive Zalbera interactions
                {"Background", new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)},
                {"Title", Resources.menu_stopwatch.Replace("_", string.Empty)},
                {"Left", 0}, {"Top", 0}, {"Width", width}, {"Height", height},
                {"Topmost", false},
                {"FlowDirection", settings.GetFlowDirection()}
            };
            manager.ShowWindow(new StopwatchViewModel(), null, settingss);
        }

        /// <summary>
        /// Static, so it is shared by all instances; only the setter takes the lock.
        /// </summary>
        public static bool IsShowing
        {
            get { return _isShowing; }
            set
            {
                lock (_sync)
                {
                    _isShowing = value;
                }
            }
        }
        
        /// <summary>
        /// Requests closing through the screen's TryClose.
        /// </summary>
        public void Hide()
        {
            TryClose();
        }

        protected override void OnActivate()
        {
            IsShowing = true;
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            IsShowing = false;
            base.OnDeactivate(close);
        }
    }

}
