/*
 * Rebuilds the list of video sources the shell offers and keeps the selection consistent across
 * rebuilds. UpdateVideoSources clears the list and may add a screenless virtual placeholder. It
 * then matches Windows screens against the active display list to add physical and virtual
 * sources, appends an extended-desktop entry, and restores the earlier choice or a fallback.
 * Finally it renumbers the sources and publishes them to SystemInfo. GetSelectedVideoSource reads
 * the current selection into the path and extended flag that UpdateVideoSources takes. On the
 * dispatcher, a 0.25 second poll waits up to 45 seconds for the virtual display, then a 1 second
 * debounce starts playback.
 */
namespace zalbera.ViewModels {
    using Caliburn.Micro;
    using NAudio.CoreAudioApi.Interfaces;
    using Navigation;
    using Events;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using Caliburn.Micro.Toolkit.ComponentModel;
    using CSharp.Toolkit.Extensions;
    using ZalbeRa = Crestron.Zalbera.Presentation.Core;
    using Crestron.Zalbera.Service;
    using System.Drawing;
    using System.Windows.Threading;
    using zalbera.dialogs;
    using app.Settings;
    using Crestron.Zalbera.Common.Impl;
    using Crestron.Zalbera.Presentation.Core;
    using Crestron.Zalbera.Presentation.Core.Utilities;
    using Properties;
    using services;
    using services.properties;
    using utilities;
    using utilities.controls;
    using Screen = System.Windows.Forms.Screen;
    using Logger = Crestron.Zalbera.Common.Impl.Logger;

