/*
 * Exposes two native libraries to service clients: one builds and runs a GStreamer media pipeline,
 * the other plugs and unplugs virtual audio and camera drivers. A client calls Connect first.
 * Connect writes runtime settings into the process environment, registers native error and
 * performance callbacks, resolves the stream type (the override_stream_type environment variable
 * can replace the caller's value), builds the pipeline from caps strings and starts a background
 * heartbeat loop. StartStream, PauseStream, PlayStream and Disconnect then drive the native
 * pipeline, and Disconnect signals a named event that ends the heartbeat loop. PlugAvDrivers and
 * UnplugAvDrivers query the native plugged state, pick which drivers to change and run the speaker
 * or microphone work in parallel with the camera work under one lock. The connected flag, client
 * callback channel, metric buffer, GC handles and named events are static, so all instances in the
 * process share them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using Crestron.Zalbera.Common;
using Crestron.Zalbera.Common.Impl.Peripheral;
using Crestron.Zalbera.Common.Utilities;
using System.Configuration;
using System.Collections.Specialized;
using System.ServiceModel;

namespace Crestron.Zalbera.PeripheralLib
{
    /// <summary>
    /// Instance fields hold the per-instance configuration flag, the device list and the callback
    /// delegates. Anything static is replaced by whichever instance last ran Connect or Initialize.
    /// </summary>
    public class CrestronStreamer : ICrestronStreamer
    {
        /// <summary>
        /// P/Invoke declarations for the two native libraries. Every entry uses Cdecl. No CharSet
        /// is given, so strings marshal as ANSI, and bool returns and arguments marshal as 4-byte
        /// Win32 BOOL values.
        /// </summary>
        private static class Imports
        {
            /// <summary>
            /// Arguments are name/value pairs in a fixed order: each tracer name is followed by its
            /// "1"/"0" state or its rate text, and the user settings directory and log file path
            /// come last. SetRuntimeSettings fills them by position, so reordering either side
            /// misaligns every later pair.
            /// </summary>
            [DllImport("Crestron.Zalbera.Streamer.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void SetEnvironmentVars(string tracing, string tstate, string logging, string lstate, string diagram, string dstate, 
                                string framerate, string fstate, string framerateRate, string fvalue, string bitrate, string bstate, 
                                string bitrateRate, string bvalue, string interlatency, string istate, string proctime, string pstate, 
                                string scheduletime, string sstate, string queuelevel, string qstate, string buffer, string bustate,
                                string userSettingsPath, string logPath);

            [DllImport("Crestron.Zalbera.Streamer.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void InitializeGStreamer();

            /// <summary>
            /// Takes the connection URL, the certificate, the caps strings from GetAudioCaps and
            /// GetVideoCaps, a flag for each stream to build, and whether the URL was seen as
            /// rtsps.
            /// </summary>
            [DllImport("Crestron.Zalbera.Streamer.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool InitializePipeline(string strConnectionString, string certificate, string audiocaps, string videocaps, bool isAudioProvided, bool isVideoProvided, bool secureRTSP);

            /// <summary>
            /// The type argument is the integer value of the resolved StreamType flags, not the raw
            /// number the client sent.
            /// </summary>
            [DllImport("Crestron.Zalbera.Streamer.dll" , CallingConvention = CallingConvention.Cdecl)]
            public static extern bool StartStreaming(int type, bool makeCrestronDeviceAsDefault);

            [DllImport("Crestron.Zalbera.Streamer.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool DisconnectStream();

            [DllImport("Crestron.Zalbera.Streamer.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool PauseStream();

            [DllImport("Crestron.Zalbera.Streamer.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool PlayStream();

            /// <summary>
            /// Polled by the heartbeat loop after each wait. A false result ends the loop.
            /// </summary>
            [DllImport("Crestron.Zalbera.Streamer.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool IsRunning();

            /// <summary>
            /// The format array and its count are passed separately. Every caller in this class
            /// takes the count from the same array's Length, so an empty array passes a count of
            /// zero.
            /// </summary>
            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool PlugMicrophone(AudioInfoForNative[] audioInfos, int count);

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool UnplugMicrophone();

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool IsMicrophonePlugged();

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool PlugSpeaker();

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool UnplugSpeaker();

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool IsSpeakerPlugged();

            /// <summary>
            /// Queried by both DetermineDriversToPlugOrUnplugInSession and DetermineDriversToUnplug
            /// to choose between the combined device and the speaker alone.
            /// </summary>
            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool IsCombinedSpeakerAndMicrophonePlugged();

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool PlugCombinedSpeakerMicrophone(AudioInfoForNative[] audioInfos, int count);

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool UnplugCombinedSpeakerMicrophone();

            /// <summary>
            /// Receives the video format structs built by GetVideoFormats, with their count.
            /// </summary>
            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool PlugCamera(VideoInfoForNative[] audioInfos, int count);

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool UnplugCamera();

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool IsCameraPlugged();

            /// <summary>
            /// Called only from SetDefaultVirtualDevice, which always passes the
            /// TimeOutForDevicesWait constant as the timeout.
            /// </summary>
            [DllImport("Crestron.Zalbera.Streamer.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool SetDefaultAudioDevice(string id, int timeout);

            /// <summary>
            /// Called by StartStream while the native pipeline starts streaming on another thread.
            /// </summary>
            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void InitializeStreams();

            /// <summary>
            /// Called by PauseStream just before the native pipeline is paused.
            /// </summary>
            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void ResetStreams();

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool PlugVirtualMonitor();

            [DllImport("Crestron.Zalbera.DriverApi.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern bool UnplugVirtualMonitor();
        }

        /// <summary>
        /// Records one device that ActivateVirtualDevices disabled, so that DisposeVirtualDevices
        /// can enable it again using the same class GUID and instance ID.
        /// </summary>
        private class DisabledDevices
        {
            public Guid ClassGuid { get; }
            public string InstanceId { get; }
            
            public DisabledDevices(Guid classGuidParam, string instanceIdParam)
            {
                ClassGuid = classGuidParam;
                InstanceId = instanceIdParam;
            }
        }

        /// <summary>
        /// Log channel name passed with every WCHostLogging call in this class. It is public,
        /// static and writable, so changing it redirects all later log lines.
        /// </summary>
        public static string Channel = "WCHostLib";

        /// <summary>
        /// Static flag, set true by Connect and used as the heartbeat loop condition. The loop also
        /// leaves through its own return when EventWait is signalled or the pipeline stops running.
        /// </summary>
        private static bool _isConnected;
        /// <summary>
        /// Held by the heartbeat loop while it sends a heartbeat. Disconnect holds it while it
        /// signals EventWait and calls DisconnectStream, so a heartbeat send and stream teardown
        /// never overlap.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// WMI query returning every Plug and Play entity in the Camera class;
        /// ActivateVirtualDevices uses it.
        /// </summary>
        const string QueryAVDevices = @"SELECT * FROM Win32_PnPEntity WHERE PNPClass = 'Camera'";
        /// <summary>
        /// A WMI DeviceID equal to this value or to VirtualAudioDeviceDeviceId marks a device that
        /// ActivateVirtualDevices leaves enabled.
        /// </summary>
        private const string VirtualVideoDeviceDeviceId = "{E212B189-EAA2-4368-ACF8-E5C4E7B40C4F}\\VID_CRESTRON&PID_ZALBERA_VIRTUAL_VIDEO_CAPTURE\\1&1304C907&A&{00000000-0000-0000-0000-000000000000}";
        const string VirtualAudioDeviceDeviceId = @"SWD\MMDEVAPI\{0.0.1.00000000}.{54860673-C298-49AA-8786-E8F8982E861E}";
        /// <summary>
        /// Property names read from each WMI result object.
        /// </summary>
        const string DeviceIdKey = "DeviceID";
        const string ClassGuidKey = "classguid";

        /// <summary>
        /// appSettings key read by the constructor to fill _makeCrestronDevicesDefault.
        /// </summary>
        const string CrestronDeviceAsDefault = "CrestronDeviceAsDefault";
        /// <summary>
        /// Stays false when the key is missing or is not "true"/"false", because bool.TryParse
        /// writes false to its out argument on failure. When true, StartStream passes it to native
        /// code, SetDefaultVirtualDevice acts, and Disconnect restores disabled devices.
        /// </summary>
        bool _makeCrestronDevicesDefault = false;

        /// <summary>
        /// Connect looks for this prefix anywhere in the connection string to decide whether the
        /// pipeline uses secure RTSP.
        /// </summary>
        const string SecureRTSP = "rtsps://";
        /// <summary>
        /// Overwritten by every Connect call before it is passed to InitializePipeline.
        /// </summary>
        bool _isSecureRTSP = true;

        /// <summary>
        /// Serialises PlugAvDrivers and UnplugAvDrivers, so one call's plugged-state checks and
        /// plug or unplug actions finish before the other call starts.
        /// </summary>
        private readonly object _avDriversPluggedLockObject = new object();
        /// <summary>
        /// Filled by ActivateVirtualDevices and emptied by DisposeVirtualDevices after every entry
        /// has been enabled again.
        /// </summary>
        private List<DisabledDevices> listOfDisabledDevices = new List<DisabledDevices>();
        /// <summary>
        /// The delegates are held in fields, and by the GCHandles below, so the garbage collector
        /// does not reclaim them while native code may still call them through the pointers it was
        /// given.
        /// </summary>
        private ErrorReportCallback _errorCallback;
        private PerfMetricCallback _perfMetricCallback;
        /// <summary>
        /// Static handles allocated in SetManagedToUnmanagedCallbacks and released in
        /// FreeManagedToUnmanagedCallbacks.
        /// </summary>
        private static GCHandle _gcErrorHandle;
        private static GCHandle _gcPerfHandle;

        /// <summary>
        /// True only when the gst_tracing environment variable equals "on", ignoring case. It
        /// controls whether performance metrics are collected and whether their callback is
        /// registered and later freed.
        /// </summary>
        private bool _mIsTracingEnabled;
        /// <summary>
        /// Timeout handed to SetDefaultAudioDevice whatever timeout the caller supplied.
        /// </summary>
        const int TimeOutForDevicesWait = 20000;
        /// <summary>
        /// Process-wide guard, so the standalone GStreamer tracing variables in SetRuntimeSettings
        /// are written once at most.
        /// </summary>
        private static bool _standaloneModeSettingsSet;

        /// <summary>
        /// Manual-reset named event. Disconnect sets it to wake the heartbeat loop and resets it in
        /// its finally block. While it is set, every wait returns at once.
        /// </summary>
        private static readonly EventWaitHandle EventWait;
        /// <summary>
        /// Auto-reset named events shared with other processes by name. Each Set releases one
        /// waiter and then clears the event.
        /// </summary>
        private static readonly EventWaitHandle AudioCaptureReadyEventWait;
        private static readonly EventWaitHandle AudioCaptureReadyCompleteEventWait;
        private static readonly EventWaitHandle AudioCaptureDevicePausedEventWait;
        private static readonly EventWaitHandle AudioCaptureDeviceResumedEventWait;
        private static readonly EventWaitHandle VideoCaptureDevicePausedEventWait;
        private static readonly EventWaitHandle VideoCaptureDeviceResumedEventWait;

    
        /// <summary>
        /// Creates the named events, or opens them if an event with the same name already exists.
        /// In that case the initial-state argument is ignored, and every process using these names
        /// shares one kernel object.
        /// </summary>
        static CrestronStreamer()
        {
            // Init named EventWaitHandle objects used to sync with other processes
            EventWait = new EventWaitHandle(false, EventResetMode.ManualReset, "WCFStreamService");
            AudioCaptureReadyEventWait = new EventWaitHandle(false, EventResetMode.AutoReset, "AudioCaptureReady");
            AudioCaptureReadyCompleteEventWait = new EventWaitHandle(false, EventResetMode.AutoReset, "AudioCaptureReadyComplete");
            AudioCaptureDevicePausedEventWait = new EventWaitHandle(false, EventResetMode.AutoReset, "AudioDevicePaused");
            AudioCaptureDeviceResumedEventWait = new EventWaitHandle(false, EventResetMode.AutoReset, "AudioDeviceResumed");
            VideoCaptureDevicePausedEventWait = new EventWaitHandle(false, EventResetMode.AutoReset, "VideoDevicePaused");
            VideoCaptureDeviceResumedEventWait = new EventWaitHandle(false, EventResetMode.AutoReset, "VideoDeviceResumed");
        }

        /// <summary>
        /// Reads the device-as-default appSetting once per instance. The result only changes
        /// _makeCrestronDevicesDefault and which log message is written.
        /// </summary>
        public CrestronStreamer()
        {
            NameValueCollection appSection = ConfigurationManager.GetSection("appSettings") as NameValueCollection;

            if (bool.TryParse(appSection.Get(CrestronDeviceAsDefault), out _makeCrestronDevicesDefault))
            {
                WCHostLogging.LogInfo(Channel, $"CrestronStreamer -- Configuration found to set Crestron device as default: {_makeCrestronDevicesDefault}");
            }
            else
            {
                WCHostLogging.LogInfo(Channel, $"CrestronStreamer -- Configuration not found to set Crestron device as default: {_makeCrestronDevicesDefault}");
            }
        }

        public static int LogLevel { get; set; }
        /// <summary>
        /// Client callback channel taken from the service operation context in Connect. The
        /// heartbeat loop, the native error handler and the metric handler all send through it, and
        /// each skips sending when it is null.
        /// </summary>
        public static ICrestronStreamerCallback StreamerCallback { get; set; }
        /// <summary>
        /// Number of buffered metrics that triggers one batch send in OnPerfMetricHandler. It is
        /// read from the perfReportingThreshold environment variable.
        /// </summary>
        public static int PerfReportingThreshold { get; private set; }
        /// <summary>
        /// Buffer of performance metrics from native code. It is created only when tracing is on
        /// and is cleared after each batch is sent.
        /// </summary>
        public static List<PerfMetric> PerfMetrics { get; private set; }

        /// <summary>
        /// Plugs only the drivers that the session needs and that are not already plugged. It
        /// returns true when every attempted plug succeeded, or when nothing was attempted. An
        /// exception from any step is logged and returns false.
        /// </summary>
        public bool PlugAvDrivers(VideoInfo[] videoInfos, AudioInfo[] audioInfos)
        {
            lock (_avDriversPluggedLockObject)
            {
                WCHostLogging.LogInfo(Channel, "PlugAvDrivers -- ENTRY");

                bool plugAvDriversSyncResult;

                try
                {
                    // Null means no decision. DetermineDriversToPlugOrUnplugInSession sets these
                    // to true or false, and only true leads to a plug attempt.
                    bool? plugCombinedSpeakerMicrophone = null;
                    bool? plugSpeaker = null;
                    bool? plugCamera = null;

                    DetermineDriversToPlugOrUnplugInSession(videoInfos, audioInfos, ref plugCombinedSpeakerMicrophone, ref plugSpeaker, ref plugCamera);

                    // Each result stays null unless its plug call ran, so skipped actions do not
                    // count as failures.
                    bool? pluggedCombinedSpeakerMicrophone = null;
                    bool? pluggedSpeaker = null;
                    bool? pluggedCamera = null;

                    // Parallel.Invoke runs the audio branch and the camera branch, possibly at the
                    // same time, and blocks until both finish. Each branch writes only its own
                    // result variables. A failure in either branch arrives as an
                    // AggregateException and is handled by the catch below.
                    Parallel.Invoke(
                        () =>
                        {
                            // The combined speaker and microphone wins. The speaker alone is
                            // plugged only when the combined device was not chosen, so at most one
                            // audio driver is plugged per call.
                            if (plugCombinedSpeakerMicrophone == true)
                            {
                                pluggedCombinedSpeakerMicrophone = PlugCombinedSpeakerMicrophone(audioInfos);
                                if (pluggedCombinedSpeakerMicrophone == false)
                                {
                                    WCHostLogging.LogError(Channel, "PlugAvDrivers -- PlugCombinedSpeakerMicrophone failed.");
                                }
                            }
                            else if (plugSpeaker == true)
                            {
                                pluggedSpeaker = PlugSpeaker();
                                if (pluggedSpeaker == false)
                                {
                                    WCHostLogging.LogError(Channel, "PlugAvDrivers -- PlugSpeaker failed.");
                                }
                            }
                        },
                        () =>
                        {
                            if (plugCamera == true)
                            {
                                pluggedCamera = PlugCamera(videoInfos);
                                if (pluggedCamera == false)
                                {
                                    WCHostLogging.LogError(Channel, "PlugAvDrivers -- PlugCamera failed.");
                                }
                            }
                        }
                    );

                    // Null or true counts as success. For example, a combined plug that returns
                    // true with no camera attempt gives true, and a failed camera plug gives false
                    // even when the audio plug succeeded.
                    plugAvDriversSyncResult =
                       (pluggedCombinedSpeakerMicrophone == null || pluggedCombinedSpeakerMicrophone == true) &&
                       (pluggedSpeaker == null || pluggedSpeaker == true) &&
                       (pluggedCamera == null || pluggedCamera == true);

                    WCHostLogging.LogInfo(Channel, $"{nameof(PlugAvDrivers)} -- EXIT. AV drivers plugged sync status: {plugAvDriversSyncResult}");
                }
                catch (Exception ex)
                {
                    WCHostLogging.LogFatal(Channel, $"{nameof(PlugAvDrivers)} -- Exception: {ex}");
                    plugAvDriversSyncResult = false;
                }

                return plugAvDriversSyncResult;
            }
        }

        /// <summary>
        /// Unplugs whichever audio and camera drivers the native layer reports as plugged. Skipped
        /// and successful actions both count as success, and an exception returns false.
        /// </summary>
        public bool UnplugAvDrivers()
        {
            lock (_avDriversPluggedLockObject)
            {
                WCHostLogging.LogInfo(Channel, "UnplugAvDrivers -- ENTRY");

                bool unplugAvDriversSyncResult;

                try
                {
                    // Plain flags, unlike the plug path: DetermineDriversToUnplug sets each one to
                    // true only when its driver is plugged.
                    bool unplugCombinedSpeakerMicrophone = false;
                    bool unplugSpeaker = false;
                    bool unplugCamera = false;

                    DetermineDriversToUnplug(ref unplugCombinedSpeakerMicrophone, ref unplugSpeaker, ref unplugCamera);

                    bool? unpluggedCombinedSpeakerMicrophone = null;
                    bool? unpluggedSpeaker = null;
                    bool? unpluggedCamera = null;

                    // The else-if means that when both the combined device and the speaker report
                    // plugged, only the combined device is unplugged in this call.
                    var unplugCombinedSpeakerMicrophoneTask = Task.Run(() =>
                    {
                        if (unplugCombinedSpeakerMicrophone)
                        {
                            unpluggedCombinedSpeakerMicrophone = UnplugCombinedSpeakerMicrophone();
                            if (unpluggedCombinedSpeakerMicrophone != true)
                            {
                                WCHostLogging.LogWarn(Channel, "UnplugAvDrivers -- UnplugCombinedSpeakerMicrophone failed.");
                            }
                        }
                        else if (unplugSpeaker)
                        {
                            unpluggedSpeaker = UnplugSpeaker();
                            if (unpluggedSpeaker != true)
                            {
                                WCHostLogging.LogWarn(Channel, "UnplugAvDrivers -- UnplugSpeaker failed.");
                            }
                        }
                    });

                    var unplugCameraTask = Task.Run(() =>
                    {
                        if (unplugCamera)
                        {
                            unpluggedCamera = UnplugCamera();
                            if (unpluggedCamera != true)
                            {
                                WCHostLogging.LogWarn(Channel, "UnplugAvDrivers -- UnplugCamera failed.");
                            }
                        }
                    });

                    // Blocks until both tasks finish. A failed task makes WaitAll throw an
                    // AggregateException, which the catch below logs.
                    Task.WaitAll(unplugCombinedSpeakerMicrophoneTask, unplugCameraTask);

                    // Same rule as in PlugAvDrivers: a null result means the driver was not
                    // touched and does not make the result false.
                    unplugAvDriversSyncResult =
                      (unpluggedCombinedSpeakerMicrophone == null || unpluggedCombinedSpeakerMicrophone == true) &&
                      (unpluggedSpeaker == null || unpluggedSpeaker == true) &&
                      (unpluggedCamera == null || unpluggedCamera == true);

                    WCHostLogging.LogInfo(Channel, $"{nameof(UnplugAvDrivers)} -- EXIT. AV drivers unplugged if necessary status: {unplugAvDriversSyncResult}");

                }
                catch (Exception ex)
                {
                    WCHostLogging.LogFatal(Channel, $"{nameof(UnplugAvDrivers)} -- Exception: {ex}");
                    unplugAvDriversSyncResult = false;
                }

                return unplugAvDriversSyncResult;
            }
        }

        /// <summary>
        /// The formats go through GetAudioFormats, so an override stream type without the m letter
        /// plugs the microphone with an empty format list.
        /// </summary>
        public bool PlugMicrophone(AudioInfo[] audioInfos)
        {
            WCHostLogging.LogInfo(Channel, "PlugMicrophone -- ENTRY");
            AudioInfoForNative[] audioFormats = GetAudioFormats( audioInfos );
            bool result = Imports.PlugMicrophone(audioFormats, audioFormats.Length);
            WCHostLogging.LogInfo(Channel, $"{nameof(PlugMicrophone)} -- EXIT. Result: {result}");
            return result;
        }

        /// <summary>
        /// Passing null makes GetAudioFormats fall back to the numbered test_a_ environment
        /// variables, unless an override without audio forces an empty list.
        /// </summary>
        public bool PlugMicrophone()
        {
            WCHostLogging.LogInfo(Channel, "PlugMicrophone -- ENTRY");
            AudioInfoForNative[] audioFormats = GetAudioFormats( null );
            bool result = Imports.PlugMicrophone(audioFormats, audioFormats.Length );
            WCHostLogging.LogInfo(Channel, $"{nameof(PlugMicrophone)} -- EXIT. Result: {result}");
            return result;
        }

        public bool UnplugMicrophone()
        {
            WCHostLogging.LogInfo(Channel, "UnplugMicrophone -- ENTRY");
            bool result = Imports.UnplugMicrophone();
            WCHostLogging.LogInfo(Channel, $"{nameof(UnplugMicrophone)} -- EXIT. Result: {result}");
            return result;
        }

        /// <summary>
        /// The speaker plug takes no format list, unlike the microphone and camera plugs.
        /// </summary>
        public bool PlugSpeaker()
        {
            WCHostLogging.LogInfo(Channel, "PlugSpeaker -- ENTRY");
            bool result = Imports.PlugSpeaker();
            WCHostLogging.LogInfo(Channel, $"{nameof(PlugSpeaker)} -- EXIT. Result: {result}");
            return result;
        }

        public bool UnplugSpeaker()
        {
            WCHostLogging.LogInfo(Channel, "UnplugSpeaker -- ENTRY");
            bool result = Imports.UnplugSpeaker();
            WCHostLogging.LogInfo(Channel, $"{nameof(UnplugSpeaker)} -- EXIT. Result: {result}");
            return result;
        }

        /// <summary>
        /// Private; its only caller is PlugAvDrivers, which passes the session's audio formats
        /// through GetAudioFormats.
        /// </summary>
        private bool PlugCombinedSpeakerMicrophone(AudioInfo[] audioInfos)
        {
            WCHostLogging.LogInfo(Channel, "PlugCombinedSpeakerMicrophone -- ENTRY");
            AudioInfoForNative[] audioFormats = GetAudioFormats( audioInfos );
            bool result = Imports.PlugCombinedSpeakerMicrophone(audioFormats, audioFormats.Length);
            WCHostLogging.LogInfo(Channel, $"{nameof(PlugCombinedSpeakerMicrophone)} -- EXIT. Result: {result}");
            return result;
        }

        public bool UnplugCombinedSpeakerMicrophone()
        {
            WCHostLogging.LogInfo(Channel, "UnplugCombinedSpeakerMicrophone -- ENTRY");
            bool result = Imports.UnplugCombinedSpeakerMicrophone();
            WCHostLogging.LogInfo(Channel, $"{nameof(UnplugCombinedSpeakerMicrophone)} -- EXIT. Result: {result}");
            return result;
        }

        /// <summary>
        /// Converts the caller's formats through GetVideoFormats, which can empty them when an
        /// override stream type lacks video playback.
        /// </summary>
        public bool PlugCamera(VideoInfo[] videoInfos)
        {
            WCHostLogging.LogInfo(Channel, "PlugCamera -- ENTRY");
            VideoInfoForNative[] videoFormats = GetVideoFormats( videoInfos );
            bool result = Imports.PlugCamera(videoFormats, videoFormats.Length);
            WCHostLogging.LogInfo(Channel, $"{nameof(PlugCamera)} -- EXIT. Result: {result}");
            return result;
        }

        /// <summary>
        /// With null input, the formats come from the numbered test_frames_per_second_,
        /// test_v_height_ and test_v_width_ environment variables.
        /// </summary>
        public bool PlugCamera()
        {
            WCHostLogging.LogInfo(Channel, "PlugCamera -- ENTRY");
            VideoInfoForNative[] videoFormats = GetVideoFormats( null );
            bool result = Imports.PlugCamera(videoFormats, videoFormats.Length );
            WCHostLogging.LogInfo(Channel, $"{nameof(PlugCamera)} -- EXIT. Result: {result}");
            return result;
        }

        public bool UnplugCamera()
        {
            WCHostLogging.LogInfo(Channel, "UnplugCamera -- ENTRY");
            bool result = Imports.UnplugCamera();
            WCHostLogging.LogInfo(Channel, $"{nameof(UnplugCamera)} -- EXIT. Result: {result}");
            return result;
        }

        /// <summary>
        /// Returns false without calling native code unless the device-as-default setting is on.
        /// The timeout argument is only logged, and the native call always receives
        /// TimeOutForDevicesWait.
        /// </summary>
        public bool SetDefaultVirtualDevice(string id, int timeout)
        {
            bool ret = false;
            WCHostLogging.LogInfo(Channel, $"SetDefaultVirtualDevice: {id} {timeout} -- Entry");
            if (_makeCrestronDevicesDefault)
            {
                ret = Imports.SetDefaultAudioDevice(id, TimeOutForDevicesWait);
            }
            WCHostLogging.LogInfo(Channel, $"SetDefaultVirtualDevice: {id} {ret} -- Exit");
            return ret;
        }

        /// <summary>
        /// Order matters: runtime settings and callbacks are set up first, then the environment,
        /// then the stream type is resolved, then the pipeline is built and the heartbeat task is
        /// started. A false return after Initialize leaves the callbacks registered and
        /// _isConnected true.
        /// </summary>
        public bool Connect(string connectionString, string certificate, int heartBeatIntervalInMilliSecond, int type, VideoInfo[] videoInfos, AudioInfo[] audioInfos, WCRuntimeSettings settings)
        {
            try
            {
                WCHostLogging.LogInfo(Channel, $"Connect -- ENTRY");
            
                // String.Contains is ordinal and case-sensitive, so only the lowercase prefix is
                // recognised. It may appear anywhere in the string.
                if (connectionString.Contains(SecureRTSP))
                    _isSecureRTSP = true;
                else
                    _isSecureRTSP = false;

                WCHostLogging.LogInfo(Channel, $"{nameof(Connect)} -- {connectionString} IsSecureRTSP: {_isSecureRTSP}");

                _isConnected = true;
                WCHostLogging.LogInfo(Channel, $"{nameof(Connect)} -- {connectionString} certificate: {certificate} heartBeatInterval: {heartBeatIntervalInMilliSecond}");

                // OperationContext.Current is non-null only while a service operation is running.
                // Outside one, StreamerCallback keeps whatever channel an earlier Connect stored.
                if (OperationContext.Current != null)
                {
                    StreamerCallback = OperationContext.Current.GetCallbackChannel<ICrestronStreamerCallback>();

                    if (StreamerCallback != null)
                    {
                        WCHostLogging.LogInfo(Channel, $"{nameof(Connect)} -- StreamerCallback is valid. Hash code: {StreamerCallback.GetHashCode()}.");
                    }
                    else
                    {
                        WCHostLogging.LogError(Channel, $"{nameof(Connect)} -- StreamerCallback is INVALID.");
                    }
                }
                else
                {
                    WCHostLogging.LogWarn(Channel, "Connect -- OperationContext is INVALID.");
                }

                // These run before InitializePipeline so that values written to the process
                // environment are already present when the native pipeline is built.
                Initialize(settings);
                UpdateEnvSettings();

                // SetStreamType accumulates flags into streamType, so the variable starts at
                // Invalid.
                StreamType streamType = StreamType.Invalid;
                if (!SetStreamType(type, ref streamType))
                {
                    return false;
                }

                string audioCaps = GetAudioCaps(audioInfos);
                string videoCaps = GetVideoCaps(videoInfos);

                // GetAudioCaps returns an empty string when no first audio format is present, so
                // the microphone is built only when formats exist and the type has AudioPlayback.
                // GetVideoCaps never returns an empty string, so the camera flag depends only on
                // VideoPlayback.
                bool isMicrophoneProvided = !String.IsNullOrEmpty(audioCaps) && AudioPlaybackIsSupported(streamType);
                bool isCameraProvided = !String.IsNullOrEmpty(videoCaps) && VideoPlaybackIsSupported(streamType);

                WCHostLogging.LogInfo(Channel, $"{nameof(Connect)} -- Initializing stream(s): mic: {isMicrophoneProvided}, camera: {isCameraProvided}");

                bool initializedPipeline = Imports.InitializePipeline(connectionString, certificate, audioCaps, videoCaps, isMicrophoneProvided, isCameraProvided, _isSecureRTSP);

                if (!initializedPipeline)
                {
                    WCHostLogging.LogError(Channel, "Connect -- initializedPipeline failed");
                    return false;
                }

                // Fire-and-forget heartbeat task; Connect returns true without waiting for it.
                // Each cycle waits up to the heartbeat interval on EventWait.
                Task.Run(() =>
                {
                    WCHostLogging.LogDebug(Channel, $"{nameof(Connect)} -- _isConnected: {_isConnected}");

                    while (_isConnected)
                    {
                        try
                        {
                            bool IsSignaled = EventWait.WaitOne(TimeSpan.FromMilliseconds(heartBeatIntervalInMilliSecond));
                            // A timeout (the event was not signalled) while the pipeline still
                            // runs means the session is alive, so a heartbeat is sent. A signal
                            // from Disconnect, or a stopped pipeline, ends the task.
                            if (IsSignaled == false && Imports.IsRunning() == true)
                            {
                                lock (_lockObject)
                                {
                                    WCHostLogging.LogDebug(Channel, $"Connect --Sending Heartbeat");
                                    // The heartbeat time is the local time of this process.
                                    StreamerCallback?.Heartbeat(DateTime.Now);
                                }
                            }
                            else
                            {
                                WCHostLogging.LogInfo(Channel, $"{nameof(Connect)} -- Stopping Heartbeat as Disconnected {Imports.IsRunning()}");
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            WCHostLogging.LogFatal(Channel, $"{nameof(Connect)} --Exception: {ex}");

                        }
                    }
                });

                WCHostLogging.LogInfo(Channel, $"{nameof(Connect)} -- EXIT");
                return true;
            }
            catch (Exception ex)
            {
                WCHostLogging.LogFatal(Channel, $"{nameof(Connect)} -- Exception: {ex} ");
                return false;
            }
        }

        /// <summary>
        /// Starts the pipeline only when the resolved type contains AudioPlayback or VideoPlayback.
        /// A type holding only AudioRender skips both calls and returns false.
        /// </summary>
        public bool StartStream(int type)
        {
            bool startResult = false;

            try
            {
                WCHostLogging.LogInfo(Channel, $"StartStream -- ENTRY");

                StreamType streamType = StreamType.Invalid;
                if (!SetStreamType(type, ref streamType))
                {
                    return false;
                }

                if (AudioPlaybackIsSupported(streamType) || VideoPlaybackIsSupported(streamType)) 
                {
                    // Driver stream initialisation and pipeline start run in parallel, and
                    // Parallel.Invoke waits for both. Only the second branch writes startResult,
                    // so the result reflects StartStreaming alone.
                    Parallel.Invoke(
                        () => 
                        {
                            WCHostLogging.LogInfo(Channel, "StartStream -- Initializing stream(s)");
                            Imports.InitializeStreams();
                        },
                        () =>
                        {
                            startResult = Imports.StartStreaming((int)streamType, _makeCrestronDevicesDefault);

                            if (!startResult)
                            {
                                WCHostLogging.LogError(Channel, "StartStream -- Start GStreamer streaming failed.");
                            }
                        }
                    );
                }

                WCHostLogging.LogInfo(Channel, $"StartStream -- EXIT");

                return startResult;
            }
            catch (Exception ex)
            {
                WCHostLogging.LogFatal(Channel, $"{nameof(StartStream)} -- Exception: {ex} ");
                return startResult;
            }
        }

        /// <summary>
        /// Forwards to SetDefaultVirtualDevice with TimeOutForDevicesWait, so nothing happens
        /// unless the device-as-default setting is on.
        /// </summary>
        public bool SetAsDefaultDevice(string id)
        {
            bool ret = false;
            WCHostLogging.LogInfo(Channel, "SetAsDefaultDevice Entry -- Id: " + id);

            ret = SetDefaultVirtualDevice(id, TimeOutForDevicesWait);
            WCHostLogging.LogInfo(Channel, $"SetAsDefaultDevice Exit -- Id: {id} Return Value:{ret}");
            return ret;
        }

        /// <summary>
        /// The type argument is not used. The result is true only when native PlayStream reports
        /// success, and the exit log line is written only on the failure path.
        /// </summary>
        public bool PlayStream(int type)
        {
            try
            {
                WCHostLogging.LogInfo(Channel, "PlayStream -- Entry");
                if (Imports.PlayStream())
                {
                    WCHostLogging.LogDebug(Channel, "PlayStream Success");
                    return true;
                }
                else
                {
                    WCHostLogging.LogError(Channel, "PlayStream failed");
                }
                WCHostLogging.LogInfo(Channel, "PlayStream -- Exit");

            }
            catch (Exception ex)
            {
                WCHostLogging.LogFatal(Channel, "Exception: " + ex.ToString() + " ");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Resets the driver-side streams before pausing the pipeline. It returns false when the
        /// resolved type has neither playback flag, when the native pause fails, or when an
        /// exception is thrown.
        /// </summary>
        public bool PauseStream(int type)
        {
            try
            {
                WCHostLogging.LogInfo(Channel, $"{nameof(PauseStream)} -- ENTRY");
                StreamType streamType = StreamType.Invalid;
                if (!SetStreamType(type, ref streamType))
                {
                    return false;
                }

                if (streamType.HasFlag(StreamType.AudioPlayback) || streamType.HasFlag(StreamType.VideoPlayback))
                {
                    WCHostLogging.LogInfo(Channel, "PauseStream -- Resetting stream(s)");

                    Imports.ResetStreams();

                    if (Imports.PauseStream())
                    {
                        WCHostLogging.LogInfo(Channel, "PauseStream Success");
                        return true;
                    }
                }
                else
                {
                    WCHostLogging.LogWarn(Channel, "PauseStream called with no valid stream types to pause.");
                }

                WCHostLogging.LogInfo(Channel, $"{nameof(PauseStream)} -- EXIT");

            }
            catch (Exception ex)
            {
                WCHostLogging.LogFatal(Channel, $"Exception: {ex} ");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Tears down in this order: restore disabled devices, free the callback handles, then,
        /// under the heartbeat lock, wake the heartbeat loop and disconnect the pipeline. The
        /// finally block resets EventWait on every path, including the early invalid-type return.
        /// </summary>
        public bool Disconnect(int type)
        {
            bool retValue = true;

            try
            {
                try
                {
                    WCHostLogging.LogInfo(Channel, $"{nameof(Disconnect)} -- ENTRY");

                    StreamType streamType = StreamType.Invalid;
                    if (!SetStreamType(type, ref streamType))
                    {
                        return false;
                    }

                    // DisposeVirtualDevices runs only when the device-as-default setting is on.
                    if (_makeCrestronDevicesDefault)
                        DisposeVirtualDevices();

                    FreeManagedToUnmanagedCallbacks();

                    // When the type has neither playback flag, no native disconnect is attempted,
                    // EventWait is not set, and retValue stays true.
                    if (AudioPlaybackIsSupported(streamType) || VideoPlaybackIsSupported(streamType))
                    {
                        lock (_lockObject)
                        {
                            // Setting the manual-reset event releases the heartbeat loop's current
                            // wait. The loop then takes its exit branch and ends the task.
                            EventWait.Set();

                            WCHostLogging.LogInfo(Channel, $"{nameof(Disconnect)} -- Calling {nameof(Imports.DisconnectStream)}. stopResult: {retValue}");
                            // retValue starts true, so after this line it equals the native
                            // result.
                            retValue &= Imports.DisconnectStream();

                            if (!retValue)
                            {
                                WCHostLogging.LogError(Channel, $"{nameof(Imports.DisconnectStream)} failed.");
                            }
                        }
                    }

                    WCHostLogging.LogInfo(Channel, $"{nameof(Disconnect)} -- EXIT. stopResult: {retValue}");

                }
                catch (Exception ex)
                {
                    WCHostLogging.LogFatal(Channel, $"{nameof(Disconnect)} -- Exception: {ex} -- stopResult: {retValue}");
                }
            }
            finally
            {
                // Clears the manual-reset event so that the heartbeat loop started by a later
                // Connect waits its full interval instead of exiting at once.
                EventWait.Reset();
            }

            return retValue;
   
        }

        /// <summary>
        /// Static entry that initialises GStreamer in the native library; nothing else in this
        /// class calls it.
        /// </summary>
        public static void Initialize()
        {
            Imports.InitializeGStreamer();
        }

        /// <summary>
        /// Each letter is matched case-insensitively anywhere in the string and is ORed into the
        /// existing value; other characters are ignored. For example, "MC" adds AudioPlayback and
        /// VideoPlayback, "s" adds only AudioRender, and "xyz" leaves streamType unchanged.
        /// </summary>
        public static void GetOverrideStreamType(string strStreamType, ref StreamType streamType)
        {
            if (strStreamType.ToLower().Contains("m"))
            {
                streamType |= StreamType.AudioPlayback;
            }

            if (strStreamType.ToLower().Contains("c"))
            {
                streamType |= StreamType.VideoPlayback;
            }

            if (strStreamType.ToLower().Contains("s"))
            {
                streamType |= StreamType.AudioRender;
            }
        }

        /// <summary>
        /// Works in two modes. With settings, every tracer switch is sent to native code and the
        /// method returns. Without settings, it sets host_log_dir and, once per process, the
        /// GStreamer tracing variables, but only when gst_tracing is "1".
        /// </summary>
        public static void SetRuntimeSettings(WCRuntimeSettings settings = null)
        {
            // The log file name carries the local time to the second, so calls in different
            // seconds write to different files.
            string logname = "gst_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") + ".log";

            if (settings != null)
            {
                WCHostLogging.LogInfo(Channel, "SetRuntimeSettings -- setting client supplied settings");

                // Bool settings become "1" or "0". Rates are formatted with the invariant culture
                // so the native side never receives a locale-specific decimal separator.
                Imports.SetEnvironmentVars("gst_tracing", settings.Tracing ? "1" : "0",
                                     "gst_trace_logging", settings.Logging ? "1" : "0",
                                     "gst_trace_pipeline_diagram", settings.PipelineDiagram ? "1" : "0",
                                     "framerate_tracer", settings.Framerate ? "1" : "0",
                                     "framerate_tracer_rate", settings.FramerateRate.ToString(CultureInfo.InvariantCulture),
                                     "bitrate_tracer", settings.Bitrate ? "1" : "0",
                                     "bitrate_tracer_rate", settings.BitrateRate.ToString(CultureInfo.InvariantCulture),
                                     "interlatency_tracer", settings.Interlatency ? "1" : "0",
                                     "proc_time_tracer", settings.Proctime ? "1" : "0",
                                     "scheduletime_tracer", settings.Scheduletime ? "1" : "0",
                                     "queue_level_tracer", settings.Queuelevel ? "1" : "0",
                                     "buffer_tracer", settings.Buffer ? "1" : "0",
                                     Path.Combine(DirectoryHelper.GetUserSettingsPath()),
                                     Path.Combine(DirectoryHelper.GetUserSettingsPath(), logname));
                return;
            }

            // Path.Combine with one argument returns that path unchanged.
            string userSettingsPath = Path.Combine(DirectoryHelper.GetUserSettingsPath());
            Environment.SetEnvironmentVariable("host_log_dir", userSettingsPath);

            // Both checks use ?. and compare the result with a string literal, so an unset
            // gst_tracing also returns here.
            if (_standaloneModeSettingsSet || Environment.GetEnvironmentVariable("gst_tracing")?.ToLower() != "1")
            {
                return;
            }

            // GST_SHARK_LOCATION names the output directory for the gst-shark tracers. GST_DEBUG
            // "GST_TRACER:7" turns the tracer debug category up to its most verbose level.
            Environment.SetEnvironmentVariable("GST_SHARK_LOCATION", userSettingsPath);
            Environment.SetEnvironmentVariable("GST_DEBUG", "GST_TRACER:7");

            // GStreamer debug output goes to a file only when gst_trace_logging is "on", ignoring
            // case.
            if (Environment.GetEnvironmentVariable("gst_trace_logging")?.ToLower() == "on")
            {
                Environment.SetEnvironmentVariable("GST_DEBUG_FILE", Path.Combine(DirectoryHelper.GetUserSettingsPath(), logname));
            }

            // Enables the seven listed tracers together; no per-tracer variable is checked in this
            // path.
            Environment.SetEnvironmentVariable("GST_TRACERS", "interlatency_tracer;proc_time_tracer;framerate_tracer;scheduletime_tracer;bitrate_tracer;queue_level_tracer;buffer_tracer");

            // When pipeline diagrams are requested, GStreamer writes its .dot graph dumps into the
            // user settings directory.
            if (Environment.GetEnvironmentVariable("gst_trace_pipeline_diagram")?.ToLower() == "1")
            {
                Environment.SetEnvironmentVariable("GST_DEBUG_DUMP_DOT_DIR", DirectoryHelper.GetUserSettingsPath());
            }

           // Set only after the full tracing setup, so a call made while gst_tracing was not "1"
           // does not block a later call from setting it up.
           _standaloneModeSettingsSet = true;

        }

        /// <summary>
        /// HasFlag is true when every bit of AudioPlayback is present, whatever other flags are
        /// also set.
        /// </summary>
        public static bool AudioPlaybackIsSupported(StreamType streamType)
        {
            return (streamType.HasFlag(StreamType.AudioPlayback));
        }

        public static bool VideoPlaybackIsSupported(StreamType streamType)
        {
            return (streamType.HasFlag(StreamType.VideoPlayback));
        }

        /// <summary>
        /// SetRuntimeSettings runs first so that the environment variables are written before they
        /// are read. InitializePerfReporting must come before SetManagedToUnmanagedCallbacks,
        /// because the latter reads _mIsTracingEnabled to decide whether to register the metric
        /// callback.
        /// </summary>
        private void Initialize(WCRuntimeSettings settings)
        {
            SetRuntimeSettings(settings);
            InitializePerfReporting();
            SetManagedToUnmanagedCallbacks();
        }

        /// <summary>
        /// A non-empty override_stream_type environment variable wins, and the type argument is
        /// then ignored. Otherwise the integer must be in 1..7 and is cast directly. For example,
        /// an override of "q" or a type of 0 or 8 returns false.
        /// </summary>
        private bool SetStreamType(int type, ref StreamType streamType)
        {
            string override_stream_type = Environment.GetEnvironmentVariable("override_stream_type");
            if (!String.IsNullOrEmpty(override_stream_type))
            {
                GetOverrideStreamType(override_stream_type, ref streamType);

                if (streamType == StreamType.Invalid)
                {
                    WCHostLogging.LogInfo(Channel, $"No valid override stream type specified");
                    return false;
                }

                WCHostLogging.LogInfo(Channel, $"{nameof(SetStreamType)} -- Overriding supplied stream type with {streamType}");
            }
            else
            {
                if (!IntStreamTypeWithinBounds(type))
                {
                    WCHostLogging.LogInfo(Channel, $"No valid stream type specified");
                    return false;
                }

                streamType = (StreamType)type;
                WCHostLogging.LogInfo(Channel, $"{nameof(SetStreamType)} -- provided stream type: {streamType}");
            }

            return true;
        }

        /// <summary>
        /// Copies the monitor_pipeline_queues_interval appSetting into the process environment. A
        /// missing, non-integer or negative value becomes "0"; for example, "250" is kept, while
        /// "-3" and "abc" become "0". The original text is kept, so " 250" passes with its spaces
        /// because int.TryParse ignores surrounding whitespace.
        /// </summary>
        private void UpdateEnvSettings()
        {
            string intervalStr = null;
            NameValueCollection appSection = ConfigurationManager.GetSection("appSettings") as NameValueCollection;

            if (appSection != null)
            {
                intervalStr = appSection.Get("monitor_pipeline_queues_interval");
                int val;
                if (!int.TryParse(intervalStr, out val) || val < 0) intervalStr = null;
            }

            if (string.IsNullOrWhiteSpace(intervalStr)) intervalStr = "0";
            WCHostLogging.LogInfo(Channel, "UpdateEnvSettings  interval: " + intervalStr + " ");
            Environment.SetEnvironmentVariable("monitor_pipeline_queues_interval", intervalStr);
        }

        //This function returns audio formats supported by upstream host; if an override stream type without audio playback
        // is in place, an empty list is passed down to Native layer.
        private AudioInfoForNative[] GetAudioFormats(AudioInfo[] audioInfos = null )
        {
            // streamType starts at Invalid, so only the override letters decide whether audio
            // formats are kept. The stream type of the current call plays no part here.
            StreamType streamType = StreamType.Invalid;
            string override_stream_type = Environment.GetEnvironmentVariable("override_stream_type");
            if (!String.IsNullOrEmpty(override_stream_type))
            {
                GetOverrideStreamType(override_stream_type, ref streamType);

                if (streamType.HasFlag(StreamType.AudioPlayback))
                {
                    return GetAudioFormatsImpl(audioInfos);
                }
                else
                {
                    WCHostLogging.LogInfo(Channel, "Start Stream -- Overridden stream type does not contain audio playback. Removing audio formats");
                    return GetAudioFormatsImpl(null, returnEmptyList: true);
                }
            }
            else
                return GetAudioFormatsImpl(audioInfos);
        }

        //This function returns video formats supported by upstream host; if an override stream type without video playback
        // is in place, an empty list is passed down to Native layer.
        private VideoInfoForNative[] GetVideoFormats( VideoInfo[] videoInfos = null )
        {
            // As in GetAudioFormats, only the override letters decide whether video formats
            // survive.
            StreamType streamType = StreamType.Invalid;
            string override_stream_type = Environment.GetEnvironmentVariable("override_stream_type");
            if (!String.IsNullOrEmpty(override_stream_type))
            {
                GetOverrideStreamType(override_stream_type, ref streamType);

                if (streamType.HasFlag(StreamType.VideoPlayback))
                {
                    return GetVideoFormatsImpl(videoInfos);
                }
                else
                {
                    WCHostLogging.LogInfo(Channel, "Start Stream -- Overridden stream type does not contain video. Removing video formats");
                    return GetVideoFormatsImpl(null, returnEmptyList: true);
                }
            }
            else
                return GetVideoFormatsImpl(videoInfos);
        }

        /// <summary>
        /// Three cases. Given formats are converted one to one, in order. An empty array is
        /// returned when returnEmptyList is set. A null input without that flag falls through to
        /// the environment-variable overload.
        /// </summary>
        private AudioInfoForNative[] GetAudioFormatsImpl(AudioInfo[] audioInfos, bool returnEmptyList = false)
        {
            AudioInfoForNative[] audioInfoNativeArray;

            if (audioInfos != null && !returnEmptyList)
            {
                audioInfoNativeArray = new AudioInfoForNative[audioInfos.Length];

                int i = 0;
                foreach (AudioInfo audioInfo in audioInfos)
                {
                    AudioInfoForNative audioInfoForNative = new AudioInfoForNative()
                    {
                        ChannelCount = audioInfo.ChannelCount,
                        SampleRate = audioInfo.SampleRate
                    };

                    // Every BitDepth string, "S16LE" included, maps to 16. The other values are
                    // copied unchanged.
                    switch (audioInfo.BitDepth)
                    {
                        case "S16LE":
                        default:
                            audioInfoForNative.BitDepth = 16;
                            break;
                    }

                    audioInfoNativeArray[i++] = audioInfoForNative;
                }
            }
            else if (returnEmptyList)
            {
                audioInfoNativeArray = Array.Empty<AudioInfoForNative>();
            }
            else
            {
                return GetAudioFormatsImpl();
            }

            return audioInfoNativeArray;
        }

        /// <summary>
        /// Reads numbered groups starting at 1 and stops at the first index whose
        /// test_a_chan_count_ variable is missing or empty. If groups 1, 2 and 4 are set, only two
        /// formats are returned. A missing bit-depth or rate variable becomes 0, because
        /// Convert.ToInt32 of a null string returns 0. Non-numeric text throws FormatException.
        /// </summary>
        private AudioInfoForNative[] GetAudioFormatsImpl()
        {
            List<AudioInfoForNative> audioFormats = new List<AudioInfoForNative>();

            int j = 1;

            while (true)
            {
                string channelCount = Environment.GetEnvironmentVariable("test_a_chan_count_" + j);

                if (String.IsNullOrEmpty(channelCount))
                {
                    break;
                }

                AudioInfoForNative audioInfoForNative = new AudioInfoForNative()
                {
                    ChannelCount = Convert.ToInt32(channelCount),
                        BitDepth = Convert.ToInt32(Environment.GetEnvironmentVariable("test_a_sample_bit_depth_" + j)),
                        SampleRate = Convert.ToInt32(Environment.GetEnvironmentVariable("test_a_sample_rate_" + j))
                };
                audioFormats.Add(audioInfoForNative);
                j++;
            }

            return audioFormats.ToArray();
        }

        /// <summary>
        /// Copies frame rate, width and height one to one. The empty-list and null-fallback rules
        /// match GetAudioFormatsImpl.
        /// </summary>
        private VideoInfoForNative[] GetVideoFormatsImpl(VideoInfo[] videoInfos, bool returnEmptyList = false)
        {
            VideoInfoForNative[] videoInfoNativeArray;

            if (videoInfos != null && !returnEmptyList)
            {
                videoInfoNativeArray = new VideoInfoForNative[videoInfos.Length];

                int i = 0;
                foreach (VideoInfo videoInfo in videoInfos)
                {
                    VideoInfoForNative videoInfoForNative = new VideoInfoForNative()
                    {
                        FramesPerSecond = videoInfo.FramesPerSecond,
                        VWidth = videoInfo.VWidth,
                        VHeight = videoInfo.VHeight
                    };

                    videoInfoNativeArray[i++] = videoInfoForNative;
                }
            }
            else if (returnEmptyList)
            {
                videoInfoNativeArray = Array.Empty<VideoInfoForNative>();
            }
            else
            {
                return GetVideoFormatsImpl();
            }

            return videoInfoNativeArray;
        }

        /// <summary>
        /// Uses the same numbering rule, keyed on test_frames_per_second_. A missing height or
        /// width variable becomes 0.
        /// </summary>
        private VideoInfoForNative[] GetVideoFormatsImpl()
        {
            List<VideoInfoForNative> videoFormats = new List<VideoInfoForNative>();
            int j = 1;

            while (true)
            {
                string framesPerSecond = Environment.GetEnvironmentVariable("test_frames_per_second_" + j);

                if (String.IsNullOrEmpty(framesPerSecond))
                {
                    break;
                }

                VideoInfoForNative videoInfoForNative = new VideoInfoForNative()
                {
                    FramesPerSecond = Convert.ToInt32(framesPerSecond),
                        VHeight = Convert.ToInt32(Environment.GetEnvironmentVariable("test_v_height_" + j)),
                        VWidth = Convert.ToInt32(Environment.GetEnvironmentVariable("test_v_width_" + j))
                };
                videoFormats.Add(videoInfoForNative);
                j++;
            }

            return videoFormats.ToArray();
        }

        /// <summary>
        /// Only the first format is checked, and only its BitDepth string is used. Channels and
        /// rate are fixed. For example, a first format with BitDepth "S16LE" gives "audio/x-raw,
        /// channels=1, rate=48000, format=S16LE". Null, empty or a null first element gives "",
        /// which turns off the microphone stream in Connect.
        /// </summary>
        private string GetAudioCaps(AudioInfo[] audioInfos)
        {
            StringBuilder builder = new StringBuilder();
            if (audioInfos != null && audioInfos.Length > 0 && audioInfos[0] != null)
            {
                builder.Append("audio/x-raw, channels=");
                builder.Append("1");
                builder.Append(", rate=48000");
                builder.Append(", format=");
                builder.Append(audioInfos[0].BitDepth);
            }

            string audioCaps = builder.ToString();
            WCHostLogging.LogInfo(Channel, "Pipeline audio caps string: " + audioCaps);
            return audioCaps;
        }

        /// <summary>
        /// Returns the same NV12 caps string whatever formats are passed, so Connect never sees an
        /// empty video caps string.
        /// </summary>
        private string GetVideoCaps(VideoInfo[] videoInfos)
        {
            StringBuilder builder = new StringBuilder("video/x-raw, format=NV12");

            string videoCaps = builder.ToString();
            WCHostLogging.LogInfo(Channel, "Pipeline video caps string: " + videoCaps);
            return videoCaps;
        }

        /// <summary>
        /// AND with the complement clears only the AudioPlayback bits and leaves every other flag
        /// as it was.
        /// </summary>
        private static void RemoveAudioPlayback(ref StreamType streamType)
        {
            streamType = streamType & ~(StreamType.AudioPlayback);
        }

        private static void RemoveVideoPlayback(ref StreamType streamType)
        {
            streamType = streamType & ~(StreamType.VideoPlayback);
        }

        /// <summary>
        /// Accepts 1 through 7 inclusive. Anything else makes SetStreamType fail unless an override
        /// is set.
        /// </summary>
        private bool IntStreamTypeWithinBounds(int type)
        {
            return type >= 1 && type <= 7;
        }

        /// <summary>
        /// Disables every Camera-class device whose DeviceID matches neither virtual device ID and
        /// records it for later restore; matching devices are left as they are. The list is cleared
        /// first, so records from an earlier call that were never restored are dropped.
        /// </summary>
        private void ActivateVirtualDevices()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(QueryAVDevices))
            {
                listOfDisabledDevices.Clear();

                try
                {
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        // This flag doubles as the enable state passed to SetDeviceEnabled below,
                        // so false there disables the device.
                        bool deviceIsEnabled = queryObj[DeviceIdKey].ToString() == VirtualVideoDeviceDeviceId || 
                                                queryObj[DeviceIdKey].ToString() == VirtualAudioDeviceDeviceId;

                        WCHostLogging.LogInfo(Channel, $"{nameof(ActivateVirtualDevices)} -- PNP Class: {queryObj["PNPClass"]} | {queryObj["Caption"]} | { queryObj[ClassGuidKey]} | { queryObj[DeviceIdKey]} | IsEnabled = { deviceIsEnabled}");

                        Guid classguid = Guid.Parse(queryObj[ClassGuidKey].ToString());
                        string instanceId = queryObj[DeviceIdKey].ToString();

                        if (!String.IsNullOrEmpty(classguid.ToString()) && !String.IsNullOrEmpty(instanceId))
                        {
                            if (!deviceIsEnabled)
                            {
                                DeviceHelper.SetDeviceEnabled(classguid, instanceId, deviceIsEnabled);
                                listOfDisabledDevices.Add(new DisabledDevices(classguid, instanceId));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    WCHostLogging.LogError(Channel, $"{nameof(ActivateVirtualDevices)} -- Exception: {e}");
                }
            }
        }

        /// <summary>
        /// Enables each recorded device again. The list is cleared only when every call succeeds.
        /// An exception partway leaves the whole list, including devices already enabled, for the
        /// next call to retry.
        /// </summary>
        private void DisposeVirtualDevices()
        {
            try
            {
                foreach (DisabledDevices item in listOfDisabledDevices)
                {
                    DeviceHelper.SetDeviceEnabled(item.ClassGuid, item.InstanceId, true);
                }

                listOfDisabledDevices.Clear();
            }
            catch (Exception e)
            {
                WCHostLogging.LogError(Channel, $"{nameof(DisposeVirtualDevices)} -- Exception: {e}");
            }
        }

        /// <summary>
        /// Tracing here means gst_tracing equals "on", ignoring case. A missing
        /// perfReportingThreshold variable gives a threshold of 0, because Convert.ToInt32 of a
        /// null string returns 0. Each enabled call replaces PerfMetrics with a new, empty list.
        /// </summary>
        private void InitializePerfReporting()
        {
            _mIsTracingEnabled = string.Compare(Environment.GetEnvironmentVariable("gst_tracing"), "on", StringComparison.OrdinalIgnoreCase) == 0;
            if (_mIsTracingEnabled)
            {
                PerfMetrics = new List<PerfMetric>();
                PerfReportingThreshold = Convert.ToInt32(Environment.GetEnvironmentVariable("perfReportingThreshold"));
                WCHostReporting.SetPerformanceReportingThreshold(PerfReportingThreshold);
            }
        }

        /// <summary>
        /// The method-group assignments create new delegate objects. The GCHandles keep them alive
        /// for as long as native code holds the registered pointers. Each call overwrites the
        /// static handle fields with new handles.
        /// </summary>
        private void SetManagedToUnmanagedCallbacks()
        {
            _errorCallback = OnErrorHandler;
            _gcErrorHandle = GCHandle.Alloc(_errorCallback);

            WCHostLogging.LogInfo(Channel, "Calling SetErrorCallback");
            WCHostReporting.SetErrorCallback(_errorCallback);

            if (_mIsTracingEnabled)
            {
                _perfMetricCallback = OnPerfMetricHandler;
                _gcPerfHandle = GCHandle.Alloc(_perfMetricCallback);
                WCHostReporting.SetPerfMetricCallback(_perfMetricCallback);
            }
        }

        /// <summary>
        /// Converts the native error data with ErrorReport.GetReport and forwards it to the client.
        /// Nothing is sent when no callback channel is set.
        /// </summary>
        private static void OnErrorHandler(IntPtr dataPtr)
        {
            ErrorReport report = ErrorReport.GetReport(dataPtr);
            StreamerCallback?.ErrorEvent(report);
        }

        /// <summary>
        /// Builds a report from the type and text, with an empty string as the middle argument, and
        /// sends it through the client channel when one is set.
        /// </summary>
        private static void SendErrorReport(ErrorReport.ErrorTypeEnum errorType, string errorInfo)
        {
            ErrorReport report = ErrorReport.CreateReport(errorType, String.Empty, errorInfo);
            StreamerCallback?.ErrorEvent(report);
        }

        /// <summary>
        /// Buffers each metric and sends a batch when the count reaches the threshold exactly. With
        /// a threshold of 50, the 50th metric sends an array of 50 and clears the list. With a
        /// threshold of 0, the count after an add is at least 1, so metrics accumulate without
        /// being sent.
        /// </summary>
        private static void OnPerfMetricHandler(IntPtr dataPtr)
        {
            PerfMetrics.Add(PerfMetric.GetMetric(dataPtr));

            if (PerfMetrics.Count == PerfReportingThreshold)
            {
                StreamerCallback?.PMetricEvent(PerfMetrics.ToArray());
                PerfMetrics.Clear();
            }
        }

        /// <summary>
        /// The IsAllocated checks stop a second Disconnect from freeing a handle twice, which would
        /// throw InvalidOperationException. The metric handle is freed only while tracing is still
        /// on.
        /// </summary>
        private void FreeManagedToUnmanagedCallbacks()
        {
            if (_gcErrorHandle.IsAllocated)
            {
                _gcErrorHandle.Free();
            }

            if (_mIsTracingEnabled && _gcPerfHandle.IsAllocated)
            {
                _gcPerfHandle.Free();
            }
        }

        /// <summary>
        /// Fills the ref decisions from the native plugged state and the supplied formats. Already
        /// plugged combined audio means no audio action. No audio formats means the speaker alone,
        /// if it is not already plugged. Otherwise the combined device is chosen. For the camera,
        /// false means do not plug; PlugAvDrivers never unplugs on false.
        /// </summary>
        private void DetermineDriversToPlugOrUnplugInSession(VideoInfo[] videoInfos, AudioInfo[] audioInfos,
                                                             ref bool? plugCombinedSpeakerMicrophone, ref bool? plugSpeaker, ref bool? plugCamera)
        {
            // Null, empty, or a null first element all count as no formats. Elements after the
            // first are not examined.
            bool noAudioFormatsProvided = (audioInfos == null || audioInfos.Length == 0) || (audioInfos[0] == null);

            if (Imports.IsCombinedSpeakerAndMicrophonePlugged())
            {
                WCHostLogging.LogWarn(Channel, $"{nameof(DetermineDriversToPlugOrUnplugInSession)} -- Combined Speaker and microphone are already plugged. Skipping.");
            }
            else if (noAudioFormatsProvided)
            {
                WCHostLogging.LogWarn(Channel, $"{nameof(DetermineDriversToPlugOrUnplugInSession)} -- Not plugging microphone because audio formats were not provided.");

                if (!Imports.IsSpeakerPlugged())
                {
                    plugSpeaker = true;
                }
            }
            else
            {
                plugCombinedSpeakerMicrophone = true;
            }

            bool noVideoFormatsProvided = (videoInfos == null || videoInfos.Length == 0) || (videoInfos[0] == null);

            // An already plugged camera with formats leaves plugCamera null. Without formats it
            // sets false. Either way, no plug attempt follows.
            if (Imports.IsCameraPlugged())
            {
                if (noVideoFormatsProvided)
                {
                    plugCamera = false;
                }
                else
                {
                    WCHostLogging.LogWarn(Channel, $"{nameof(DetermineDriversToPlugOrUnplugInSession)} -- Camera is already plugged. Skipping.");
                }
            }
            else
            {
                if (noVideoFormatsProvided)
                {
                    plugCamera = false;
                    WCHostLogging.LogWarn(Channel, $"{nameof(DetermineDriversToPlugOrUnplugInSession)} -- Not plugging camera because video formats were not provided.");
                }
                else
                {
                    plugCamera = true;
                }
            }
        }

        /// <summary>
        /// Each plugged-state query is independent, so the combined device and the speaker can both
        /// be flagged. The else-if in UnplugAvDrivers then unplugs only the combined device.
        /// </summary>
        private void DetermineDriversToUnplug(ref bool unplugCombinedSpeakerMicrophone, ref bool unplugSpeaker, ref bool unplugCamera)
        {
            if (Imports.IsCombinedSpeakerAndMicrophonePlugged())
            {
                unplugCombinedSpeakerMicrophone = true;
            }
            else
            {
                WCHostLogging.LogWarn(Channel, $"{nameof(DetermineDriversToUnplug)} -- Combined speaker and microphone were not plugged. Skipping.");
            }

            if (Imports.IsSpeakerPlugged())
            {
                unplugSpeaker = true;
            }
            else
            {
                WCHostLogging.LogWarn(Channel, $"{nameof(DetermineDriversToUnplug)} -- Speaker was not plugged. Skipping.");
            }

            if (Imports.IsCameraPlugged())
            {
                unplugCamera = true;
            }
            else
            {
                WCHostLogging.LogWarn(Channel, $"{nameof(DetermineDriversToUnplug)} -- Camera was not plugged. Skipping.");
            }

        }
    }
}
