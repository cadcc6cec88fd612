/*
 * Starts a separate peripheral host process, connects to it over a duplex WCF client, and forwards
 * stream and device requests to it. Initialize kills stray host processes by name, launches the
 * executable found next to this assembly, waits one second, then builds the client around an
 * AVAdapter_CB callback object and watches for the process to exit. Host exit, a missed heartbeat
 * and host-reported errors all end in RestartPeripheralHost, which runs ForceCleanup and then
 * Initialize(true) on a background task. CheckWcfServiceIsAvailable gates the forwarding methods
 * using _wcfIsFaulted, _avChannel and _inRestartSequence. Only Initialize and PlugAvDrivers take
 * the semaphore, so the other calls can run at the same time as them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using CrestronStreamerClient =
    Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.CrestronStreamerClient;
using Logger = Crestron.Zalbera.Common.Impl.Logger.Logger2;

using StreamTypeEnum = Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.StreamType;

using PeripheralAudioFormat =
 Crestron.Zalbera.Common.Impl.Peripheral.messaging.data.PeripheralAudioFormat;
using PeripheralVideoFormat =
 Crestron.Zalbera.Common.Impl.Peripheral.messaging.data.PeripheralVideoFormat;
using WcfAudioFormat = Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.AudioInfo;
using WcfVideoFormat = Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer.VideoInfo;
using System.Threading.Tasks;
using ToastEventType = Crestron.Zalbera.Common.Interfaces.Peripheral.ToastEventType;

namespace Crestron.Zalbera.Peripheral.AVAdapter {
    /// <summary>
    /// Holds one host process, one callback object and one client at a time; ForceCleanup nulls all
    /// three and Initialize replaces them, so callers must go through IsInitialized or
    /// CheckWcfServiceIsAvailable rather than the fields.
    /// </summary>
    public class AVAdapter {
        /// <summary>
        /// Passed to the host in Connect; the local watchdog started in Connect uses 30000 ms,
        /// which is three of these intervals.
        /// </summary>
        private const int HBIntervalMS = 10000;
        
        private const string Tag = "AVA";

        /// <summary>
        /// Used both to find running processes by name and, with ".exe" appended, to build the path
        /// of the executable that Initialize starts.
        /// </summary>
        private const string _wfcProcessName = "Crestron.Zalbera.PeripheralHost";

        /// <summary>
        /// Recreated on every Initialize; it receives host callbacks and runs the heartbeat
        /// watchdog that calls back into HBFailed.
        /// </summary>
        AVAdapter_CB _cbProcessor = null;
        /// <summary>
        /// Null whenever the adapter is not initialized; every forwarding method relies on
        /// CheckWcfServiceIsAvailable to avoid calling through a null client.
        /// </summary>
        CrestronStreamerClient _avChannel = null;
        /// <summary>
        /// The launched host process; its Exited event triggers a restart until ForceCleanup
        /// unsubscribes it.
        /// </summary>
        Process _wfcstreamer = null;

        #region restart of host upon failures changes

        /// <summary>
        /// Count of one, so Initialize and PlugAvDrivers never overlap, and a restart's Initialize
        /// waits for any PlugAvDrivers call in progress.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Set by the channel's Faulted event, and cleared by Opened or by ForceCleanup; while
        /// true, all forwarding calls return false without touching the channel.
        /// </summary>
        private bool _wcfIsFaulted;
        
        /// <summary>
        /// Set under _inRestartLock so only one restart sequence runs; it also makes
        /// CheckWcfServiceIsAvailable refuse calls for the whole sequence, including the Initialize
        /// call inside it.
        /// </summary>
        private bool _inRestartSequence;
        private object _inRestartLock = new object();

        public delegate void ToastEventHandler(ToastEventType type);
        /// <summary>
        /// This event will be triggered when we are about to restart peripheral host.
        /// </summary>
        public event AVAdapter.ForcedPeripheralHostRestartHandler Event_ForcedPeripheralHostRestart_Start;
        public delegate void ForcedPeripheralHostRestartHandler();

        /// <summary>
        /// This event will be triggered once the current peripheral host process has been shut down,
        /// before a new one is started
        /// </summary>
        public event AVAdapter.ForcedPeripheralHostRestartHandler Event_ForcedPeripheralHostRestart_AttemptRelease;

        /// <summary>
        /// This event will be triggered when a restart of the peripheral host has finished, reporting whether
        /// it was successful
        /// </summary>
        public event AVAdapter.ForcedPeripheralHostRestartDoneHandler Event_ForcedPeripheralHostRestart_Stop;
        public delegate void ForcedPeripheralHostRestartDoneHandler(bool successful);

        #endregion

        #region status properties and events
        /// <summary>
        /// Set to true only at the end of the delayed channel setup in Initialize, and cleared by
        /// ForceCleanup or any failure on the way.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public event AVAdapter.ToastEventHandler ToastEvent;

        #endregion

        #region adapter interface functions

        /// <summary>
        /// Main initializer for AV Adapter -- start PeripheralHost process then register ourselves with the
        /// PeripheralHost to get callbacks. 
        /// When restarting, existing host processes are not stopped first.
        /// </summary>
        public async Task<bool> Initialize(bool restarting = false) {
            // Released in the finally block, so an exception anywhere below still frees the next
            // caller.
            await _semaphore.WaitAsync();
            try {
                Logger.Conferencing.Info(Tag, @"Initialize", "starting", "restarting", restarting);
                
                // attempt to check for presence of virtual driver, and report in logging our currently loaded instance
                CheckAndFlagIfVirtualDevicesLoaded();
                
                try {
                    if (!restarting) {
                        // look for processes with the same host name
                        Process[] process = Process.GetProcessesByName(
                            $"{_wfcProcessName}");

                        Logger.Conferencing.Info("AVA::Initialize", "Iterating host processe(es)");

                        // if we have a process with the same hostname
                        if (process.Length > 0) {
                            Logger.Conferencing.Warn(
                                "AVA::Initialize",
                                @"existing peripheral host process(es) exist, stopping",
                                "count", process.Length
                            );

                            // The counter is 1-based and indexes process[processCount - 1]; the
                            // logged "index" is therefore one higher than the array position, so
                            // with two processes the log shows indexes 1 and 2.
                            for (var processCount = 1; processCount <= process.Length; processCount++) {
                                try {
                                    process[processCount - 1].Kill();
                                }
                                catch (Exception ex) {
                                    Logger.Conferencing.Error(
                                        "AVA::Initialize",
                                        "exception stopping process",
                                        "index", processCount,
                                        "exception", ex.ToString()
                                    );
                                    // A process that cannot be killed still lets the loop and the
                                    // launch continue; the UI is only asked to show a toast and
                                    // restart.
                                    ToastEvent?.Invoke(ToastEventType.ToastAndRestart);
                                }
                                finally {
                                    Logger.Conferencing.Warn(
                                        "AVA::Initialize",
                                        $"attempted to stop process", "index",
                                        processCount
                                    );
                                }
                            }

                            Logger.Conferencing.Warn("AVA::Initialize", "Finished iterating host process(es)");
                        }
                    }

                    Logger.Conferencing.Info($"AVA::Initialize", @"PeripheralHost", "driver check", "success");

                    // The host executable is expected in the same folder as this assembly, not in
                    // the working directory.
                    var assemblyFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    if (assemblyFolder == null) throw new Exception("cant resolve path to wfc service.");
                    
                    var path = Path.Combine(assemblyFolder, $"{_wfcProcessName}.exe");
                    Logger.Conferencing.Info($"AVA::Initialize", "PeripheralHost", "path to host process:", path);

                    var processStartInfo = new ProcessStartInfo(path);
                    
                    // Replaces any earlier reference without disposing it; ForceCleanup is where
                    // the previous process is killed and disposed.
                    _wfcstreamer = new Process {StartInfo = processStartInfo};

                    if (!_wfcstreamer.Start())
                        throw new Exception("Unable to create WFC streaming service for " + path);

                    Logger.Conferencing.Info($"AVA::Initialize", "PeripheralHost", "host process", "started");
                }
                catch (Exception e) {
                    // we never got it going -- stop the process and release it
                    Logger.Conferencing.Error($"AVA::Initialize", null, "exception", e.ToString());
                    // On a launch failure the state is torn down here, and IsInitialized stays
                    // false for the caller to see.
                    ForceCleanup();
                    IsInitialized = false;
                }

                // Awaiting the ContinueWith task, not just the delay, means the channel setup
                // below has finished before IsInitialized is read and returned. The one-second
                // wait gives the new process time to start before the client is built.
                await Task.Delay(1000)
                    .ContinueWith(task => {
                        try {
                            Logger.Conferencing.Info($"AVA::Initialize", "PeripheralHost", "WFC init", "starting callback processor");
                            // A new callback object on each initialization, so its timeout flag
                            // and timer start fresh after every restart.
                            _cbProcessor = new AVAdapter_CB();

                            if (_cbProcessor == null) throw new Exception("Unable to create HB instance");

                            // Wraps the callback object so the host's calls arrive on
                            // _cbProcessor; the same context is what makes the client duplex.
                            var context = new InstanceContext(_cbProcessor);
                            Logger.Conferencing.Info($"AVA::Initialize", "PeripheralHost", "WFC init", "retrieved instance context");

                            _avChannel = new CrestronStreamerClient(context);
                            if (_avChannel == null) throw new Exception("Unable to create instance context");
                            
                            // Hooks the channel state events before any call is made, so a fault
                            // during the first call already updates _wcfIsFaulted.
                            RegisterWcfClientEvents(_avChannel);

                            // hard-coded set WCF timeouts (unlikely to experience a timeout prior to this, but dont want it to _never_ timeout in the future)
                            _avChannel.Endpoint.Binding.SendTimeout = TimeSpan.FromSeconds(30);
                            // Set right after the client is built and before the first call goes
                            // through it; the values are logged on the next line for diagnosis.
                            _avChannel.Endpoint.Binding.ReceiveTimeout = TimeSpan.FromSeconds(45);
                            Logger.Conferencing.Info($"AVA::Initialize", null, "SendTimeout", _avChannel.Endpoint.Binding.SendTimeout.ToString(), "ReceiveTimeout", _avChannel.Endpoint.Binding.ReceiveTimeout.ToString());

                            // Required for Process.Exited to fire at all; without it a crashed
                            // host would not trigger RestartPeripheralHost.
                            _wfcstreamer.EnableRaisingEvents = true;
                            _wfcstreamer.Exited += _wfcstreamer_Exited;
                            
                            // Reached only if every setup step above succeeded; any exception
                            // falls to the catch, which cleans up and leaves this false.
                            IsInitialized = true;
                            Logger.Conferencing.Info($"AVA::Initialize", "PeripheralHost", "WFC init", "finished");
                        }
                        catch (Exception e) {
                            Logger.Conferencing.Error($"AVA::Initialize", null, "exception", e.ToString());
                            ForceCleanup();
                            IsInitialized = false;
                        }
                    });

                // Reflects both stages: a launch failure and a channel setup failure each leave
                // this false.
                return IsInitialized;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Runs a WMI query over Win32_SystemDriver and returns true at the first driver whose Name
        /// contains "ZalberaDriverBus"; every non-empty name before the match is logged, and no
        /// drivers at all gives false.
        /// </summary>
        private bool CheckForDrivers() {
            Logger.Conferencing.Info("AVA::CheckForDrivers", "ENTRY");
            var driversfound = false;
            
            var query = new SelectQuery("Win32_SystemDriver");
            var queryResults = new ManagementObjectSearcher(query);

            var driverList = queryResults.Get();

            if (driverList.Count > 0) {
                foreach (var driver in driverList) {
                    var value = driver.GetPropertyValue("Name");
                    var driverName = value as string;
                    
                    if(!string.IsNullOrEmpty(driverName)) {
                        Logger.Conferencing.Info("AVA::CheckForDrivers", driverName);
                        // A substring match, so any driver name that merely contains the text also
                        // counts.
                        if (driverName.Contains("ZalberaDriverBus")) {
                            driversfound = true;
                            break;
                        }
                    }
                }
            }

            Logger.Conferencing.Info("AVA::CheckForDrivers", "EXIT");
            return driversfound;
        }

        /// <summary>
        /// Tell the WFC to start the virtual AV devices. Must be called before a stream starts.
        /// </summary>
        /// <param name="audioInfo">Audio device info.</param>
        /// <param name="videoInfo">Video device info.</param>
        public async Task<bool> PlugAvDrivers(PeripheralAudioFormat audioInfo, PeripheralVideoFormat videoInfo)
        {
            // Serialized with Initialize so drivers are never plugged against a half-built channel
            // during a restart.
            await _semaphore.WaitAsync();
            try
            {
                if (!CheckWcfServiceIsAvailable(nameof(PlugAvDrivers)))
                {
                    return false;
                }

                bool returnValue = false;

                try
                {
                    // The four branches only choose the log message; the call below runs in every
                    // case, including with both formats null.
                    if (audioInfo != null && videoInfo != null)
                    {
                        Logger.Conferencing.Info($"AVA::{nameof(this.PlugAvDrivers)}", $"Plugging drivers with the following formats: audio: {audioInfo}; video: {videoInfo}");
                    }
                    else if (audioInfo != null)
                    {
                        Logger.Conferencing.Warn($"AVA::{nameof(this.PlugAvDrivers)}", $"Plugging drivers with the following audio format only {audioInfo}. Video was not provided.");
                    }
                    else if (videoInfo != null)
                    {
                        Logger.Conferencing.Warn($"AVA::{nameof(this.PlugAvDrivers)}", $"Plugging drivers with the following video format only {videoInfo}. Audio was not provided.");
                    }
                    else
                    {
                        Logger.Conferencing.Warn($"AVA::{nameof(this.PlugAvDrivers)}", "Plugging speaker only");
                    }

                    // Each format is sent as a one-element array. A missing format becomes an
                    // array holding a single null rather than an empty array, so audio-only sends
                    // a video array of [null].
                    returnValue = _avChannel.PlugAvDrivers(
                        new WcfVideoFormat[] { videoInfo == null ? null : new WcfVideoFormat { FramesPerSecond = videoInfo.Fps, VHeight = videoInfo.Height, VWidth = videoInfo.Width } },
                        new WcfAudioFormat[] { audioInfo == null ? null : new WcfAudioFormat { ChannelCount = audioInfo.Channels, SampleFormat = audioInfo.Format, SampleRate = audioInfo.SampleRate } }
                    );
                }
                catch (Exception ex)
                {
                    // Any exception from the host call is logged and turned into a false result
                    // rather than thrown to the caller.
                    Logger.Conferencing.Error($"AVA::{nameof(this.PlugAvDrivers)}", $"Exception: {ex}");
                }

                Logger.Conferencing.Info($"AVA::{nameof(this.PlugAvDrivers)}", $"Drivers plugged: {returnValue}");
                return returnValue;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Shared gate for all host calls: returns false and logs the reason if the channel
        /// faulted, has been released, or a restart is running. Example: during
        /// RestartPeripheralHost, _inRestartSequence is true, so StartStream returns false even
        /// after Initialize has rebuilt the channel.
        /// </summary>
        private bool CheckWcfServiceIsAvailable(string callerName)
        {

            if (_wcfIsFaulted || _avChannel == null || _inRestartSequence)
            {
                Logger.Conferencing.Warn(
                    "AVA::" + callerName,
                    $"{nameof(CheckWcfServiceIsAvailable)}: The WCF service is not available. Faulted: {_wcfIsFaulted}; Channel is null: {_avChannel == null}; In restart sequence: {_inRestartSequence}"
                );

                return false;
            }

            return true;
        }

        /// <summary>
        /// Tell the WFC to stop the virtual AV devices.
        /// </summary>
        public bool UnplugAvDrivers() {
            var returnVal = false;
            
            // Does not take the semaphore, so it can run while Initialize or PlugAvDrivers holds
            // it.
            if (!CheckWcfServiceIsAvailable(nameof(UnplugAvDrivers)))
            {
                return false;
            }

            try {
                Logger.Conferencing.Info("AVA::UnplugAvDrivers", "Unplugging drivers");
                returnVal = _avChannel.UnplugAvDrivers();
            }
            catch (Exception e) {
                Logger.Conferencing.Error("AVA::UnplugAvDrivers", "Exception", e.ToString());
            }

            Logger.Conferencing.Info("AVA::UnplugAvDrivers", $"Drivers unplugged: {returnVal}");
            return returnVal;
        }

        /// <summary>
        /// Any host exit, including a crash, goes into the single-run restart sequence.
        /// ForceCleanup unsubscribes this handler before killing the process, so a deliberate stop
        /// does not restart it.
        /// </summary>
        private void _wfcstreamer_Exited(object sender, EventArgs e) {
            Logger.Conferencing.Warn("AVA::_wfcstreamer_Exited", "starting");
            RestartPeripheralHost(restart:true);
        }

        /// <summary>
        /// Tears down in a fixed order: stop the watchdog, optionally tell the host to disconnect
        /// both streams, detach and drop the client, then kill the process. Nothing happens unless
        /// a process exists and stopProcess is true, so with no host running the callback object
        /// and channel are left as they are.
        /// </summary>
        private void ForceCleanup(bool callDisconnect = true, bool stopProcess = true) {
            Logger.Conferencing.Info(
                $"AVA::ForceCleanup", null,
                "callDisconnect", callDisconnect,
                "stopProcess", stopProcess
            );

            // The non-short-circuit & still evaluates stopProcess, but the block is entered only
            // when both operands are true.
            if (_wfcstreamer != null & stopProcess) {
                if (_cbProcessor != null) {
                    Logger.Conferencing.Info("AVA::ForceCleanup", "stopping CB process");

                    try {
                        // Stopping the watchdog first keeps its timer from firing HBFailed while
                        // the host is being torn down.
                        _cbProcessor.Stop();
                    }
                    catch (Exception e) {
                        Logger.Conferencing.Error("AVA::ForceCleanup", "cb stop exception", "exception", e.ToString());
                    }

                    _cbProcessor = null;
                }

                if (_avChannel != null) {
                    Logger.Conferencing.Info("AVA::ForceCleanup", "stopping AV channel");

                    // Callers from restart and StopGStream pass false, skipping a call to a host
                    // that may already be dead and would only wait for the send timeout.
                    if (callDisconnect) {
                        try {
                            _avChannel.Disconnect((int) StreamTypeEnum.StreamTypeBoth);
                        }
                        catch (Exception e) {
                            Logger.Conferencing.Error("AVA::ForceCleanup", "av stop exception", "exception", e.ToString());
                        }
                    }

                    // Detaching the handlers keeps late Faulted or Closed events from the old
                    // channel from changing _wcfIsFaulted for the next one.
                    UnregisterWcfClientEvents(_avChannel);
                    _avChannel = null;
                }

                Logger.Conferencing.Info("AVA::ForceCleanup", "stopping gstreamer process");

                try {
                    // Removed before Kill so the deliberate exit does not start another restart.
                    _wfcstreamer.Exited -= _wfcstreamer_Exited;
                    _wfcstreamer.Kill();
                    // Waits at most five seconds; if the process has not exited by then, cleanup
                    // goes on anyway.
                    _wfcstreamer.WaitForExit(5000);
                    _wfcstreamer.Dispose();
                }
                catch (Exception e) {
                    Logger.Conferencing.Error("AVA::ForceCleanup", "gstreamer stop exception", "exception", e.ToString());
                }
                finally
                {
                    // Reset in finally so the next channel starts unflagged even if killing or
                    // disposing threw.
                    _wcfIsFaulted = false;
                }

                _wfcstreamer = null;
                IsInitialized = false;
            }
        }

        /// <summary>
        /// starts the audio/video stream
        /// </summary>
        public bool Connect(string rtspAddress, string certificate, int streamType, WcfVideoFormat[] videoInfos, WcfAudioFormat[] audioInfos, Common.Impl.Peripheral.WCRuntimeSettings settings) {
            Logger.Conferencing.Info($"AVA::Connect", null, "address", rtspAddress, "isInitialized", IsInitialized);
            var returnVal = false;

            // When not initialized the method returns false without attempting the call and
            // without logging "connect failed".
            if (IsInitialized) {
                try
                {
                    if (!CheckWcfServiceIsAvailable(nameof(Connect)))
                    {
                        return false;
                    }

                    // HBIntervalMS is handed to the host here; the local watchdog is only armed
                    // afterwards, on success.
                    returnVal = _avChannel.Connect(rtspAddress, certificate, HBIntervalMS, streamType, videoInfos, audioInfos, settings);
                }
                catch (Exception e) {
                    Logger.Conferencing.Warn($"AVA::Connect", "connect exception", "exception", e.ToString());
                }

                // if we successfully connected, start the heartbeat
                if (returnVal)
                {
                    try {
                        // 30000 ms is the local timeout, three heartbeat intervals of 10000 ms;
                        // the timer is armed now, so a host that never sends a heartbeat is still
                        // detected.
                        _cbProcessor.Start(30000, this);
                    }
                    catch (Exception e) {
                        Logger.Conferencing.Warn($"AVA::Connect", "HB initialization exception", "exception", e.ToString());
                        // The host may already be connected at this point, but the caller sees
                        // false because no watchdog is running.
                        returnVal = false;
                    }
                }
                else Logger.Conferencing.Error("AVA::Connect", "connect failed");
            }

            return returnVal;
        }

        /// <summary>
        /// starts the streaming of a particular type, either none, audio only, video only or both
        /// </summary>
        public bool StartStream(int type) {
            Logger.Conferencing.Info($"AVA::StartStream", null, "type", type, "isInitialized", IsInitialized);
            var returnVal = false;

            try
            {
                // The availability check runs before IsInitialized here, the reverse of Connect;
                // both must pass for the host to be called.
                if (!CheckWcfServiceIsAvailable(nameof(StartStream)))
                {
                    return false;
                }

                if (IsInitialized)
                    returnVal = _avChannel.StartStream(type);
                
            } catch (Exception e) {
                Logger.Conferencing.Warn($"AVA::StartStream", "exception", $"Is in restart sequence: {_inRestartSequence}", "exception", e.ToString());
            }

            return returnVal;
        }

        /// <summary>
        /// pauses the streaming of a particular type, either none/audio/video/both
        /// </summary>
        public bool StopStream(int type) {
            Logger.Conferencing.Info($"AVA::StopStream", null, "type", type, "isInitialized", IsInitialized);
            var returnVal = false;

            try
            {
                if (!CheckWcfServiceIsAvailable(nameof(StopStream)))
                {
                    return false;
                }

                // The host operation is named PauseStream; this method exposes it as StopStream.
                if (IsInitialized)
                    returnVal = _avChannel.PauseStream(type);
            }
            catch (Exception e)
            {
                Logger.Conferencing.Warn($"AVA::StopStream", "exception", "exception", e.ToString());
            }

            return returnVal;
        }

        /// <summary>
        /// Stops and nullifies the G-Streamer process
        /// </summary>
        public void StopGStream() {
            // Kills the host process without first sending it Disconnect; afterwards IsInitialized
            // is false and a new Initialize is needed.
            ForceCleanup(false);
        }

        /// <summary>
        /// disconnects both audio/video, and stops relevant processes for any given streamtype  
        /// </summary>
        public bool Disconnect(int type) {
            Logger.Conferencing.Info($"AVA::Disconnect", null,
                "type", type, "isInitialized", IsInitialized);

            var returnVal = false;
            
            try {
                if (IsInitialized) {
                    if (!CheckWcfServiceIsAvailable(nameof(Disconnect)))
                    {
                        return false;
                    }

                    // If the host call throws, the watchdog stop on the next line is skipped and
                    // the exception is logged below.
                    returnVal = _avChannel.Disconnect(type);
                    // Stops the heartbeat watchdog so the expected silence after disconnect is not
                    // reported as a failure.
                    _cbProcessor.Stop();
                }
            }
            catch (Exception e) {
                Logger.Conferencing.Warn("AVA::Disconnect", "exception", "exception", e.ToString());
            }

            return returnVal;
        }

        /// <summary>
        /// Makes the device (audio or video) referenced by the supplied 
        /// id the default audio/video device
        /// </summary>
        /// <param name="id">the id of the device</param>
        /// <returns>true on success, false otherwise</returns>
        public bool SetAsDefaultDevice(string id)
        {
            Logger.Conferencing.Info("AVA::SetAsDefaultDevice", "Entry", "id", id);

            if (!CheckWcfServiceIsAvailable(nameof(SetAsDefaultDevice)))
            {
                return false;
            }

            // Not wrapped in try/catch, so an exception from the host call reaches the caller
            // instead of becoming false.
            var retval = _avChannel.SetAsDefaultDevice(id);

            Logger.Conferencing.Info("AVA::SetAsDefaultDevice", "Exit", "id", id, "retval", retval);
            return retval;
        }
        #endregion

        /// <summary>
        /// HB failures are a direct indication the process is in bad shape, and should be restarted.
        /// </summary>
        public void HBFailed()
        {
            Logger.Conferencing.Error("AVA::HBFailed", "didnt get HeartBeat from peripheralhost");

            // A missed heartbeat is handled like a host report of ReportAndRestartWC, so it both
            // toasts and restarts.
            ProcessPHError(CrestronStreamer.ErrorReport.ErrorTypeEnum.ReportAndRestartWC);
        }

        public void ProcessPHError(CrestronStreamer.ErrorReport.ErrorTypeEnum type)
        {
            Logger.Conferencing.Info("AVA::ProcessPHError", null, "type", type);

            // Report only shows a toast; ReportAndRestartWC and Restart show a reconnect toast and
            // start a restart; any other value is only logged.
            switch (type)
            {
                case CrestronStreamer.ErrorReport.ErrorTypeEnum.Report:
                    ToastEvent?.Invoke(ToastEventType.ToastOnly);
                    break;
                case CrestronStreamer.ErrorReport.ErrorTypeEnum.ReportAndRestartWC:
                case CrestronStreamer.ErrorReport.ErrorTypeEnum.Restart:
                    ToastEvent?.Invoke(ToastEventType.ToastAndReconnect);
                    RestartPeripheralHost();
                    break;
            }
        }

        /// <summary>
        /// Returns at once and does the work on a thread-pool task; with restart false it releases
        /// the host and raises the events but does not start a new one. Exceptions are logged in
        /// the task, never thrown to the caller.
        /// </summary>
        public void RestartPeripheralHost(bool restart = true)
        {
            // The restart runs on a separate task, so that concurrent requests are synchronized
            // and the result of the restart is caught.

            Task.Run(async () => {
                // Test-and-set under the lock, so of several concurrent requests (exit event,
                // heartbeat failure, error report) only the first runs and the rest log and
                // return.
                lock (_inRestartLock) {
                    if (_inRestartSequence) {
                        Logger.Conferencing.Warn(
                            "AVA::RestartPeripheralHost", 
                            $"ignoring request, another is running");

                        return;
                    }
                    _inRestartSequence = true;

                    Logger.Conferencing.Warn(
                        "AVA::RestartPeripheralHost", "start", 
                        $"{nameof(_inRestartSequence)}", _inRestartSequence);
                }
                
                try {
                    Logger.Conferencing.Warn("AVA::RestartPeripheralHost", "starting", 
                        $"{nameof(restart)}", restart);

                    Event_ForcedPeripheralHostRestart_Start?.Invoke();

                    // Skips Disconnect, since the host is presumed broken, but still kills the
                    // process and drops the channel.
                    ForceCleanup(false);
                    Event_ForcedPeripheralHostRestart_AttemptRelease?.Invoke();

                    // Short-circuits: with restart false Initialize is never called and the Stop
                    // event reports false. Initialize(true) skips killing processes by name, since
                    // the old one was just released.
                    var isSuccessful = restart && await Initialize(true);

                    Event_ForcedPeripheralHostRestart_Stop?.Invoke(isSuccessful);
                }
                catch (Exception e) {
                
                    Logger.Conferencing.Error("AVA::RestartPeripheralHost",
                        null, "exception", e.ToString()
                    );
                }
                finally
                {
                    // Cleared outside the lock, and even after a failure, so a later request can
                    // start a new sequence.
                    _inRestartSequence = false;
                }
            });
        }
        
        /// <summary>
        /// Interrogate the system for loaded virtual devices and log any that are found. Virtual devices
        /// should never be loaded due to modern hardware supporting encoding.
        /// </summary>
        private void CheckAndFlagIfVirtualDevicesLoaded() {
            Logger.Conferencing.Info($"AVA::CheckAndFlagIfVirtualDevicesLoaded","Entry");
            
            try
            {
                // WQL LIKE with % wildcards matches any Plug and Play device whose DeviceID
                // contains both parts of the pattern in that order.
                var searcher =
                    new ManagementObjectSearcher(@"Select * from Win32_PnPEntity where DeviceID LIKE '%VID_CRESTRON%PID_ZALBERA_VIRTUAL%'");

                foreach (var queryObj in searcher.Get())
                {
                    // Every match is logged at error level with all its properties, because such
                    // devices are not expected to be present.
                    if(queryObj == null) continue;

                    var name = queryObj.GetPropertyValue("Name")?.ToString();
                    
                    Logger.Conferencing.Error($"AVA::CheckAndFlagIfVirtualDevicesLoaded",
                        $"CheckAndFlagIfVirtualDevicesLoaded -- Name : {name} ");

                    foreach (var prop in queryObj.Properties) {
                        Logger.Conferencing.Error($"AVA::CheckAndFlagIfVirtualDevicesLoaded", $"{prop.Name} : {prop.Value} ");
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a WMI problem never stops Initialize.
                Logger.Conferencing.Error($"AVA::CheckAndFlagIfVirtualDevicesLoaded",
                    "CheckAndFlagIfVirtualDevicesLoaded -- Exception: " + ex.ToString());
            }
            Logger.Conferencing.Info($"AVA::CheckAndFlagIfVirtualDevicesLoaded","Exit");
        }
        
        #region NetReliable messaging
        /// <summary>
        /// Registercs some built-in WCF-specific events which we can use to diagnose events relating to the WCF connection
        /// and its health (e.g. faults)
        /// </summary>
        /// <param name="client"></param>
        private void RegisterWcfClientEvents(CrestronStreamerClient client)
        {
            try
            {
                // A null client is ignored, and any exception while subscribing is swallowed, so
                // setup continues without diagnostics.
                if (client == null)
                    return;

                Logger.Conferencing.Warn($"{Tag}.{nameof(RegisterWcfClientEvents)}", "crestron.streamer.wcf.client.register");

                // All six channel events are subscribed; only Opened and Faulted change state, and
                // the others only log.
                client.InnerChannel.Opening += OnWcfClientOpening;
                client.InnerChannel.Opened += OnWcfClientOpened;
                client.InnerChannel.Closing += OnWcfClientClosing;
                client.InnerChannel.Closed += OnWcfClientClosed;
                client.InnerChannel.Faulted += OnWcfClientFaulted;
                client.InnerChannel.UnknownMessageReceived += OnWcfClientUnknownMessageReceived;
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Removes notification events from WCF client.
        /// </summary>
        /// <param name="client"></param>
        private void UnregisterWcfClientEvents(CrestronStreamerClient client)
        {
            try
            {
                if (client == null)
                    return;

                Logger.Conferencing.Warn($"{Tag}.{nameof(UnregisterWcfClientEvents)}", "crestron.streamer.wcf.client.unregister");

                // Must remove the same six handlers that RegisterWcfClientEvents added, so a
                // dropped client keeps no reference back to this adapter.
                client.InnerChannel.Opening -= OnWcfClientOpening;
                client.InnerChannel.Opened -= OnWcfClientOpened;
                client.InnerChannel.Closing -= OnWcfClientClosing;
                client.InnerChannel.Closed -= OnWcfClientClosed;
                client.InnerChannel.Faulted -= OnWcfClientFaulted;
                client.InnerChannel.UnknownMessageReceived -= OnWcfClientUnknownMessageReceived;
            }
            catch
            {
                
            }
        }

        private void OnWcfClientUnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e)
        {
            Logger.Conferencing.Warn($"{Tag}.{nameof(OnWcfClientUnknownMessageReceived)}", "crestron.streamer.wcf.client.message.unknown", "e", e);
        }

        private void OnWcfClientOpening(object sender, EventArgs e)
        {
            Logger.Conferencing.Warn($"{Tag}.{nameof(OnWcfClientOpening)}", "crestron.streamer.wcf.client.opening");
        }

        private void OnWcfClientOpened(object sender, EventArgs e)
        {
            // Reopening clears the fault flag, so calls are allowed again without a full restart.
            _wcfIsFaulted = false;
            Logger.Conferencing.Warn($"{Tag}.{nameof(OnWcfClientOpened)}", "crestron.streamer.wcf.client.opened");
        }

        private void OnWcfClientFaulted(object sender, EventArgs e)
        {
            // Once set, CheckWcfServiceIsAvailable blocks every forwarding call until Opened or
            // ForceCleanup clears it; setting the flag does not start a restart by itself.
            _wcfIsFaulted = true;
            Logger.Conferencing.Warn($"{Tag}.{nameof(OnWcfClientFaulted)}", "crestron.streamer.wcf.client.faulted");
        }

        private void OnWcfClientClosing(object sender, EventArgs e)
        {
            Logger.Conferencing.Warn($"{Tag}.{nameof(OnWcfClientClosing)}", "crestron.streamer.wcf.client.closing");
        }

        private void OnWcfClientClosed(object sender, EventArgs e)
        {
            Logger.Conferencing.Warn($"{Tag}.{nameof(OnWcfClientClosed)}", "crestron.streamer.wcf.client.closed");
        }
        #endregion
    }
}