    public partial class ShellViewModel : ConductorEx<ScreenEx>,
        IMMNotificationClient,
        IHandle<INavigationEvent>,
        IHandle<ToastEvent>,
        IHandle<AudioDeviceEvent>,
        IHandle<ConnectionStatusEvent>,
        IHandle<SenderEvent>,
        IHandle<CanvasStatusEvent>,
        IHandle<SessionEvent>
    {
        #region VideoSources

        /// <summary>
        /// The selection arguments describe the state before the rebuild, because the list is
        /// cleared first. selectedMonitorPath is compared with each active display's MonitorPath,
        /// and setSelectedIfDefault is passed to every new view model.
        /// </summary>
        void UpdateVideoSources(IList<ExtendedDisplayMgr.ActiveDisplay> activeDisplayList, string selectedMonitorPath, bool isExtendedSelected, bool setSelectedIfDefault = false)
        {
            Logger.Log.Info("video", string.Format("{0} is-extended= {1}  path= {2}", "UpdateVideoSources", isExtendedSelected, selectedMonitorPath));   
            
            // The return value records whether the virtual source was the selected one before the
            // clear, so that choice survives the rebuild.
            bool virtSelected = ResetVideoSources();

            // When virtual display is supported, this adds a placeholder with no screen. True
            // means it became the selection, which later stops physical displays from taking it.
            var crestronVirtualSelected = AddVirtualVideoSourceIfNecessary(virtSelected, setSelectedIfDefault);

            //
            // Grab all the devices that this device knows about...
            //
            var devices = Screen.AllScreens;
            // The outer loop is over screens and the inner loop over active displays. A screen
            // only yields a source when its DeviceName equals a display's SourceDisplayName. Each
            // break below ends the inner loop and moves on to the next screen.
            foreach (Screen device in devices)
            {
                foreach (var ds in activeDisplayList)
                {
                    if (device.DeviceName != ds.SourceDisplayName)
                    {
                        // Not important to this device.
                        continue;
                    }

                    // if the device matches and the source doesn't already exist...
                    if( VideoSources.Any( vs => vs.DeviceName == ds.SourceDisplayName ) )
                    {
                        // No dupes!
                        break;
                    }

                    // Extended displays are not added here; AddExtendedDisplay supplies a single
                    // extended entry after the loop.
                    if (ds.IsExtendedDisplay)
                    {
                        Logger.Log.Info("video", "UpdateVideoSources: Display is extended, name: " + ds.SourceDisplayName);
                        continue;
                    }

                    if (ExtendedDisplayMgr.IsCrestronVirtualDisplay(ds))
                    {
                        if (this.IsVirtualDisplaySupported)
                        {
                            Logger.Log.Info("video", "UpdateVideoSources Crestron Virtual Display is now plugged.");

                            // The placeholder added at the start is replaced by a source bound to
                            // the real screen and monitor path. Clearing the flag in finally means
                            // an exception during removal cannot leave it stuck true.
                            try
                            {
                                _crestronVirtualUpdateInProgress = true;
                                RemoveCrestronVirtualVideoSource();
                            }
                            finally
                            {
                                _crestronVirtualUpdateInProgress = false;
                            }

                            var virtSource = new VideoSourceViewModel(device, ds.MonitorPath, setSelectedIfDefault)
                            {
                                IsCrestronVirtualDisplay = true,
                                DisplayName = ExtendedDisplayMgr.CR_DISPLAY_NAME,
                                SourceName = ExtendedDisplayMgr.CR_DISPLAY_NAME,
                                IsSelected = crestronVirtualSelected,
                                CrestronVirtualReady = true
                            };

                            virtSource.IsSelectedChanged += OnVideoSourceIsSelectedChanged;
                            VideoSources.Add(virtSource);

                            if (crestronVirtualSelected)
                            {
                                this.SelectedVideoSource = virtSource;
                            }

                            // The polling timer in MonitorForVirtualDisplayPlugged reads this flag
                            // to end its wait.
                            _virtDisplayPlugged = true;

                            if (crestronVirtualSelected)
                            {
                                Logger.Log.Info("video", "UpdateVideoSources: Virtual Display is selected");

                                break; // bail. We have found the crestron virtual display.
                            }

                            Logger.Log.Info("video", "UpdateVideoSources: Virtual Display was not selected");

                            continue; // keep going. scroll though the remaining devices looking for a select device other than CR VIRTUAL.
                        }

                        // Only an explicit false skips the device. The nullable flag is reset to
                        // null at the end of every update, so a null or true value lets the
                        // display fall through and be added as an ordinary source.
                        if (!this.IsVirtualDisplaySupported && _virtDisplayPlugged && _updateVideoSourcesDeferredPerSettingOnOff == false)
                        {
                            // if the user turns off crestron virtual display after it has been plugged in. we don't want traditional
                            // physical display driver backed virtual displays queueing as Crestron Virtual Displays should. So in that
                            // case, if the path, etc fails to match later on in this procedure, we don't want to add it.
                            continue; // step over this device...
                        }
                    }

                    // Ordinary sources are always added. Selection is only considered when neither
                    // the extended nor the virtual source was chosen earlier.
                    var videoSource = new VideoSourceViewModel(device, ds.MonitorPath, setSelectedIfDefault);
                    videoSource.IsSelectedChanged += OnVideoSourceIsSelectedChanged;
                    VideoSources.Add(videoSource);

                    if (!isExtendedSelected && !crestronVirtualSelected)
                    {
                        // if the MonitorPath matches the selected MonitorDevicePath, set this device as the selected one...
                        if (!string.IsNullOrEmpty(selectedMonitorPath) && ds.MonitorPath == selectedMonitorPath &&
                            !_playVirtualDisplayDeferredUntilPlugged)
                        {
                            SelectedVideoSource = videoSource;
                        }
                        else
                        {
                            // With no stored path, the primary screen becomes the default. While
                            // playback of the virtual display is deferred until it is plugged,
                            // neither rule picks a physical screen, so the virtual source can be
                            // chosen later.
                            if (string.IsNullOrEmpty(selectedMonitorPath) && videoSource.IsPrimary &&
                                !_playVirtualDisplayDeferredUntilPlugged)
                            {
                                SelectedVideoSource = videoSource;
                            }
                        }

                        // This break ends the inner loop whether or not the source was selected;
                        // during deferral the loop goes on through the remaining active displays.
                        if (!_playVirtualDisplayDeferredUntilPlugged)
                        {
                            break;
                        }
                    }                    
                }
            }

            // Runs after all screens are added because its limit is checked against the current
            // source count.
            AddExtendedDisplay();
            
            if (isExtendedSelected)
            {
                var source = VideoSources.FirstOrDefault(v => v.IsExtended);

                if (source != null)
                {
                    // Force update device name...
                    source.Display = VideoSourceViewModel.ExtractDisplay(DisplayManager.ExtendedDisplay.DisplayName);

                    SelectedVideoSource = source;
                }
                else
                {
                    // Extended mode was requested, but there is no extended source; fall back to the primary display.
                    var primarySource = VideoSources.FirstOrDefault(v => v.IsPrimary); 

                    if (primarySource != null)
                    {
                        SelectedVideoSource = primarySource;
                    }
                }
            }

            // Covers every path that left nothing selected, such as a stored path that no longer
            // matches any active display.
            if (SelectedVideoSource == null)
            {
                Logger.Log.Warn("video", "UpdateVideoSources: No display was selected. Setting to the next available...");
                SetSelectedDisplayToAvailable();
            }

            // Ids are assigned in view order here, before the snapshot is logged, so the log shows
            // the same Ids as the view.
            RefreshVideoSources();

            this.PrintVideoSources();
            VideoSourcesView.Refresh();

            // Clears the one-shot flag consulted at the virtual-display skip above, so it affects
            // only this one update.
            _updateVideoSourcesDeferredPerSettingOnOff = null;
        }

        /// <summary>
        /// Polls every 0.25 seconds until UpdateVideoSources sets _virtDisplayPlugged. After 45
        /// seconds it gives up with a toast and a source rebuild.
        /// </summary>
        private void MonitorForVirtualDisplayPlugged()
        {
            lock(_virtualPluggedMonitoringLockObject)
            {
                _virtualPluggedMonitoringInProgress = true;

                // A call from another thread is re-posted to the dispatcher and returns at once,
                // releasing the lock. The timer is only created and touched on the dispatcher
                // thread, where its ticks also run.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(this.MonitorForVirtualDisplayPlugged));
                    return;
                }

                // The stopwatch starts only when a new poll begins. Repeated calls during a poll
                // restart the 0.25 second interval but do not extend the 45 second limit.
                if (_virtualDisplaySetupTimer == null)
                {
                    _virtualDisplaySetupStopwatch = new Stopwatch();
                    _virtualDisplaySetupStopwatch.Start();

                    _virtualDisplaySetupTimer = new DispatcherTimer(TimeSpan.FromSeconds(.25), DispatcherPriority.Background, (s, a) =>
                    {
                        // Stopping first makes each tick run once, and the handler restarts the
                        // timer only while it keeps polling. At 0.25 seconds per tick, the timeout
                        // allows roughly 180 checks.
                        _virtualDisplaySetupTimer.Stop();

                        if (_virtDisplayPlugged)
                        {
                            // Nulling the field lets the next call start a fresh stopwatch and
                            // timer.
                            _virtualDisplaySetupTimer = null;

                            if (_playVirtualDisplayDeferredUntilPlugged)
                            {
                                Logger.Log.Info("video",
                                    "MonitorForVirtualDisplayPlugged: Virtual Display is now plugged. Calling PlaySenderDelayed ...");
                                PlaySenderDelayed();
                            }
                            else
                            {
                                Logger.Log.Info("video",
                                    "MonitorForVirtualDisplayPlugged: Virtual Display is now plugged.");
                            }

                            return;
                        }

                        if (_virtualDisplaySetupStopwatch.Elapsed > TimeSpan.FromSeconds(45))
                        {
                            _virtualDisplaySetupTimer = null;
                            // timed out.
                            this.Toast.Add("toast.update", Resources.AM22_Virtual_Display_Error);

                            UpdateVideoSources(false);

                            return;
                        }

                        _virtualDisplaySetupTimer.Start();
                    }, Dispatcher);
                }

                // reset timer if it is already there...
                _virtualDisplaySetupTimer.Stop();
                _virtualDisplaySetupTimer.Start();
            }
        }

