/*
 * Keeps the app in step with the default audio playback device, resolves a display name for the
 * signed-in user, starts the sender service and runs the startup options, and queries receiver
 * endpoints. Audio callbacks for a new default render device hand ReacquireDefaultAudioDevice to
 * Queue. That method swaps _masterAudioDevice, moves the volume-notification handler from the old
 * device to the new one, and may queue a re-mute. CreateSender starts asynchronous initialization,
 * and its completion callback stores _sender, wires the sender events, syncs volume, mute, video
 * and logging, then calls RunStartupOptions. QueryEndpoint later uses the stored _sender.
 * IsInitializing is cleared on every exit from initialization: a synchronous exception, success or
 * failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using zalbera.app.configs;
using zalbera.dialogs;
using zalbera.services;
using zalbera.services.definitions;
using zalbera.services.properties;
using zalbera.utilities;
using zalbera.utilities.controls.buttons;
using zalbera.utilities.wmi;
using zalbera.ViewModels;
using Caliburn.Micro;
using Caliburn.Micro.Toolkit.ComponentModel;
using CSharp.Toolkit.Logging;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Timer = System.Timers.Timer;

namespace zalbera
{
	public partial class AppViewModel : ScreenEx, IMMNotificationClient
	{
        /// <summary>
        /// Clamps the requested level into the bands the volume control accepts. A level at or
        /// above VolumeControlMaxLevel becomes the maximum, and anything below 0.50 snaps to 0. For
        /// example 0.3 and -2 both become 0, while 0.5 is kept as given because it is not below
        /// 0.50.
        /// </summary>
        private void SetVolume(double level)
        {
            if(level >= VolumeControlMaxLevel)
            {
                VolumeControlLevel = VolumeControlMaxLevel;
                return;
            }

            if(level < 0.50)
            {
                VolumeControlLevel = 0;
                return;
            }
            
            VolumeControlLevel = level;
        }

        //--------------------------------------------------------------
        // Audio Device Context
        //--------------------------------------------------------------
        public void OnDeviceStateChanged(string id, DeviceState state)
        {
            // A state change is only logged; only a change of default device makes the app switch
            // its master device.
            Log.Info("audio", "OnDeviceStateChanged  id= {0}  state= {1}", id, state);
        }

        public void OnDeviceAdded(string id)
        {
            Log.Info("audio", "OnDeviceAdded  id= {0}", id);
            // Adding or removing a device only refreshes the logged source list;
            // _masterAudioDevice is left as it is.
            PrintAudioSources();
        }

        public void OnDeviceRemoved(string id)
        {
            Log.Info("audio", "OnDeviceRemoved  id= {0}", id);
            PrintAudioSources();
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string id)
        {
            Log.Info("audio", "OnDefaultDeviceChanged  flow= {0}  role= {1}  id= {2}", flow, role, id);
            // Only the multimedia render default matters, because that is the endpoint
            // AcquireDefaultAudioDevice fetches; capture, console and communications changes are
            // ignored.
            if(flow != DataFlow.Render || role != Role.Multimedia)
                return;
            // The switch is queued rather than run here; the method itself notes it runs
            // marshalled onto the UI thread.
            Queue(new System.Action(ReacquireDefaultAudioDevice));
        }

        /// <summary>
        /// Returns null when there is no enumerator or when fetching the endpoint throws, for
        /// example when no playback device exists. A returned device already has the volume handler
        /// attached, so the caller must later pass it to Unregister.
        /// </summary>
        private MMDevice AcquireDefaultAudioDevice(MMDeviceEnumerator devices)
        {
            try
            {
                if (devices == null)
                    return null;
                var device = devices.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                Register(device);
                return device;
            }
            catch (Exception e)
            {
                Log.Error("audio", "AcquireDefaultAudioDevice  EXCEPTION  {0}", e);
            }
            return null;
        }

        private void ReacquireDefaultAudioDevice()
        {
            // This marshalled onto the UI thread
            try
            {
                // The field is read once into a local so that the null check and later use see the
                // same enumerator.
                var devices = _audioDeviceEnumerator;
                if (devices == null)
                    return;

                // The field is cleared before the old device is unregistered, so a queued
                // MuteDefaultAudioDevice that runs meanwhile finds null and does nothing. The old
                // id is captured first so the log can show the transition.
                var master = _masterAudioDevice;
                _masterAudioDevice = null;
                var oid = master != null ? master.ID : "<UNKNOWN>";
                Unregister(master);

                // If acquisition fails, the field ends up null, the log shows <UNKNOWN> as the new
                // id, and later mute calls return early.
                master = AcquireDefaultAudioDevice(devices);
                var nid = master != null ? master.ID : "<UNKNOWN>";
                Log.Info("audio", "ReacquireDefaultAudioDevice  {0}  ==>  {1}", oid, nid);

                _masterAudioDevice = master;

                // An unselected mute toggle means audio is projected, so the new local device is
                // muted again and projection is re-enabled. This happens only while logged in.
                if (!MuteToggle.IsSelected && IsLoggedIn)
                {
                    Queue(new System.Action<bool>(MuteDefaultAudioDevice), true);
                    Queue(new System.Action<bool>(SetAudioProjection), true);
                }
            }
            catch (Exception e)
            {
                Log.Error("audio", "ReacquireDefaultAudioDevice  EXCEPTION  {0}", e);
            }
        }

        private void MuteDefaultAudioDevice(bool mute)
        {
            // Must be marshalled onto the UI context
            try
            {
                // Reads the field once; it can be null while a reacquire is running or after one
                // has failed.
                var device = _masterAudioDevice;
                if(device == null)
                    return;

                // Logs only a real change, but the mute value is written either way.
                if (device.AudioEndpointVolume.Mute != mute)
                    Log.Info("audio", "MuteDefaultAudioDevice  id= {0}  mute= {1}", device.ID, mute);

                device.AudioEndpointVolume.Mute = mute;
            }
            catch (Exception e)
            {
                Log.Error("audio", "MuteDefaultAudioDevice  EXCEPTION  {0}", e);
            }
        }

        /// <summary>
        /// Null is a no-op and every exception is swallowed. Each Register must be matched by an
        /// Unregister of the same device, or a replaced device keeps calling the handler.
        /// </summary>
        private void Register(MMDevice device)
        {
            try
            {
                if(device == null) return;
                device.AudioEndpointVolume.OnVolumeNotification += OnMasterAudioVolumeNotification;
            }
            catch
            {
            }
        }

        private void Unregister(MMDevice device)
        {
            try
            {
                if (device == null) return;
                device.AudioEndpointVolume.OnVolumeNotification -= OnMasterAudioVolumeNotification;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Part of IMMNotificationClient; property changes are deliberately ignored.
        /// </summary>
        public void OnPropertyValueChanged(string id, PropertyKey key)
        {
        }

        // synchronize UI audio volume mute toggle with volume notifications
        private void OnMasterAudioVolumeNotification(AudioVolumeNotificationData data)
        {
            // The notification can arrive off the UI thread, so OnMuteClicked is posted to the
            // Dispatcher. It fires only when the device reports unmuted while the toggle is
            // unselected.
            if (data.Muted == false && MuteToggle.IsSelected == false)
            {
                Dispatcher.BeginInvoke(new System.Action(OnMuteClicked));
            }
        }


        //--------------------------------------------------------------
        // Name resolution
        //--------------------------------------------------------------
        public string RetrieveUsername()
        {
            try
            {
                // Only a hash of the current name is logged, here and below, so the plain name
                // stays out of the log.
                Log.Warn("view", "username.retrieve  current= {0}", Username.Hash());

                // The two lookups run in parallel on the thread pool; each catches its own
                // exceptions and returns an empty string on failure.
                var tasks = new []
                {
                    Task.Run(new Func<string>(GetLoginProfileUsername)),
                    Task.Run(new Func<string>(GetPrincipalUserDisplayName)),
                };
                // Blocks the calling thread until the first lookup finishes, and uses its result
                // if it is not blank.
                var completed = Task.WhenAny(tasks).Result;
                if (completed.IsCompleted)
                {
                    if (!String.IsNullOrWhiteSpace(completed.Result))
                    {
                        return completed.Result;
                    }
                }
                
                // if the first one to complete was not useable
                // then try the next
                
                var task = tasks.First(x => x != completed);
                task.Wait();
                if (task.IsCompleted)
                {
                    if (!String.IsNullOrWhiteSpace(task.Result))
                    {
                        return task.Result;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("view", "username.retrieve  EXCEPTION  {0}", e);
            }

            // Reached when both lookups are blank or something threw; the OS account name is the
            // last resort.
            var name = Environment.UserName;
            Log.Warn("view", "username.retrieve  Environment.UserName= {0}", name.Hash());
            return Environment.UserName;
        }

        /// <summary>
        /// Returns the current principal's DisplayName, or an empty string when that name is blank
        /// or the lookup throws; the elapsed time is logged in both cases.
        /// </summary>
        private static string GetPrincipalUserDisplayName()
        {
            var sf = Stopwatch.GetTimestamp();
            try
            {
                var username = System.DirectoryServices.AccountManagement.UserPrincipal.Current.DisplayName;
                if (!String.IsNullOrWhiteSpace(username))
                {
                    Log.Info("view", "username.retrieve  UserPrincipal.Current.DisplayName= {0}  elapsed= {1}", username.Hash(), TimeSpan.FromTicks(Stopwatch.GetTimestamp() - sf));
                    return username;
                }
                Log.Error("view", "username.retrieve  UserPrincipal.Current.DisplayName= <EMPTY>  elapsed= {0}", TimeSpan.FromTicks(Stopwatch.GetTimestamp() - sf));
            }
            catch(Exception e)
            {
                Log.Error("view", "username.retrieve  UserPrincipal.Current  elapsed= {0}  EXCEPTION  {1}", TimeSpan.FromTicks(Stopwatch.GetTimestamp() - sf), e);
            }

            return String.Empty;
        }

        /// <summary>
        /// Takes the first WMI network login profile matching the computer system's user name and
        /// returns its Fullname, or an empty string.
        /// </summary>
        private static string GetLoginProfileUsername()
        {
            var sf = Stopwatch.GetTimestamp();
            try
            {
                var profile = WmiNetworkLoginProfile.Query(WmiComputerSystem.Username).FirstOrDefault();
                if (profile != null && !String.IsNullOrWhiteSpace(profile.Fullname))
                {
                    Log.Info("view", "username.retrieve  Win32_NetworkLoginProfile.Fullname= {0}  elapsed= {1}", profile.Fullname.Hash(), TimeSpan.FromTicks(Stopwatch.GetTimestamp() - sf));
                    return profile.Fullname;
                }
                Log.Error("view", "username.retrieve  Win32_NetworkLoginProfile.Fullname= <EMPTY>  elapsed= {0}", TimeSpan.FromTicks(Stopwatch.GetTimestamp() - sf));
            }
            catch(Exception e)
            {
                Log.Error("view", "username.retrieve  Win32_NetworkLoginProfile  elapsed= {0}  EXCEPTION  {1}", TimeSpan.FromTicks(Stopwatch.GetTimestamp() - sf), e);
            }
            return string.Empty;
        }


        //--------------------------------------------------------------
        // Sender Context
        //--------------------------------------------------------------
        private void CreateSender()
        {
            // Shows the creating-sender message and clears any earlier error before the attempt.
            InitializationMessage = zalbera.Properties.Resources.creating_sender;
            ErrorMessage = String.Empty;

            Log.Info("sender", "Create.Sender");
            // Initialize only starts the work; exactly one of the two callbacks finishes it later.
            // This catch sees only exceptions thrown synchronously.
            try
            {
                Log.Info("sender", "Initialize.Sender.STARTED");
                // initialize the sender (async operation)
                ZalbeRaService.Instance.Initialize(App.LibraryPath,
                    OnSenderInitializeComplete, OnSenderInitializeFailed);
            }
            catch (Exception e)
            {
                Log.Error("sender", "Create.Sender.EXCEPTION  {0}", e);
                // show the toast incase the Update service is disabled
                if (!IoC.Get<SettingsViewModel>().EnableUpdate)
                    Toast.Initialized = true;
                // Initialization is over on this path too; the toast flag is set because, per the
                // existing comment, the update service may not set it.
                IsInitializing = false;
            }
        }

        private void OnSenderInitializeComplete(ZalbeRaService sender)
        {
            try
            {
                Log.Info("sender", "Initialize.Sender.COMPLETE");


                // Logs every library the sender reports.
                foreach (var library in sender.Senders)
                {
                    Log.Header("sender", "LIBRARIES  {0}", library.Library);

                }
                
                // _sender is assigned only after a successful initialization, and
                // QueryEndpointTask depends on it. Login is enabled only from this point.
                _sender = sender;
                LoginToggle.IsEnabled = true;
                
                // Logging handlers run inline on whichever thread raises the event; usernames and
                // passcodes are logged as hashes.
                sender.UsernameChanged += (s,o,n) => Log.Info("sender", "UsernameChanged  {0}  ==>  {1}", o.Hash(), n.Hash());
                sender.PasscodeChanged += (s,o,n) => Log.Info("sender", "PasscodeChanged  {0}  ==>  {1}", o.Hash(), n.Hash());
                sender.EndpointChanged += (s,o,n) => Log.Info("sender", "EndpointChanged  {0}  ==>  {1}", o, n);

                sender.ServiceStatusChanged += (s, o, n) => Log.Info("sender", "ServiceStatusChanged  {0}  ==>  {1}", o, n);
                sender.ConnectionStatusChanged += (s, o, n) => Log.Info("sender", "ConnectionStatusChanged  {0}  ==>  {1}", o, n);
                sender.LoginStatusChanged += (s, o, n) => Log.Info("sender", "LoginStatusChanged  {0}  ==>  {1}", o, n);
                sender.StreamingStatusChanged += (s, o, n) => Log.Info("sender", "StreamingStatusChanged  {0}  ==>  {1}", o, n);


                sender.Loaded += (s) => Log.Info("sender", "Loaded");
                sender.Unloaded += (s) => Log.Info("sender", "Unloaded");

                // State-changing events are handed to Queue instead of being handled inline.
                sender.Connected += (s) => Queue(new System.Action<ZalbeRaService>(OnSenderConnected), s);
                sender.Disconnected += (s) => Queue(new System.Action<ZalbeRaService>(OnSenderDisconnected), s);

                sender.LoggedIn += (s) => Queue(new System.Action<ZalbeRaService>(OnSenderLoggedIn), s);
                sender.LoggedOut += (s) => Queue(new System.Action<ZalbeRaService>(OnSenderLoggedOut), s);

                sender.Playing += (s) => Queue(new System.Action<ZalbeRaService>(OnSenderStarted), s);
                sender.Paused += (s) => Queue(new System.Action<ZalbeRaService>(OnSenderPaused), s);
                sender.Stopped += (s) => Queue(new System.Action<ZalbeRaService>(OnSenderStopped), s);
                // Runs SelectScreenPosition inline, not queued. This event also has a logging
                // handler further down, and both run.
                sender.ScreenPositionChanged += (s,o,n) => SelectScreenPosition(n);
                
                
                sender.LatencyChanged += (s, o , n) => Log.Info("sender", "LatencyChanged  {0}  ==>  {1}", o, n);
                sender.ScreenLayoutChanged += (s, o, n) => Log.Info("sender", "ScreenLayoutChanged  {0}  ==>  {1}", o, n);
                // Boolean events carry only the new value, so the logged old value is its
                // negation.
                sender.IsScreenPositionSupportedChanged += (s, v) => Log.Info("sender", "IsScreenPositionSupportedChanged  {0}  ==>  {1}", !v, v);
                sender.ScreenPositionChanged += (s, o, n) => Log.Info("sender", "ScreenPositionChanged  {0}  ==>  {1}", o, n);
                sender.OccupiedScreenPositionChanged += (s, o, n) => Log.Info("sender", "OccupiedScreenPositionChanged  {0}  ==>  {1}", o, n);

                sender.VideoCodecChanged += (s, o, n) => Log.Info("sender", "VideoCodecChanged  {0}  ==>  {1}", o, n);
                sender.VideoMaxFpsChanged += (s, o, n) => Log.Info("sender", "VideoMaxFpsChanged  {0}  ==>  {1}", o, n);
                sender.VideoMaxResolutionChanged += (s, o, n) => Log.Info("sender", "VideoMaxResolutionChanged  {0}  ==>  {1}", o, n);
                sender.VideoMaxBitrateChanged += (s, o, n) => Log.Info("sender", "VideoMaxBitrateChanged  {0}  ==>  {1}", o, n);
                sender.VideoQualityChanged += (s, o, n) => Log.Info("sender", "VideoQualityChanged  {0}  ==>  {1}", o, n);
                sender.VideoSourceChanged += (s, o, n) => Log.Info("sender", "VideoSourceChanged  {0}  ==>  {1}", o, n);

                sender.IsAudioMutedChanged += (s, v) => Log.Info("sender", "IsAudioMutedChanged  {0}  ==>  {1}", !v, v);
                sender.IsAudioVolumeSupportedChanged += (s, v) => Log.Info("sender", "IsAudioVolumeSupportedChanged  {0}  ==>  {1}", !v, v);
                sender.AudioVolumeChanged += (s, o, n) => Log.Info("sender", "AudioVolumeChanged  {0}  ==>  {1}", o, n);

                sender.IsRemoteViewSupportedChanged += (s, v) => Log.Info("sender", "IsRemoteViewSupportedChanged  {0}  ==>  {1}", !v, v);
                sender.IsRemoteViewEnabledChanged += (s, v) => Log.Info("sender", "IsRemoteViewEnabledChanged  {0}  ==>  {1}", !v, v);
                
                // A change in the projection lock is queued together with the new lock value.
                sender.IsProjectLockedChanged += (s, v) => Queue(new System.Action<ZalbeRaService, bool>(OnSenderProjectionLockChanged), s, v);

                sender.ResponseTime += OnSenderResponseTime;

				// synchronize volume / audio mute
				SetSenderVolume(_volumeControlLevel);
                // The sender gets the stored volume, and audio projection follows the mute toggle:
                // projection is on when the toggle is unselected.
                SetAudioProjection(MuteToggle.IsSelected == false);

                // synchronize video source
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action<VideoSourceViewModel>)SetVideoSource, SelectedVideoSource);

                // synchronize logging
                SetSenderLogging(IoC.Get<SettingsViewModel>().Logging);

                // run initial startup options
                RunStartupOptions(sender);
            }
            catch (Exception e)
            {
                // Handlers attached before an exception stay attached, and RunStartupOptions may
                // not have run. The finally block still ends initialization.
                Log.Error("sender", "Initialize.Sender.COMPLETE.EXCEPTION  {0}", e);
            }
			
            finally
            {
                // show the toast incase the Update service is disabled
                if (!IoC.Get<SettingsViewModel>().EnableUpdate)
                    Toast.Initialized = true;

                IsInitializing = false;
            }
        }

        /// <summary>
        /// Failure leaves _sender unset and the login toggle disabled, so endpoint queries cannot
        /// run.
        /// </summary>
        private void OnSenderInitializeFailed(ZalbeRaService sender, ErrorCode code, string message)
        {
            // initialization failure; the interfaces are unusable
            Log.Info("sender", "Initialize.Sender.FAILED");
            
            // show the toast incase the Update service is disabled
            if (!IoC.Get<SettingsViewModel>().EnableUpdate)
                Toast.Initialized = true;

            IsInitializing = false;
            return;
        }

        //--------------------------------------------------------------
        // Startup Options
        //--------------------------------------------------------------
        private void RunStartupOptions(ZalbeRaService sender)
        {
            Log.Info("sender", "Startup-Options");
            var settings = IoC.Get<SettingsViewModel>();

            // Auto-discovery chooses DelayedSearch or NoSearch by default; the mode checks below
            // can override it.
            var showConnectDialog = settings.IsShowConnectDialogOnStartupEnabled;
            var option = settings.IsAutoDiscoveryEnabled
                ? DiscoverViewModel.Option.DelayedSearch
                : DiscoverViewModel.Option.NoSearch;
            var setupIpAddress = SettingsViewModel.GetSetupAppIpAddress();

            Log.Info("sender", "RunStartupOptions, Input = {0} ", ((App) Application.Current).Input);
            string input = ((App) Application.Current).Input;
            // Command-line input takes precedence; the saved InputPath is used only when none was
            // given.
            if(String.IsNullOrWhiteSpace(input))
                input = settings.InputPath;

            string path;
            string ipaddress;
            string code;
            string debug;
            string socket;
            GetUriPathAndCode(input, out path, out ipaddress, out code, out debug, out socket);

            var mode = SenderOpeningMode.None;
            // Modes are checked in priority order: setup IP address, then an IP address from the
            // input, then a valid input file path, then the connect dialog. Each of the first
            // three forces DelayedSearch even with auto-discovery off. For example, with discovery
            // disabled and a setup address present, the mode is SetupIpAddress and the search is
            // delayed.
            if (String.IsNullOrWhiteSpace(setupIpAddress) == false)
            {
                mode = SenderOpeningMode.SetupIpAddress;
                option = DiscoverViewModel.Option.DelayedSearch;
            }
            else if (String.IsNullOrWhiteSpace(ipaddress) == false)
            {
                mode = SenderOpeningMode.UriPath;
                option = DiscoverViewModel.Option.DelayedSearch;
            }
            else if (String.IsNullOrWhiteSpace(input) == false && Devices.ValidatePath(input))
            {
                mode = SenderOpeningMode.Inputfile;
                option = DiscoverViewModel.Option.DelayedSearch;
            }
            else if (showConnectDialog)
            {
                mode = SenderOpeningMode.ShowConnectDialog;
            }

            // The border window is created later on the dispatcher at Background priority, after
            // the current startup work.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new System.Action(() => { InitializePersistenBorderWindow(); }));

            

            // The discovery callback drops its first and last arguments and passes name, address
            // and the third value to OnPresent. Discovery starts before any mode action runs.
            _discoverService = new DiscoverViewModel(Dispatcher, sender, (d, n, a, e, c) => OnPresent(n, a, e), null);
            _discoverService.Start(settings.RoomListPath, option);

            switch (mode)
            {
                case SenderOpeningMode.Inputfile:
                    // setup command line params
                    OpenFile(input, showConnectDialog);
                    break;
                case SenderOpeningMode.UriPath:
                    // setup URI
                    OnPresent(ipaddress, ipaddress, code);
                    break;
                case SenderOpeningMode.SetupIpAddress:
                    // setup IP Address
                    OnPresent(setupIpAddress, setupIpAddress, String.Empty);
                    break;
                case SenderOpeningMode.ShowConnectDialog:
                    // setup options
                    Dispatcher.BeginInvoke(new System.Action(ShowConnectDialog), DispatcherPriority.ApplicationIdle);
                    break;
                case SenderOpeningMode.None:
                default:
                    break;
            }
        }


        private void InitializePersistenBorderWindow()
        {
            Log.Info("sender", "InitializePersistenBorderWindow");

            // persisten border window
            _persistentBorderWindow = new PersistentBorderWindow();
        }
        
        
        //--------------------------------------------------------------
        // Endpoint Queries
        //--------------------------------------------------------------
        public bool AllowConnection { get { return IsReady && IsConnectionInProgress == false; } }

        public bool IsConnectionInProgress
        {
            get { return _isConnectionInProgress; }
            // UpdateProperty receives OnIsConnectingChanged as the callback that raises
            // notifications and updates progress.
            set { UpdateProperty(ref _isConnectionInProgress, value, OnIsConnectingChanged); }
        }

        /// <summary>
        /// Raises change notifications for both properties, because AllowConnection is computed
        /// from this flag. It also refreshes the progress display and logs the transition.
        /// </summary>
        private void OnIsConnectingChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange("IsConnectionInProgress");
            NotifyOfPropertyChange(() => AllowConnection);
            UpdateShowProgress();
            Log.Info("sender", "endpoint.connection.in-progress  {0}  ==>  {1}", old, @new);
        }


        private void QueryEndpoint(string address, System.Action<string, IZalbeRaReceiverEndpoint> complete, System.Action<string, ErrorCode, string> failed)
        {
            // The query is queued; the address is passed back to both callbacks so the caller
            // knows which endpoint answered.
            Queue(new System.Action<string, System.Action<string, IZalbeRaReceiverEndpoint>, System.Action<string, ErrorCode, string>>(QueryEndpointTask), address, complete, failed);
        }

        private void QueryEndpointTask(string address, System.Action<string, IZalbeRaReceiverEndpoint> complete, System.Action<string, ErrorCode, string> failed)
        {
            // Set before anything else so AllowConnection turns false at once. This method clears
            // it only when an exception is thrown, so on the normal path it stays true after Query
            // returns.
            IsConnectionInProgress = true;
            
            try
            {
                // Everything open is closed and the connection status refreshed before the new
                // query starts.
                CloseAll();

                UpdateConnectionStatus(_sender);

                // The sender's callbacks are wrapped to drop the sender argument and prepend the
                // queried address.
                _sender.Query(address,
                    (s, e) => { complete(address,e); },
                    (s, c, m) => { failed(address,c,m); });
            }
            catch (Exception e)
            {
                // A synchronous failure never reaches the callbacks, so the in-progress flag is
                // reset here.
                IsConnectionInProgress = false;
                Log.Error("sender", "endpoint.query  EXCEPTION  {0}", e);
            }
        }

    }
}
