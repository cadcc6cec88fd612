/*
 * Wraps one Windows Forms screen for a diagnostics page and turns its bounds, aspect ratio,
 * scaling and DPI into display strings. The constructor asks DisplayManager once for the screen's
 * capabilities and aspect ratio, so the scaling, DPI and ratio text keep the values read at that
 * moment. Name, primary flag and bounds are read from the Screen on every get.
 */
using System.Windows.Forms;

using Caliburn.Micro.Toolkit.ComponentModel;

using Crestron.Zalbera.Presentation.Core;
using Rectangle=System.Drawing.Rectangle;
using DeviceContext = Crestron.Zalbera.Presentation.Core.DeviceContext;

namespace zalbera.dialogs.diagnostics.pages
{
	public class MonitorViewModel : ScreenEx
    {
		private readonly Screen _screen;
		private readonly DisplayManager.Capabilities _capabilities;
		private readonly DeviceContext.Structures.DISPLAY_DEVICE _displayDevice;
		private readonly DisplayManager.AspectRatio _aspectRatio;

		//************************

		public string Name
		{
			// Only the primary screen gets the suffix, so a primary screen shows its device name
			// followed by "  ·  Primary" and any other screen shows the bare device name.
			get { return DeviceName + (IsPrimary ? "  ·  Primary" : string.Empty); }
		}

		public string DeviceName
		{
			get { return _screen.DeviceName; }
		}

		public bool IsPrimary
		{
			get { return _screen.Primary; }
		}

		public bool IsExtended
		{
			get { return false; }
		}

		public Rectangle Bounds
		{
			get { return _screen.Bounds; }
		}

		public string ResolutionView
		{
			// A 1920 by 1080 screen whose ratio reads 16 and 9 gives "1920 x 1080  ·  16 : 9".
			get { return string.Format ("{0} x {1}  ·  {2}", _screen.Bounds.Width, _screen.Bounds.Height, AspectRatioView); }
		}

		public string BoundsView
		{
			// Rectangle.Right and Bottom are Left plus Width and Top plus Height, so they are one
			// past the last pixel column and row.
			get { return string.Format("l : {0}  ·  r : {1}  ·  t : {2}  ·  b : {3}", _screen.Bounds.Left, _screen.Bounds.Right, _screen.Bounds.Top, _screen.Bounds.Bottom); }
		}

		public string AspectRatioView
		{
			get { return string.Format ("{0} : {1}", _aspectRatio.Width, _aspectRatio.Height); }
		}

		public string ScalingView
		{
			get { return string.Format ("{0}  ·  {1}", MonitorScalingFactorView, ScalingFactorView); }
		}

		public string MonitorScalingFactorView
		{
			get { return string.Format ("{0}%", _capabilities.MonitorScaleFactor); }
		}

		public string ScalingFactorView
		{
			get { return string.Format ("{0} x {1}", _capabilities.ScalingFactor.X, _capabilities.ScalingFactor.Y); }
		}

		public string DpiView
		{
			get
			{
				// The effective figure appears only when DisplayManager reports the DPI-aware API,
				// and the logical figure is always shown.
				if (!DisplayManager.WindowsHasDpiAwareApi)
					return string.Format ("logical : {0}", LogicalDpiView);

				return string.Format ("logical : {0}  ·  effective : {1}", LogicalDpiView, EffectiveDpiView);
			}
		}

		public string LogicalDpiView
		{
			get { return string.Format ("{0} x {1}", _capabilities.LogicalSize.X, _capabilities.LogicalSize.Y); }
		}

		public string EffectiveDpiView
		{
			get { return string.Format ("{0} x {1}", _capabilities.MonitorEffectiveDpiSize.X, _capabilities.MonitorEffectiveDpiSize.Y); }
		}

		//************************

		public MonitorViewModel (Screen screen)
		{
			_screen = screen;
			// These lookups run once per instance. A change to the display afterwards shows up
			// only in a newly built view model.
			_capabilities = DisplayManager.GetCapabilities (screen);
			_displayDevice = DisplayManager.DisplayDevice (screen);
			_aspectRatio = DisplayManager.GetAspectRatio (screen);
		}
    }
}