        /// <summary>
        /// Each call restarts a one-second timer, so several calls within a second lead to a single
        /// PlaySender one second after the last call. For example, calls at 0.0s and 0.6s start
        /// playback at about 1.6s.
        /// </summary>
        private void PlaySenderDelayed()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.PlaySenderDelayed));
                return;
            }

            if (_setSenderVideoSourceAndPlayDelayedTimer == null)
            {
                _setSenderVideoSourceAndPlayDelayedTimer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                    DispatcherPriority.Background, (s, a) =>
                    {
                        _setSenderVideoSourceAndPlayDelayedTimer.Stop();
                        _setSenderVideoSourceAndPlayDelayedTimer = null;
                        Logger.Log.Info("video",
                            "PlaySenderDelayed: Playing Crestron Virtual Display after a delay after it was plugged..");
                        // This flag is raised only from this tick, after the virtual display was
                        // reported plugged and the delay has passed.
                        _playVirtualDisplayNowIfApplicable = true;

                        PlaySender(_sender);
                    }, Dispatcher);
            }
            // Debounce...
            _setSenderVideoSourceAndPlayDelayedTimer.Stop();
            _setSenderVideoSourceAndPlayDelayedTimer.Start();
        }

        /// <summary>
        /// Returns whether the removed virtual source was selected, or false when none exists.
        /// SingleOrDefault throws InvalidOperationException if more than one virtual source is in
        /// the list, so at most one may exist. The handler is detached so the removed model no
        /// longer changes the selection.
        /// </summary>
        private bool RemoveCrestronVirtualVideoSource()
        {
            bool crestronVirtualSelected = false;

            var currentVirtSource = VideoSources.SingleOrDefault(src => src.IsCrestronVirtualDisplay);
            if (currentVirtSource != null)
            {
                crestronVirtualSelected = currentVirtSource.IsSelected;
                this.VideoSources.Remove(currentVirtSource);
                currentVirtSource.IsSelectedChanged -= OnVideoSourceIsSelectedChanged;
            }

            return crestronVirtualSelected;
        }

        /// <summary>
        /// The list is copied on the calling thread so the worker never enumerates the live
        /// collection while it changes. The logging itself runs on the thread pool.
        /// </summary>
        void PrintVideoSources()
        {
            var vsources = VideoSources.ToList();

            ThreadPool.QueueUserWorkItem(o => PrintVideoSources((IReadOnlyCollection<VideoSourceViewModel>)o),
                vsources);
        }

        /// <summary>
        /// Every exception is caught and logged here, because an unhandled exception on a thread
        /// pool thread ends the process.
        /// </summary>
        static void PrintVideoSources(IReadOnlyCollection<VideoSourceViewModel> sources)
        {
            try
            {
                Logger.Log.Highlight("video", "video.source.print");

                var screens = Screen.AllScreens;
                var powerDisplayDevices = DisplayManager.DisplayDevices();
                foreach (var device in powerDisplayDevices)
                {
                    Logger.Log.Highlight("video", "video.source.device  {0}", device.ToString());
                }

                var comparer = new ComparerMethod<VideoSourceViewModel>() { Comparer = SortVideoSources };
                // These fresh models are built from the screens and are only logged when the live
                // list is empty.
                var videoSources = screens.Select(x => new VideoSourceViewModel(x)).ToList();
                videoSources.Sort(comparer);

                Logger.Log.Info("video", "Video Source count: {0}", sources.Count);

                if (sources.Count <= 0)
                {
                    foreach (var s in videoSources.Each())
                    {
                        var source = s.Value;
                        // Ids 1..n go to these temporary models in sorted order; the live models
                        // keep their own Ids.
                        source.Id = s.Index + 1;

                        if (videoSources.Any(src => src.DeviceName == source.DeviceName))
                        {
                            Logger.Log.Info("video", "video.source  {0}", source.ToString());
                        }
                    }

                    return;
                }

                var videoSourceList = sources.Select(s => s).ToList();
                    videoSourceList.Sort(comparer);
                    foreach (var s in videoSourceList.Each())
                    {
                        var source = s.Value;
                        // These are the live view models, so their Id stays the one that
                        // RefreshVideoSources gave them from the view order.
                        Logger.Log.Info("video", "video.source  {0}", source.ToString());
                    }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("video", string.Format("{0}  EXCEPTION  {1}",
                    "video.source.print", ex));
            }
        }

        /// <summary>
        /// The virtual source goes last, the primary first, and the extended entry after the
        /// remaining displays. Other displays sort by left edge, then top edge. The lhs checks run
        /// before the rhs checks, so a virtual lhs sorts after even a primary rhs.
        /// </summary>
        static int SortVideoSources(VideoSourceViewModel lhs, VideoSourceViewModel rhs)
        {
            if (lhs.IsCrestronVirtualDisplay)
            {
                return 1;
            }
            if (rhs.IsCrestronVirtualDisplay)
            {
                return -1;
            }

            if (lhs.IsPrimary)
            {
                return -1;
            }
            if (rhs.IsPrimary)
            {
                return 1;
            }

            if (lhs.IsExtended)
            {
                return 1;
            }
            if (rhs.IsExtended)
            {
                return -1;
            }

            int result = SortVideoSourcesScalar(lhs.Bounds.Left, rhs.Bounds.Left);
            return result == 0 ? SortVideoSourcesScalar(lhs.Bounds.Top, rhs.Bounds.Top) : result;
        }

        /// <summary>
        /// Non-negative coordinates sort ascending and come before negative ones, and negative ones
        /// sort by nearness to zero. For example, lefts 1920, 0, -2560, -1280 sort as 0, 1920,
        /// -1280, -2560.
        /// </summary>
        static int SortVideoSourcesScalar(int lhs, int rhs)
        {
            if (lhs >= 0 && rhs >= 0)
            {
                if (lhs < rhs)
                {
                    return -1;
                }
                if (lhs > rhs)
                {
                    return 1;
                }
                return 0;
            }

            if (lhs >= 0)
            {
                return -1;
            }

            if (rhs >= 0)
            {
                return 1;
            }

            if (lhs > rhs)
            {
                return -1;
            }
            if (lhs < rhs)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The count includes the virtual source and every screen added so far. With
        /// MaxMonitorsSupported at 3, two sources get the extended entry and three do not.
        /// </summary>
        void AddExtendedDisplay()
        {
            int maxMonitorSupported = IoC.Get<app.Settings.Settings>().MaxMonitorsSupported;

            Logger.Log.Info("video",
                "AddExtendedDisplay, max monitors supported = {0} | Available {1}", maxMonitorSupported,
                VideoSources.Count);

            Logger.Log.Info("video",
                "AddExtendedDisplay, DisplayManager.SupportsExtendedDisplay = {0} ", DisplayManager.SupportsExtendedDisplay);

            if (DisplayManager.SupportsExtendedDisplay && VideoSources.Count < maxMonitorSupported)
            {
                Logger.Log.Info("video", "AddExtendedDisplay  extended desktop is supported");

                var extended = new ExtendedVideoSourceViewModel();
                extended.IsSelectedChanged += OnVideoSourceIsSelectedChanged;
                VideoSources.Add(extended);
            }
            else
            {
                Logger.Log.Info("video", "AddExtendedDisplay  extended desktop is NOT supported");
            }
        }

        /// <summary>
        /// Ids come from the view's order, not the collection's, so they follow any sort or filter
        /// the view applies; the first item gets 1.
        /// </summary>
        void RefreshVideoSources()
        {
            Logger.Log.Info("video", "RefreshVideoSources");

            // Refreshing first makes the order and count read below current.
            VideoSourcesView.Refresh();

            var sources = this.VideoSourcesView.Cast<VideoSourceViewModel>().ToList();
            foreach (var s in sources.Each())
            {
                var source = s.Value;
                var index = s.Index + 1;

                source.Id = index;
            }

            // The projection runs over the local list copy, so later changes to the collection do
            // not add or remove entries from it.
            SystemInfo.VideoSources = sources.Select(source => new SystemInfo.VideoSource
            {
                Name = source.SourceName,
                Device = source.DeviceName,
                Id = source.Id,
                Resolution = new System.Windows.Size(source.Bounds.Width, source.Bounds.Height),
                AspectRatio = source.AspectRatio,
                Dpi = source.Dpi,
                IsPrimary = source.IsPrimary,
                IsVirtual = source.IsVirtual
            });

            IsVideoSourcesSupported = VideoSourcesView.Count > 0;
        }

        /// <summary>
        /// Only selection is acted on. Deselection is ignored, which also covers any events raised
        /// when the loop below clears the other sources.
        /// </summary>
        void OnVideoSourceIsSelectedChanged(ItemViewModel model, bool isSelected)
        {
            var source = (VideoSourceViewModel)model;
            if (isSelected)
            {
                // The lookup is by reference first, then by matching Display, so a model not in
                // the list can still select its counterpart. If neither matches, nothing changes.
                var sourceModel = VideoSources.FirstOrDefault(x => x == source) ??
                                  VideoSources.FirstOrDefault(x => x.Display == source.Display);
                if (sourceModel == null)
                {
                    return;
                }

                foreach (var s in VideoSources.Where(x => x != sourceModel))
                {
                    s.IsSelected = false;
                }
                SelectedVideoSource = sourceModel;
            }
        }
        /// <summary>
        /// The selected source is skipped, so its state is left as it is.
        /// </summary>
        internal void UpdateVideoSourceDefaultStatus()
        {
            foreach (var s in VideoSources.Where(src => !src.IsSelected))
            {
                s.UpdateDefaultStatus();
            }
        }

        /// <summary>
        /// The placeholder has no screen and an empty monitor path; UpdateVideoSources replaces it
        /// once the real virtual display shows up among the active displays. Returns true only when
        /// this call made it the selection. Returns false when virtual display is unsupported or a
        /// virtual source already exists.
        /// </summary>
        bool AddVirtualVideoSourceIfNecessary(bool select = false, bool setSelectedIfDefault = false)
        {
            bool selected = false;
            if (IsVirtualDisplaySupported)
            {
                Logger.Log.Info("sender", "AddVirtualVideoSourceIfNecessary");

                var currentVirtSource = VideoSources.SingleOrDefault(src => src.IsCrestronVirtualDisplay);

                if (currentVirtSource != null)
                {
                    Logger.Log.Warn("view", "AddVirtualVideoSourceIfNecessary. Crestron Virtual Video Source Exists. Not adding a duplicate.");
                    return false;
                }

                currentVirtSource = new VideoSourceViewModel(null, string.Empty, select)
                {
                    DisplayName = ExtendedDisplayMgr.CR_DISPLAY_NAME,
                    SourceName = ExtendedDisplayMgr.CR_DISPLAY_NAME,
                    IsCrestronVirtualDisplay = true
                };

                // It becomes selected when asked to, when setSelectedIfDefault is set and the
                // model reports itself as default, or when the model starts out selected.
                if (select || (setSelectedIfDefault && currentVirtSource.IsDefault) || currentVirtSource.IsSelected)
                {
                    this.SelectedVideoSource = currentVirtSource;
                    selected = true;
                }
                currentVirtSource.IsSelectedChanged += OnVideoSourceIsSelectedChanged;

                VideoSources.Add(currentVirtSource);
            }

            return selected;
        }

        #region Clear Video sources...
        /// <summary>
        /// Handlers are detached before the clear so discarded models cannot change the selection
        /// later.
        /// </summary>
        bool ResetVideoSources()
        {
            Logger.Log.Info("video", "ResetVideoSources");

            foreach (var s in VideoSources)
            {
                s.IsSelectedChanged -= OnVideoSourceIsSelectedChanged;
            }

            Logger.Log.Info("video", "ResetVideoSources -- Settings.EnableVirtualDisplay : {0} | IsVirtualDisplaySupportedInVersion: {1} | " +
                "IsVirtualDisplaySupportedByDevice: {2}", Settings.EnableVirtualDisplay, IsVirtualDisplaySupportedInVersion,
                IsVirtualDisplaySupportedByDevice);

            // SingleOrDefault throws if more than one selected virtual source exists. The answer
            // must be read before Clear, which is why it is returned.
            var currentVirtSource = VideoSources.SingleOrDefault(src => src.IsCrestronVirtualDisplay && src.IsSelected);
            Logger.Log.Info("video", string.Format("{0}. A display is selected and it is the Crestron Virtual Display: {1}", "ResetVideoSources", currentVirtSource != null));
            VideoSources.Clear();
            return currentVirtSource != null;
        }

        /// <summary>
        /// Only the first selected model is read. The ref arguments stay unchanged when nothing is
        /// selected, and also when the selected path is not among the active displays, so a display
        /// that has gone away is not reselected by path. When an extended source is selected, only
        /// the flag is set.
        /// </summary>
        void GetSelectedVideoSource(IEnumerable<ExtendedDisplayMgr.ActiveDisplay> activeDisplayList, ref string selectedMonitorPath, ref bool isExtendedSelected)
        {
            if (VideoSources.Count > 0) {
                foreach (var model in VideoSources) {
                    if (model.IsSelected) {
                        // if the selected device is currently extended...
                        if (model.IsExtended) {
                            Logger.Log.Info("video", "GetSelectedVideoSource: extended display selected");
                            isExtendedSelected = true;
                            break;
                        }

                        if(!activeDisplayList.Any( ac => ac.MonitorPath == model.MonitorDevicePath ))
                        {
                            break;
                        }
                        selectedMonitorPath = model.MonitorDevicePath;

                        Logger.Log.Info("video", "GetSelectedVideoSource: selected display path: {0}", selectedMonitorPath);
                        break;
                    }
                }
            }
        }
#endregion

        #endregion
    }
}
