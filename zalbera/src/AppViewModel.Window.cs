/*
 * Positions the app window on the desktop work area and brings it to the front. It debounces view
 * refreshes and display-setting changes through timers on the UI dispatcher. It also builds the
 * screen-position choices and rebuilds the video-source list from the screens that match active
 * displays. The `_refreshRequest` and `_displaysettingsChangeRequest` timers are created lazily
 * and cleared when they fire, so a burst of requests collapses into one call. Video sources are
 * recreated, re-selected, sorted, renumbered and published to `SystemInfo` on every display
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Forms;
using zalbera.services.canvas;
using zalbera.services.definitions;
using zalbera.services.properties;
using zalbera.utilities;
using zalbera.utilities.controls;
using zalbera.utilities.ExtendedDisplayMgr;
using zalbera.ViewModels;
using Caliburn.Micro.Toolkit.ComponentModel;
using CSharp.Toolkit.Extensions;
using CSharp.Toolkit.Logging;
using NAudio.CoreAudioApi.Interfaces;
using Rectangle = System.Drawing.Rectangle;

namespace zalbera {
    public partial class AppViewModel : ScreenEx, IMMNotificationClient {

		#region Window Management

		/// <summary>
		/// Places the window's bottom edge on the bottom of the work area: with a work-area bottom
		/// of 1040 and an ActualHeight of 300, top becomes 740. It relies on ActualHeight, which
		/// WPF only fills in after layout.
		/// </summary>
		private static void SetAppWindowToLowerLeft(Window window) {

            Log.Info("view", "SetAppWindowToLowerLeft");
            var top = SystemParameters.WorkArea.BottomLeft.Y - window.ActualHeight;
            var left = SystemParameters.WorkArea.BottomLeft.X;

            Log.Info("view","SetAppWindowToLowerLeft, width = {0} height = {1}, actual width = {2}, actual height = {3}, top = {4}, left ={5}",
                window.Width,window.Height,window.ActualWidth,window.ActualHeight, top, left);
            var workArea = SystemParameters.WorkArea;
            Log.Info("view", "SetAppWindowToLowerLeft,workArea Height = {0} WorkArea Width = {1}, work area bottomLeft Y  = {2}, work area bottomLeft X = {3}",workArea.Height,workArea.Width, workArea.BottomLeft.Y, workArea.BottomLeft.X);

			SetAppWindow(window, top, left, WindowState.Normal);
		}

		/// <summary>
		/// Pins the window's top-left corner to the work area's top-left corner; the window's size
		/// plays no part in the position.
		/// </summary>
		private static void SetAppWindowToUpperLeft(Window window) {
            Log.Info("view", "SetAppWindowToUpperLeft");
            var top = SystemParameters.WorkArea.TopLeft.Y;
            var left = SystemParameters.WorkArea.TopLeft.X;
            Log.Info("view", "SetAppWindowToUpperLeft, width = {0} height = {1}, actual width = {2}, actual height = {3}, top = {4}, left ={5}",
                window.Width, window.Height, window.ActualWidth, window.ActualHeight, top, left);
            var workArea = SystemParameters.WorkArea;
            Log.Info("view", "SetAppWindowToUpperLeft, workArea Height = {0} workArea Width = {1}, work area topleft Y  = {2}, work area topLeft X = {3}",
                workArea.Height, workArea.Width, workArea.TopLeft.Y, workArea.TopLeft.X);

			SetAppWindow(window, top, left, WindowState.Normal);
		}

		/// <summary>
		/// Aligns the window's right edge with the work area's right edge: with a right edge of
		/// 1920 and an ActualWidth of 400, left becomes 1520.
		/// </summary>
		private static void SetAppWindowToUpperRight(Window window) {

            Log.Info("view", "SetAppWindowToUpperRight");
            var top = SystemParameters.WorkArea.TopRight.Y;
            var left = SystemParameters.WorkArea.TopRight.X - window.ActualWidth;
            Log.Info("view", "SetAppWindowToUpperRight, width = {0} height = {1}, actual width = {2}, actual height = {3}, top = {4}, left ={5}",
                window.Width, window.Height, window.ActualWidth, window.ActualHeight, top, left);
            var workArea = SystemParameters.WorkArea;

            Log.Info("view", "SetAppWindowToUpperRight,workArea Height = {0} WorkArea Width = {1}, work area topRight Y  = {2}, work area topRight = {3}", workArea.Height, workArea.Width, left, workArea.TopRight.Y, workArea.TopRight.X);
            SetAppWindow(window, top, left, WindowState.Normal);
        }

		/// <summary>
		/// Centres the window on the work area using Width and Height rather than the Actual
		/// values: a 1920x1040 work area and a 400x300 window give left 760 and top 370. The state
		/// is set to Minimized before the position is written.
		/// </summary>
		private static void SetAppWindowMinimized(Window window) {
			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.SizeToContent         = SizeToContent.WidthAndHeight;
			window.ResizeMode            = ResizeMode.CanMinimize;
			window.WindowState           = WindowState.Minimized;

			var screenWd = SystemParameters.WorkArea.Width;
			var screenHt = SystemParameters.WorkArea.Height;

			var leftPos = (screenWd / 2.0) - (window.Width / 2.0);
			var topPos  = (screenHt / 2.0) - (window.Height / 2.0);

			window.Top  = topPos;
			window.Left = leftPos;
		}

		/// <summary>
		/// Shared by the corner helpers. Manual startup location makes Top and Left take effect,
		/// and the resize mode allows minimizing but not resizing. The requested window state is
		/// applied last, after the position.
		/// </summary>
		private static void SetAppWindow(Window window, double top, double left, WindowState windowState) {

            Log.Info("view", "SetAppWindow, top = {0}, left = {1}, window state = {2}", top, left, windowState);
			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.SizeToContent         = SizeToContent.WidthAndHeight;
			window.ResizeMode            = ResizeMode.CanMinimize;
			window.Top                   = top;
			window.Left                  = left;
            window.WindowState = windowState;
		}

		/// <summary>
		/// Does nothing when there is no window or it is minimized, so a minimized app is never
		/// restored by this path.
		/// </summary>
		private void SetAppWindowToForground() {

            Log.Info("view", "SetAppWindowToForground");
			var window = AppWindow;
			if(window == null) {
				return;
			}

            Log.Info("view", "SetAppWindowToForground, window state: {0}", window.WindowState.ToString());
            if (window.WindowState == WindowState.Minimized) {
				return;
			}

			// Setting Normal also takes a maximized window back to its normal size before it is
			// raised.
			window.WindowState = WindowState.Normal;
			// Turning topmost on and then off lifts the window above other windows without leaving
			// it pinned there; foreground and Activate then give it focus.
			DisplayManager.SetWindowTopMost(window);
			DisplayManager.SetWindowNonTopMost(window);
			DisplayManager.SetForeground(window);
			window.Activate();
		}

		public void BringAppToForeground() {
			// Safe to call from any thread, because the work is queued on the UI dispatcher.
			// Background priority lets pending higher-priority UI work run first.
			Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SetAppWindowToForground));
		}

		#endregion


		#region Initialization

        /// <summary>
        /// Debounces view refreshes. Calls from other threads re-post themselves to the dispatcher.
        /// Every call restarts the 0.65 s countdown, so a burst of calls produces one RefreshView
        /// 0.65 s after the last.
        /// </summary>
        private void RequestRefreshView() {
			if(!Dispatcher.CheckAccess()) {
				Dispatcher.BeginInvoke(new Action(RequestRefreshView));
				return;
			}
			if(_refreshRequest == null) {
				_refreshRequest = new DispatcherTimer(TimeSpan.FromSeconds(0.65),
					DispatcherPriority.Background,
					(s, a) => {
					// Stopping and clearing the timer before refreshing means the next request
					// creates a fresh timer instead of re-firing this one.
					_refreshRequest.Stop();
					_refreshRequest = null;
					RefreshView();
				}, Dispatcher);
			}
			_refreshRequest.Stop();
			_refreshRequest.Start();
		}

		/// <summary>
		/// Only forces a re-render of the bound view; when no view is attached, or it is not a
		/// UIElement, nothing happens.
		/// </summary>
		private void RefreshView() {
			var view = GetView() as UIElement;
			if(view == null) {
				return;
			}
			view.InvalidateVisual();
		}

		/// <summary>
		/// With a null window only the progress message is set and no handlers are attached.
		/// </summary>
		private void InitializeWindow(Window window) {
			InitializationMessage = Properties.Resources.initializing_window;
			Log.Info("view", "Initialize.Window");
			if(window != null) {
				window.LocationChanged += OnWindowLocationChanged;
				window.SizeChanged     += OnWindowSizeChanged;
				// State changes refresh immediately rather than going through the debounced
				// RequestRefreshView.
				window.StateChanged    += (s, e) => {
					RefreshView();
				};
				window.KeyUp           += (s, e) => {
					OnKeyPressed(e);
				};
				
                // Bounds takes Width and Height, not the Actual sizes, and the int casts truncate
                // fractional values.
                Bounds = new Rectangle((int)window.Left, (int)window.Top,
					(int)window.Width, (int)window.Height);
			}
		}

		private void InitializeSender() {
			InitializationMessage = Properties.Resources.initializing_sender;
			Log.Info("view", "Initialize.Sender");
			// Sender creation is queued rather than run inline, so this method returns before the
			// sender exists.
			Queue(CreateSender);
		}

		private void InitializeServiceController() {
			InitializationMessage = Properties.Resources.initializing_canvas_controller;
			Log.Info("view", "Initialize.ServiceController");
            _serviceController = new CanvasService();
            _serviceController.Initialize();
		}
        
		/// <summary>
		/// Builds the six screen-position entries. Each entry's selection event makes it
		/// SelectedScreenPosition only when it becomes selected; deselection is ignored. The None
		/// entry is selected by default.
		/// </summary>
		private void InitializeScreenPositions() {

			InitializationMessage = Properties.Resources.initializing_quad_view;
			ScreenPositions       = new BindableUiCollectionEx<ScreenPositionViewModel>(Dispatcher);
			var items = new[] {
				new { Position = ScreenPosition.None,           Icon = "IconAutoScreenPosition",    Image = Properties.Resources.screen_position_auto,           Label = "MenuIconAutoScreenPosition"},
				new { Position = ScreenPosition.Fullscreen,     Icon = "IconFullscreen",            Image = Properties.Resources.screen_postion_full_screen,     Label = "MenuIconFullscreen"},
				new { Position = ScreenPosition.FourUpperLeft,  Icon = "IconArrowUpperLeft",        Image = Properties.Resources.screen_postion_upper_left,      Label = "MenuIconArrowUpperLeft"},
				new { Position = ScreenPosition.FourUpperRight, Icon = "IconArrowUpperRight",       Image = Properties.Resources.screen_position_upper_right,    Label = "MenuIconArrowUpperRight"},
				new { Position = ScreenPosition.FourLowerLeft,  Icon = "IconArrowBottomLeft",       Image = Properties.Resources.screen_position_lower_left,     Label = "MenuIconArrowBottomLeft"},
				new { Position = ScreenPosition.FourLowerRight, Icon = "IconArrowBottomRight",      Image = Properties.Resources.screen_postion_lower_right,     Label = "MenuIconArrowBottomRight"},
			};

			foreach(var item in items) {

				var model = new ScreenPositionViewModel(item.Position,
					AppResources.GetAppResource<Geometry>(item.Icon, Geometry.Empty),
					item.Label,
					AppResources.GetAppResource<Path>(item.Image)
				);
				model.IsSelectedChanged += (m, v) => {
					if(v) {
						SelectedScreenPosition = (ScreenPositionViewModel)m;
					}
				};
				ScreenPositions.Add(model);
			}
			SelectScreenPosition(ScreenPosition.None);
			
			// The default collection view is fetched through the dispatcher, and the filter is
			// attached to that shared view.
			ScreenPositionsView = Dispatcher.Invoke(() => (ListCollectionView)CollectionViewSource.GetDefaultView(ScreenPositions));
            ScreenPositionsView.Filter = o => ScreenPositionsFilter((ScreenPositionViewModel) o);
        }

		private bool ScreenPositionsFilter(ScreenPositionViewModel view) {
			// The None (auto) entry is hidden while logged in; every entry is shown while logged
			// out.
			return !IsLoggedIn || view.Position != ScreenPosition.None;
		}

		/// <summary>
		/// The view sorts with SortVideoSources and its filter accepts everything. The first
		/// population passes an empty path and no extended selection, so the primary screen becomes
		/// selected.
		/// </summary>
		private void InitializeVideoSources() {

			InitializationMessage = Properties.Resources.initializing_video_sources;
			Log.Info("view", "Initialize.Video.Screens");
			VideoSources = new BindableUiCollectionEx<VideoSourceViewModel>(Dispatcher);

			VideoSourcesView = (ListCollectionView)CollectionViewSource.GetDefaultView(VideoSources);
			VideoSourcesView.CustomSort   = new ComparerMethod<VideoSourceViewModel> {
				Comparer = SortVideoSources
			};
			VideoSourcesView.Filter = m => true;

            this.UpdateVidoeSources(DisplayManager.ActiveDisplays, string.Empty, false);
		}

		private void ResetVideoSources() {
			Log.Info("video", "ResetVideoSources");
			// Handlers are detached before clearing so the discarded models can no longer change
			// the selection.
			foreach(var source in VideoSources) {
				source.IsSelectedChanged -= OnVideoSourceIsSelectedChanged;
			}
			VideoSources.Clear();
			SelectedVideoSource = null;
		}

		private void PrintVideoSources() {
			// The list is copied on the calling thread, and the logging runs on the thread pool so
			// it does not hold up the UI.
			var sources = VideoSources.ToList();
			ThreadPool.QueueUserWorkItem(vs => PrintVideoSources((IReadOnlyCollection<VideoSourceViewModel>) vs), sources);
		}

		/// <summary>
		/// Logs every display device and then the sources in sorted order, assigning Ids 1..n as it
		/// goes. With no sources it logs one model per system screen instead. Exceptions are logged
		/// and swallowed.
		/// </summary>
		private static void PrintVideoSources(IReadOnlyCollection<VideoSourceViewModel> sources) {

			try {
				Log.Header("video", "video.source.print");

				var screens = System.Windows.Forms.Screen.AllScreens;
                foreach(var device in DisplayManager.DisplayDevices()) {
					Log.Header("video", "video.source.device  {0}", device.ToString());
				}

				var comparer = new ComparerMethod<VideoSourceViewModel> {
					Comparer = SortVideoSources
				};

				var all = screens.Select(s => new VideoSourceViewModel(s)).ToList();
				all.Sort(comparer);

				Log.Info("video", "Video Source count: {0}", sources.Count);
				if (sources.Count <= 0) {
					foreach (var item in all.Each()) {
						var source = item.Value;
						source.Id = item.Index + 1;
						if (all.Any(s => s.DeviceName == source.DeviceName)) {
							Log.Info("video", "video.source  {0}", source.ToString());
						}
					}
					return;
				}
				
				var view = sources.Select(s => s).ToList();
				view.Sort(comparer);
				foreach (var item in view.Each()) {
                    var vs = item.Value;
					// Ids are rewritten on the shared models in sorted order.
					vs.Id = item.Index + 1;
					Log.Info("video", "video.source  {0}", vs.ToString());
				}
			} catch(Exception exception) {
				Log.Error("video", string.Format("video.source.print  EXCEPTION  {0}", exception));
			}            
        }

        /// <summary>
        /// Appends the extended entry only when extended display is supported and the list is below
        /// the configured maximum. With a maximum of 3, two monitors allow it and three do not.
        /// </summary>
        private void AddExtendedDisplay () {
            var maxMonitorsSupported = Caliburn.Micro.IoC.Get<SettingsViewModel>().MaxMonitorsSupported;
            Log.Info("video", "AddExtendedDisplay, max monitors supported = {0}", maxMonitorsSupported);

            if (DisplayManager.SupportsExtendedDisplay && VideoSources.Count < maxMonitorsSupported)
            {
                Log.Info("video", "AddExtendedDisplay  extended desktop is supported");
                var extendSource = new ExtendedVideoSourceViewModel();
                // Subscribing puts the extended entry in the same single-selection scheme as the
                // physical sources.
                extendSource.IsSelectedChanged += OnVideoSourceIsSelectedChanged;
                VideoSources.Add(extendSource);
            }
            else
                Log.Info("video", "AddExtendedDisplay  extended desktop is NOT supported");
        }

        /// <summary>
        /// Keeps exactly one source selected. The incoming model is resolved to the same instance
        /// in the list, or else to an entry with the same Display. If neither exists nothing
        /// changes. Deselection events are ignored.
        /// </summary>
        private void OnVideoSourceIsSelectedChanged(ItemViewModel model, bool isSelected) {

			if(isSelected) {
                var source = (VideoSourceViewModel) model;
                var sourceModel = VideoSources.FirstOrDefault(x => x == source) ?? VideoSources.FirstOrDefault(x => x.Display == source.Display);
				if(sourceModel == null) {
					return;
				}
				foreach(var s in VideoSources.Where(x => x != sourceModel)) {
					s.IsSelected = false;
				}
				SelectedVideoSource = sourceModel;                
			}
		}

		/// <summary>
		/// Refreshes the view so sorting and filtering apply, then numbers the entries 1..n in view
		/// order. The result is published to SystemInfo.
		/// </summary>
		private void RefreshVideoSources() {
			Log.Info("video", "RefreshVideoSources");
			VideoSourcesView.Refresh();
			var items = VideoSourcesView.Cast<VideoSourceViewModel>();
			foreach (var item in items.Each()) {
				var id = item.Index + 1;
				item.Value.Id = id;
			}
			SystemInfo.VideoSources = items.Select(source => {
				var src = new SystemInfo.VideoSource {
					Name        = source.SourceName,
					Device      = source.DeviceName,
					Id          = source.Id,
					IsPrimary   = source.IsPrimary,
                    IsVirtual   = source.IsVirtual,
					Resolution  = new Size(source.Bounds.Width, source.Bounds.Height),
					AspectRatio = source.AspectRatio,
					Dpi         = source.Dpi
				};
				return src;
			});

            // The extended entry counts, so one monitor plus the extended entry is enough to turn
            // this on.
            this.IsVideoSourcesSupported = VideoSourcesView.Count > 1;            
		}
		
		/// <summary>
		/// Order: primary first, then physical sources by left edge and then by top edge, with the
		/// extended entry last.
		/// </summary>
		private static int SortVideoSources(VideoSourceViewModel lhs, VideoSourceViewModel rhs) {
		    if(lhs.IsPrimary) {
		        return -1;
		    }

		    if(rhs.IsPrimary) {
		        return 1;
		    }
            // the extended display sorts last
            if (lhs.IsExtended)
                return 1;
            if (rhs.IsExtended)
                return -1;
            var c = SortVideoSourcesScalar(lhs.Bounds.Left, rhs.Bounds.Left);
			return c != 0 ? c : SortVideoSourcesScalar(lhs.Bounds.Top, rhs.Bounds.Top);
		}

		/// <summary>
		/// Non-negative coordinates come first in ascending order, and negative ones follow
		/// nearest-zero first. Lefts of 1920, -2560, 0 and -1280 sort as 0, 1920, -1280, -2560.
		/// </summary>
		private static int SortVideoSourcesScalar(int lhs, int rhs) {
		    if (lhs >= 0 && rhs >= 0) {
		        if (lhs < rhs) {
		            return -1;
		        }
		        if (rhs < lhs) {
		            return 1;
		        }
		        return 0;
		    }
		    if (lhs >= 0) {
		        return -1;
		    }
		    if (rhs >= 0) {
		        return 1;
		    }
		    if (lhs > rhs) {
		        return -1;
		    }
		    if (rhs > lhs) {
		        return 1;
		    }
		    return 0;
        }

        /// <summary>
        /// Debounces display-setting changes the same way as RequestRefreshView, with a 0.785 s
        /// delay. When it fires, the source list is rebuilt while keeping the current selection.
        /// </summary>
        private void RequestHandleSystemDisplaySettingsChangeEvent()
        {
            Log.Info("system", "RequestHandleSystemDisplaySettingsChangeEvent");
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(RequestHandleSystemDisplaySettingsChangeEvent));
                return;
            }
            if (_displaysettingsChangeRequest == null)
            {
                _displaysettingsChangeRequest = new DispatcherTimer(TimeSpan.FromSeconds(0.785),
                    DispatcherPriority.Background,
                    (s, a) =>
                    {
                        _displaysettingsChangeRequest.Stop();
                        _displaysettingsChangeRequest = null;
                        UpdateSelectedVideoSources();
                    }, Dispatcher);
            }
            _displaysettingsChangeRequest.Stop();
            _displaysettingsChangeRequest.Start();
        }

        /// <summary>
        /// Drops a pending display-change rebuild. Marshals to the dispatcher first because the
        /// timer belongs to it.
        /// </summary>
        private void CancelHandleSystemDisplaySettingsChangeEvent()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(CancelHandleSystemDisplaySettingsChangeEvent));
                return;
            }
            if (_displaysettingsChangeRequest != null)
            {
                Log.Info("system", "CancelHandleSystemDisplaySettingsChangeEvent");
                _displaysettingsChangeRequest.Stop();
                _displaysettingsChangeRequest = null;
            }
        }        

		private void UpdateSelectedVideoSources() {
			Log.Info("video", "UpdateSelectedVideoSources");
			var activeDisplayList = DisplayManager.ActiveDisplays;
			var selectedMonitorPath = string.Empty;
			var isExtendedSelected = false;
			// The ref arguments come back holding the selected monitor's path and whether the
			// extended entry is selected, so the rebuild can restore that choice.
			GetSelectedVideoSource(activeDisplayList, ref selectedMonitorPath, ref isExtendedSelected);
			Log.Info("video", "UpdateSelectedVideoSources, selected monitor path: {0}, isExtendedSelected: {1}",selectedMonitorPath, isExtendedSelected);
            this.UpdateVidoeSources(activeDisplayList, selectedMonitorPath, isExtendedSelected);            
		}

        /// <summary>
        /// Rebuilds the list from scratch. Each system screen is paired with the active display of
        /// the same device name, and duplicates and extended displays are skipped.
        /// </summary>
        private void UpdateVidoeSources(IList<ActiveDisplay> activeDisplayList, string selectedMonitorPath, bool isExtendedSelected) {
            Log.Info("video", "UpdateVidoeSources  is-extended= {1}  path= {0}", selectedMonitorPath, isExtendedSelected);
            this.ResetVideoSources();
            foreach (var screen in Screen.AllScreens) {
                foreach (var activeDisplay in activeDisplayList) {
                    // check if monitor matches screen
                    if (screen.DeviceName != activeDisplay.SourceDisplayName) {
                        continue;
                    }
                    // check for duplicate monitor
                    if (VideoSources.Any(vs => vs.DeviceName == activeDisplay.SourceDisplayName)) {
                        continue;
                    }

                    // check if monitor is extended monitor and skip
                    if (activeDisplay.IsExtendedDisplay) {
                        Log.Info("video", "UpdateVidoeSources: Display is extended, name: {0}", activeDisplay.SourceDisplayName);
                        continue;
                    }
                    // create video source and handle selection
                    var videoSource = new VideoSourceViewModel(screen, activeDisplay.MonitorPath);
                    videoSource.IsSelectedChanged += OnVideoSourceIsSelectedChanged;
                    VideoSources.Add(videoSource);

                    // find selected video source, set selected source or fall back to the primary
                    if (!isExtendedSelected) {
                        if (!string.IsNullOrEmpty(selectedMonitorPath) &&
                                activeDisplay.MonitorPath == selectedMonitorPath) {
                            this.SelectedVideoSource = videoSource;
                            // Leaving the inner loop only skips this screen's remaining active
                            // displays, which the duplicate check would reject anyway.
                            break;
                        }

                        if (string.IsNullOrEmpty(selectedMonitorPath) && videoSource.IsPrimary) {
                            this.SelectedVideoSource = videoSource;
                            break;
                        }
                    }
                }
            }
            // The extended entry is added after all physical sources, subject to the limit in
            // AddExtendedDisplay.
            AddExtendedDisplay();

             // A previously selected extended entry is re-selected with its Display taken from the
             // current extended display. If the entry could not be added, the primary screen is
             // selected instead.
             if (isExtendedSelected) {
                  var extSource = VideoSources.FirstOrDefault(v => v.IsExtended);
                  if (extSource != null) {
                      extSource.Display = VideoSourceViewModel.ExtractDisplay(DisplayManager.ExtendedDisplay.DisplayName);
                      this.SelectedVideoSource = extSource;
                  }
                  else {
                      var primary = VideoSources.FirstOrDefault(v => v.IsPrimary);
                      if (primary != null) {
                          this.SelectedVideoSource = primary;
                      }
                  }                
             }

            // Ids and SystemInfo are updated before the list is logged, so the log shows the new
            // numbering.
            this.RefreshVideoSources();
            this.PrintVideoSources();
            VideoSourcesView.Refresh();
        }
        #endregion
    }
}
