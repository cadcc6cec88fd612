/*
 * Exposes a native transmitter library to .NET as one static facade for receiver discovery and
 * query, connecting, starting and stopping video and audio, video encoder settings, mute, logging
 * and encryption switches, all forwarded through the P/Invoke declarations in Native. The static
 * constructor wires a Messaging instance so its outbound text flows through Send, which copies
 * UTF-8 bytes into unmanaged memory for the native send call. Initialize registers OnStatusHandler
 * as the native callback. MessageReceived payloads are decoded and fed into Messaging, whose
 * requests and notifications are relayed to the public events; every other status passes through
 * OnStatus, which tells Messaging about disconnects, and then raises StatusChanged. Video settings
 * live in one shared DeviceVideoParameters value that each setter changes and then resends whole,
 * and native int results are judged by IsSuccessful.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace m360.net
{
    using m360.net.messaging;
    using m360.net.messaging.data;
    using m360.net.messaging.receiver;
    using m360.net.messaging.session;

    public static class M360Tx
    {
        /// <summary>
        /// Holds the delegate handed to the native library in Initialize; keeping it in a static
        /// field keeps it reachable, so the garbage collector cannot reclaim it while native code
        /// may still call the function pointer built from it.
        /// </summary>
        private static readonly StatusHandler OnStatusCallback;

        /// <summary>
        /// Set to 47000 in the static constructor and used by every overload that takes no port.
        /// </summary>
        public static readonly ushort DefaultPort;

        /// <summary>
        /// Reads and writes the timeout of the shared Messaging instance, which the static
        /// constructor creates with 15 seconds.
        /// </summary>
        public static TimeSpan MessageTimeout
        {
            get
            {
                return Messaging.Timeout;
            }
            set
            {
                Messaging.Timeout = value;
            }
        }

        /// <summary>
        /// Defaults to a function returning TimeSpan.Zero; Now invokes it on each read, so
        /// assigning null makes Now throw.
        /// </summary>
        public static Func<TimeSpan> ReferenceClock { get; set; }

        public static TimeSpan Now => ReferenceClock();
        
        /// <summary>
        /// Formats the native last error as its enum name plus eight hex digits, for example
        /// "InvalidParameter [0x00010001]"; for values shared by several names, the printed name
        /// may be any of them.
        /// </summary>
        public static string Error
        {
            get
            {
                var status = Native.getLastError();

                return $"{status} [0x{(int)status:x8}]";
            }
        }
        
        /// <summary>
        /// Same native last error as Error, as a bare integer.
        /// </summary>
        public static int LastErrorCode => (int)Native.getLastError();
    
        /// <summary>
        /// Fills a fresh zeroed struct by ref through the native metrics call; the native return
        /// value is not checked here, so the caller always gets a struct, starting from zero Fps
        /// and Bps.
        /// </summary>
        public static M360Metrics Metrics
        {
            get
            {
                var metrics = default(M360Metrics);

                Native.queryMetrics(ref metrics);

                return metrics;
            }
        }

        /// <summary>
        /// Write-only; null, empty or whitespace values are ignored without touching the native
        /// side, others are logged at info level and then passed to the native library as an ANSI
        /// string.
        /// </summary>
        public static string DeviceId
        {
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                Logging.Info("m360.tx.device.id= " + value);

                Native.setDeviceId(value);
            }
        }
        
        /// <summary>
        /// Sinks for the wrapper's log lines; the static constructor installs no-op delegates, so
        /// log calls made before a host assigns its own are dropped. Assigning null makes later log
        /// calls throw.
        /// </summary>
        public static class Logging
        {
            static Logging()
            {
                Debug = _ => { };

                Info = _ => { };

                Error = _ => { };
            }

            public static Action<string> Debug { get; set; }

            public static Action<string> Info { get; set; }

            public static Action<string> Error { get; set; }
        }

        /// <summary>
        /// Both hooks default to the identity function, so input passes through unchanged until a
        /// host replaces them.
        /// </summary>
        public static class DataProtection
        {
            static DataProtection()
            {
                Hash = input => input;

                HashForLogs = input => input;
            }

            public static Func<string, string> Hash { get; set; }

            public static Func<string, string> HashForLogs { get; set; }
        }

        /// <summary>
        /// Each member is a single bit, so positions can be combined with bitwise OR; None is zero
        /// and means no position.
        /// </summary>
        [Flags]
        public enum ScreenPosition
        {
            None = 0,
            Auto = 1,
            Fullscreen = 2,
            FourUpperLeft = 4,
            FourUpperRight = 8,
            FourLowerLeft = 16,
            FourLowerRight = 32,
            SixUpperLeft = 64,
            SixUpperRight = 128,
            SixCenterRight = 256,
            SixLowerLeft = 512,
            SixLowerCenter = 1024,
            SixLowerRight = 2048,
            NineUpperLeft = 4096,
            NineUpperCenter = 8192,
            NineUpperRight = 16384,
            NineCenterLeft = 32768,
            NineCenter = 65536,
            NineCenterRight = 131072,
            NineLowerLeft = 262144,
            NineLowerCenter = 524288,
            NineLowerRight = 1048576,
        }

        /// <summary>
        /// Members are consecutive small numbers rather than single bits, so they are compared as
        /// whole values.
        /// </summary>
        [Flags]
        public enum ScreenPositionLayout
        {
            None = 0x0,
            Mixed = 0x1,
            Fullscreen = 0x2,
            FourScreen = 0x3,
            SixScreen = 0x4,
            NineScreen = 0x5,
        }

        /// <summary>
        /// Codes above 4 carry a group in the high 16 bits and a step in the low 16: 0x0001
        /// parameter and environment errors, 0x0002 and 0x0003 the Be groups, 0x0004 connection,
        /// 0x0005 start (0x1000 added for audio), 0x0006 playback control, 0x0007 stop, 0x0008
        /// disconnect and 0x0009 inbound message. Several names share one value.
        /// </summary>
        public enum StatusCodes
        {
            Success = 0,
            Failure = 1,
            NotInitialized = 2,
            Expired = 3, 
            Network =	4,       
            InvalidParameter = 0x0001_0001,
            BonjourNotInstalled = 0x0001_0002,
            BonjourNotRunning = 0x0001_0003,	
            Notinitialized = 0x0001_0004,	
            TcpPortOccupied = 0x0001_0005,	
            NotInSession = 0x0001_0006,	
            PreviousSessionQuitting = 0x0001_0007,	
            FailedToMirror = 0x0001_0008,	
            CannotExtend = 0x0001_0009,	
            DisplayOutOfIndex = 0x0001_000A,
            DisplayStillBusy = 0x0001_000B,
            EncryptConnect = 0x0001_000C,	
            EncryptValidate = 0x0001_000D,
            BeFailure = 0x0002_0001,
            BeInvalidLanguage = 0x0002_0002,
            BeInvalidMidCategory = 0x0002_0003,
            BeRequiredMidFailure = 0x0002_0004,	
            BeUpdateMidInfoFailure = 0x0002_0005,
            BeOpFailure = 0x0003_0001,
            BeOpNullParam = 0x0003_0002,
            BeOpInvalidParam = 0x0003_0003,	
            BeOpInvalidToken = 0x0003_0004,
            BeOpInvalidData = 0x0003_0005,	
            ConnectionBegin = 0x0004_0000,
            ConnectionSocket = 0x0004_0001,
            ConnectionNetwork = 0x0004_0002,
            ConnectionTimedout = 0x0004_0003,
            ConnectTransfer = 0x0004_0004,
            ConnectionReceive = 0x0004_0005,
            ConnectionContext = 0x0004_0006,
            ConnectionChannel = 0x0004_0007,
            ConnectionEnd = 0x0004_0008,
            StartBegin = 0x0005_0000,
            StartSocket = 0x0005_0001,
            StartNetwork = 0x0005_0002,
            StartHandshake0 = 0x0005_0003,
            StartHandshake1 = 0x0005_0004,
            StartHandshake2 = 0x0005_0005,
            StartAuthorizationRequired = 0x0005_0006,
            StartAuthorizationFailed = 0x0005_0007,
            StartNoAudio = 0x0005_0008,
            StartNoHeartbeat = 0x0005_0009,
            StartNoVideo = 0x0005_000A,
            StartBadSource = 0x0005_000B,
            StartBadNetwork = 0x0005_000C,
            StartEnd = 0x0005_000D,
            StartAudioBegin = 0x0005_1000,
            StartAudioSourceError = 0x0005_1001,
            StartAudioDeviceNotFound = 0x0005_1002,
            StartAudioAuthRequire = 0x0005_1003,
            StartAudioAuthFail = 0x0005_1004,
            StartAudioEncoderError = 0x0005_1005,
            StartAudioConnectFail = 0x0005_1006,
            StartAudioSocketError = 0x0005_1007,
            StartAudioHandshake0 = 0x0005_1008,
            StartAudioHandshake1 = 0x0005_1009,
            StartAudioHandshake2 = 0x0005_100A,
            StartAudioBadNetwork = 0x0005_100B,
            StartAudioEnd = 0x0005_100D,
            Pause = 0x0006_0000,
            Disconnect = 0x0006_0001,
            Mute = 0x0006_0002,
            Unmute = 0x0006_0003,
            Resume = 0x0006_0004,
            StopBegin = 0x0007_0000,
            /// <summary>
            /// StopBegin and StopVideoBegin share 0x0007_0000, and StopEnd and StopVideoEnd share
            /// 0x0007_0001, so a switch can list only one name of each pair or it will not compile.
            /// </summary>
            StopVideoBegin = 0x0007_0000,
            StopEnd = 0x0007_0001,
            StopVideoEnd = 0x0007_0001,
            StopAudioBegin = 0x0007_1000,
            StopAudioEnd = 0x0007_1001,
            DisconnectBegin = 0x0008_0000,
            DisconnectEnd = 0x0008_0001,
            /// <summary>
            /// OnStatusHandler routes this code only to Messaging; StatusChanged subscribers never
            /// see it.
            /// </summary>
            MessageReceived = 0x0009_0000,

            /// <summary>
            /// The names the sender (Crestron.Zalbera.Selrono) and the test presenter
            /// (m360.net.client) use for the codes above. SessionClosed and DeviceRemoved have no
            /// code above, so they take the next values of the audio stop group.
            /// </summary>
            SenderControlPlayFailed = StartNoVideo,
            /// <summary>
            /// Each alias equals an existing code, so comparing a callback status with
            /// SenderControlPlayStopped also matches StopVideoEnd, StopEnd and AppStopPlaying, all
            /// 0x0007_0001.
            /// </summary>
            SenderControlPlayStopped = StopVideoEnd,
            SenderControlNetworkDisconnect = ConnectionNetwork,
            SenderControlDeviceDisconnect = Disconnect,
            ZalbeRaSenderSessionDisconnect = DisconnectEnd,
            ZalbeRaSenderSessionProjectPlayInfoChanged = StartEnd,
            ZalbeRaSenderPeripheralAudioPlayStarted = StartAudioEnd,
            ZalbeRaSenderPeripheralAudioPlayStopped = StopAudioEnd,
            ZalbeRaSenderPeripheralAudioPlayFailed = StartAudioConnectFail,
            ZalbeRaSenderPeripheralAudioDeviceNotFound = StartAudioDeviceNotFound,
            ZalbeRaSenderPeripheralAudioDeviceOpenFailed = StartAudioSourceError,
            ZalbeRaSenderPeripheralAudioFormatNotSupported = StartAudioEncoderError,
            ZalbeRaSenderPeripheralAudioNetworkDisconnect = StartAudioBadNetwork,
            ZalbeRaSenderPeripheralAudioConnectionLost = StartAudioSocketError,
            ZalbeRaSenderPeripheralAudioSessionClosed = 0x0007_1002,
            ZalbeRaSenderPeripheralAudioDeviceRemoved = 0x0007_1003,
            /// <summary>
            /// ConnectionLost and TxDisconnected equal DisconnectEnd and Disconnect, so those
            /// statuses also hit the disconnect case in OnStatus.
            /// </summary>
            Connected = ConnectionEnd,
            ConnectionLost = DisconnectEnd,
            AppStartedPlaying = StartEnd,
            AppStopPlaying = StopVideoEnd,
            TxStopPlaying = StopVideoBegin,
            TxPausedPlaying = Pause,
            TxDisconnected = Disconnect
        }

        /// <summary>
        /// The convention comes from Native.Calls, so the managed callback matches the imported
        /// functions; data is a raw pointer whose meaning depends on status, and for
        /// MessageReceived it points to a Message struct read by ToString(IntPtr).
        /// </summary>
        [UnmanagedFunctionPointer(Native.Calls)]
        public delegate void StatusHandler(StatusCodes status, IntPtr data);

        /// <summary>
        /// Raised inside the native callback for every status except MessageReceived, after
        /// OnStatus has run; subscriber exceptions are caught and logged by RaiseStatus.
        /// </summary>
        public static event StatusHandler StatusChanged;

        /// <summary>
        /// Packed with no padding, so the two fields map straight onto the layout filled by
        /// queryMetrics; field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct M360Metrics
        {
            public uint Fps;
            public uint Bps;

            public override string ToString()
            {
                return $"Metrics[fps: {Fps} · bps: {Bps}]";
            }
        }

        /// <summary>
        /// Filled by the native query and discovery calls. The name, version and product name
        /// arrive as fixed-size raw byte buffers, while address and port arrive as fixed-size
        /// character buffers. Normalize decodes the byte buffers into Name, Version and ProductName
        /// only after a successful call; until then those properties stay null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceEntry
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] name;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Address;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Port;
            
            public int Product;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 76)]
            public byte[] version;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            public byte[] productName;


            public string Name { get; set; }

            public string Version { get; set; }

            public string ProductName { get; set; }

            public override string ToString()
            {
                return $"DeviceEntry[name: {Name} · address: {Address} · port: {Port} · product: {Product} · version: {Version} · product-name: {ProductName}]";
            }
        }

        /// <summary>
        /// Mid is marshaled as a pointer to an ANSI string, followed inline by a full DeviceEntry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct QueryResults
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string Mid;

            public DeviceEntry Entry;

            public override string ToString()
            {
                return $"QueryResults[mid: {Mid} · entry: {Entry}]";
            }
        }

        /// <summary>
        /// Passed by value to connect and startVideo; the marshaler copies the two strings into
        /// temporary ANSI buffers for the duration of the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceParameters
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string Password;

            [MarshalAs(UnmanagedType.LPStr)]
            public string Address;

            public ushort Port;

            public ushort Display;

            public override string ToString()
            {
                return $"DeviceParameters[password: {Password} · address: {Address} · port: {Port} · display: {Display}]";
            }
        }

        /// <summary>
        /// Id is marshaled as a UTF-16 string pointer while Password and Address are ANSI, so one
        /// struct carries two string widths.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceAudioParameters
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Id;
            
            [MarshalAs(UnmanagedType.LPStr)]
            public string Password;

            [MarshalAs(UnmanagedType.LPStr)]
            public string Address;

            public ushort Port;

            public override string ToString()
            {
                return $"DeviceParameters[password: {Password} · address: {Address} · port: {Port} · audio: {Id}]";
            }
        }

        /// <summary>
        /// The single shared copy lives in _videoProperties. KeyInterval is a count of frames, not
        /// a time, and BufferMode -1 is what the static constructor and ClearVideoProperties set.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceVideoParameters
        {
            public uint Fps;

            public uint Width;

            public uint Height;

            public uint Bitrate;

            public uint KeyInterval;


            public int BufferMode;

            public override string ToString()
            {
                return $"DeviceVideoParameters[fps: {Fps} · width: {Width} · height: {Height} · bitrate: {Bitrate} · key-interval: {KeyInterval} · buffer-mode: {BufferMode}]";
            }
        }

        public enum MouseRenderMode
        {
            SourceRender = -1,
            ReceiverRender = 0
        }

        /// <summary>
        /// Key-frame spacing as a time, one second by default; VideoFps and VideoKeyInterval turn
        /// it into a frame count using the current fps.
        /// </summary>
        private static TimeSpan _videoKeyInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// All three helpers always run string.Format, even with no parameters, so literal braces
        /// in the text must be doubled or Format throws.
        /// </summary>
        internal static void WriteLogDebug(string format, params object[] parameters)
        {
            Logging.Debug(string.Format(format, parameters));
        }

        internal static void WriteLogInfo(string format, params object[] parameters)
        {
            Logging.Info(string.Format(format, parameters));
        }

        internal static void WriteLogError(string format, params object[] parameters)
        {
            Logging.Error(string.Format(format, parameters));
        }

        /// <summary>
        /// The one Messaging instance carrying the text protocol over the native send and receive
        /// path; assigned once in the static constructor.
        /// </summary>
        private static readonly Messaging Messaging;

        /// <summary>
        /// Field initializers such as _videoKeyInterval, DefaultDiscoverWaitPeriod and
        /// VersionExpression run before this body. Messaging's outbound event is tied to Send, and
        /// its request and notification events are tied to the private handlers that answer
        /// heartbeats or relay to the public events. KeyInterval 0 and BufferMode -1 match what
        /// ClearVideoProperties sets.
        /// </summary>
        static M360Tx()
        {
            // The method-group conversion creates the delegate once, and Initialize passes this
            // same instance on every call.
            OnStatusCallback = OnStatusHandler;

            DefaultPort = 47000;

            Messaging = new Messaging(TimeSpan.FromSeconds(15));
            // Outbound path: text from Messaging goes through Send to the native send call; this
            // lambda discards Send's int result.
            Messaging.OutboundMessage += (messaging, message) => Send(message);
            Messaging.TransportCommandRequested += OnTransportCommandRequested;
            Messaging.ReceiverProjectionStatusUpdate += OnProjectionStatusUpdate;
            Messaging.HeartbeatRequested += OnHeartbeatRequested;
            Messaging.SessionVolumeChanged += OnVolumeChanged;
            Messaging.SessionMuteChanged += OnMuteChanged;

            ReferenceClock = () => TimeSpan.Zero;

            _videoProperties.KeyInterval = 0;
            _videoProperties.BufferMode = -1;
        }

        /// <summary>
        /// Subscribers get a RequestTransaction and must answer it themselves with Success or
        /// Error; OnTransportCommandRequested answers only when nobody is subscribed or the handler
        /// throws.
        /// </summary>
        public static event Action<RequestTransaction<TransportCommandRequest, TransportCommandResponse>> TransportCommandRequested;

        public static event Action<ReceiverProjectionStatus> ProjectionStatusUpdate;

        public static event Action<float> VolumeChanged;

        public static event Action<bool> MuteChanged;

        /// <summary>
        /// Registers OnStatusCallback as the native status callback, through which StatusChanged
        /// events and inbound messages arrive.
        /// </summary>
        public static int Initialize()
        {
            return Native.initialize(OnStatusCallback);
        }

        public static int Close()
        {
            return Native.close();
        }

        public static int Query(string address, out DeviceEntry entry)
        {
            return Query(address, DefaultPort, out entry);
        }

        /// <summary>
        /// Builds an entry holding only the target address and the port as decimal text, then lets
        /// the native query fill in the rest.
        /// </summary>
        public static int Query(string address, ushort port, out DeviceEntry entry)
        {
            entry = new DeviceEntry
                    {
                        Address = address,
                        Port = port.ToString()
                    };

            return Query(ref entry);
        }

        /// <summary>
        /// entry is both input (Address, Port) and output. Normalize runs only when the result is
        /// above zero, so on failure Name, Version and ProductName keep whatever they held before.
        /// </summary>
        public static int Query(ref DeviceEntry entry)
        {
            var result = Native.query(ref entry);

            if (IsSuccessful(result))
            {
                Normalize(ref entry);
            }

            return result;
        }

        private static readonly TimeSpan DefaultDiscoverWaitPeriod = TimeSpan.FromSeconds(3.5);
        
        public static int Discover(out DeviceEntry[] entries)
        {
            return Discover(out entries, DefaultDiscoverWaitPeriod);
        }

        /// <summary>
        /// Allocates a native discovery handle, blocks the calling thread for wait (skipped when
        /// wait is zero or negative), then reads the count and each entry by index. The finally
        /// frees the handle on every path after allocation. Because it reassigns result, a normal
        /// completion returns discoverFree's result, while an early return inside try keeps
        /// discoverGetCount's result, since the return value is fixed before finally runs.
        /// </summary>
        public static int Discover(out DeviceEntry[] entries, TimeSpan wait)
        {
            var handle = IntPtr.Zero;

            var result = Native.discover(ref handle);
            if (!IsSuccessful(result))
            {
                // Allocation failed, so there is no handle to free; the caller gets an empty
                // array, never null.
                return DefaultDiscoverResult(result, out entries);
            }

            if (wait > TimeSpan.Zero)
            {
                Thread.Sleep(wait);
            }

            try
            {
                var size = 0;
                result = Native.discoverGetCount(handle, ref size);
                // With a count of zero and a successful count call, the caller gets that
                // successful result and an empty array.
                if (!IsSuccessful(result) ||
                    size == 0)
                {
                    return DefaultDiscoverResult(result, out entries);
                }

                entries = new DeviceEntry[size];
                for (var index = 0; index < size; ++index)
                {
                    var entry = default(DeviceEntry);

                    result = Native.discoverGetNext(handle, index, ref entry);
                    // A failed read leaves that slot as default(DeviceEntry) with null strings,
                    // and the loop moves on to the next index.
                    if (IsSuccessful(result))
                    {
                        Normalize(ref entry);
                        entries[index] = entry;
                    }
                }
            }
            finally
            {
                result = Native.discoverFree(handle);
            }

            return result;
        }

        /// <summary>
        /// Always yields a zero-length array, so entries is never null on these paths.
        /// </summary>
        private static int DefaultDiscoverResult(int result, out DeviceEntry[] entries)
        {
            entries = new DeviceEntry[0];

            return result;
        }

        public static int Connect(string address, string passcode, ushort display)
        {
            return Connect(address, DefaultPort, passcode, display);
        }

        /// <summary>
        /// The display number is passed to the native connect call unchanged, along with the
        /// address, port and passcode.
        /// </summary>
        public static int Connect(string address, ushort port, string passcode, ushort display)
        {
            var param = new DeviceParameters
                        {
                            Address = address,
                            Port = port,
                            Password = passcode,
                            Display = display
                        };

            return Native.connect(param);
        }

        public static int Disconnect()
        {
            return Native.disconnect();
        }

        public static int StartVideo(string address, string passcode, ushort display)
        {
            return StartVideo(address, DefaultPort, passcode, display);
        }

        /// <summary>
        /// Takes the same parameters as Connect but calls the start-video entry point; start and
        /// completion are logged at info level with the raw result.
        /// </summary>
        public static int StartVideo(string address, ushort port, string passcode, ushort display)
        {
            var param = new DeviceParameters
                        {
                            Address = address,
                            Port = port,
                            Password = passcode,
                            Display = display
                        };

            WriteLogInfo("m360.tx.video.start");

            var result = Native.startVideo(param);

            WriteLogInfo($"m360.tx.video.start.complete  result: {result}");
            
            return result;
        }

        public static int StartAudio(string address, string passcode, string deviceId)
        {
            return StartAudio(address, DefaultPort, passcode, deviceId);
        }

        /// <summary>
        /// Builds the audio parameters inline; deviceId travels as a UTF-16 string, the others as
        /// ANSI.
        /// </summary>
        public static int StartAudio(string address, ushort port, string passcode, string deviceId)
        {
            WriteLogInfo("m360.tx.audio.start");

            var result = Native.startAudio(new DeviceAudioParameters
                                           {
                                               Address = address,
                                               Port = port,
                                               Password = passcode,
                                               Id = deviceId
                                           });

            WriteLogInfo($"m360.tx.audio.start.complete  result: {result}");

            return result;
        }

        public static int Pause()
        {
            return Native.pause();
        }

        public static int StopVideo()
        {
            WriteLogInfo("m360.tx.video.stop");

            var result = Native.stopVideo();

            WriteLogInfo($"m360.tx.video.stop.complete  result: {result}");

            return result;
        }

        public static int StopAudio()
        {
            WriteLogInfo("m360.tx.audio.stop");

            var result = Native.stopAudio();

            WriteLogInfo($"m360.tx.audio.stop.complete  result: {result}");

            return result;
        }

        /// <summary>
        /// Passes id straight to the native video-source call.
        /// </summary>
        public static int Display(int id)
        {
            return Native.display(id);
        }


        /// <summary>
        /// Width and Height are cast from int to uint without checking, so -1 becomes 4294967295.
        /// </summary>
        public static int SetVideoProperties(uint fps, Size resolution, uint bitrate, uint keyInterval, int bufferMode)
        {
            return SetVideoProperties(fps, (uint)resolution.Width, (uint)resolution.Height, bitrate, keyInterval, bufferMode);
        }

        /// <summary>
        /// Overwrites every field of the shared parameters and sends the whole struct. keyInterval
        /// is stored directly as a frame count and _videoKeyInterval is left alone, so
        /// VideoKeyInterval() still returns the earlier time span, and a later VideoFps call
        /// recomputes the frame count from that span.
        /// </summary>
        public static int SetVideoProperties(uint fps, uint width, uint height, uint bitrate, uint keyInterval, int bufferMode)
        {
            _videoProperties.Fps = fps;
            _videoProperties.Width = width;
            _videoProperties.Height = height;
            _videoProperties.Bitrate = bitrate;
            _videoProperties.KeyInterval = keyInterval;
            _videoProperties.BufferMode = bufferMode;

            return Native.videoProperties(_videoProperties);
        }

        /// <summary>
        /// Zeros fps, size, bitrate and key frames and sets buffer mode -1, the same KeyInterval
        /// and BufferMode the static constructor starts with.
        /// </summary>
        public static int ClearVideoProperties()
        {
            return SetVideoProperties(0, 0, 0, 0, 0, -1);
        }

        /// <summary>
        /// Returns the cached value, not one queried from the native side.
        /// </summary>
        public static uint VideoFps()
        {
            return _videoProperties.Fps;
        }

        /// <summary>
        /// Changes fps and recomputes the key-frame count from the stored interval; 30 fps with the
        /// default one second gives 30 frames. All settings are then resent.
        /// </summary>
        public static int VideoFps(uint fps)
        {
            _videoProperties.Fps = fps;
            _videoProperties.KeyInterval = FrameRateToKeyFrames(_videoProperties.Fps, _videoKeyInterval);

            Logging.Info($"m360.tx.video  fps= {_videoProperties.Fps}  key= {_videoKeyInterval}  key-frames= {_videoProperties.KeyInterval}");

            return Native.videoProperties(_videoProperties);
        }

        /// <summary>
        /// Built from the cached uint values cast back to int.
        /// </summary>
        public static Size VideoMaxResolution()
        {
            return new Size
                   {
                       Width = (int)_videoProperties.Width,
                       Height = (int)_videoProperties.Height,
                   };
        }

        public static int VideoMaxResolution(Size resolution)
        {
            return VideoMaxResolution((uint)resolution.Width, (uint)resolution.Height);
        }

        /// <summary>
        /// Only width and height change; every other field keeps its last value, and the whole
        /// struct is resent.
        /// </summary>
        public static int VideoMaxResolution(uint width, uint height)
        {
            _videoProperties.Width = width;
            _videoProperties.Height = height;
        
            return Native.videoProperties(_videoProperties);
        }

        public static uint VideoBitrate()
        {
            return _videoProperties.Bitrate;
        }

        /// <summary>
        /// Only the bitrate changes before the whole struct is resent.
        /// </summary>
        public static int VideoBitrate(uint bitrate)
        {
            _videoProperties.Bitrate = bitrate;

            return Native.videoProperties(_videoProperties);
        }

        public static TimeSpan VideoKeyInterval()
        {
            return _videoKeyInterval;
        }

        /// <summary>
        /// Stores the interval and converts it with the current fps; while fps is still 0, the
        /// frame count is 0 whatever the interval.
        /// </summary>
        public static int VideoKeyInterval(TimeSpan interval)
        {
            _videoKeyInterval = interval;
            _videoProperties.KeyInterval = FrameRateToKeyFrames(_videoProperties.Fps, _videoKeyInterval);

            Logging.Info($"m360.tx.video  fps= {_videoProperties.Fps}  key= {_videoKeyInterval}  key-frames= {_videoProperties.KeyInterval}");

            return Native.videoProperties(_videoProperties);
        }

        /// <summary>
        /// Rounds up: 25 fps over 1.5 s is 37.5, sent as 38 frames; 30 fps over 1 s gives exactly
        /// 30.
        /// </summary>
        private static uint FrameRateToKeyFrames(uint fps, TimeSpan period)
        {
            return (uint) Math.Ceiling(fps * period.TotalSeconds);
        }

        /// <summary>
        /// The flag becomes 1 or 0 for the native call.
        /// </summary>
        public static int Mute(bool enable)
        {
            return Native.mute(enable ? 1 : 0);
        }

        /// <summary>
        /// Runs inside the native callback. MessageReceived goes only to the message path; every
        /// other status reaches OnStatus before RaiseStatus, so Messaging learns of a disconnect
        /// before StatusChanged subscribers do.
        /// </summary>
        private static void OnStatusHandler(StatusCodes status, IntPtr data)
        {
            if (status == StatusCodes.MessageReceived)
            {
                OnMessageReceived(status, data);
            }
            else
            {
                OnStatus(status, data);
                RaiseStatus(status, data);
            }
        }

        /// <summary>
        /// Decodes the Message struct behind data as UTF-8 and hands the text to Messaging.Inbound.
        /// Any exception is logged with whatever text was decoded and is not rethrown into the
        /// native caller.
        /// </summary>
        private static void OnMessageReceived(StatusCodes status, IntPtr data)
        {
            var message = string.Empty;
            try
            {
                message = ToString(data);

                WriteLogDebug("M360Tx  inbound  ==>  {0}", message);

                Messaging.Inbound(message);
            }
            catch (Exception e)
            {
                WriteLogError("M360Tx.Received( message= {0} )  EXCEPTION  {1}", message, e);
            }
        }

        /// <summary>
        /// A timed-out connection, Disconnect or DisconnectEnd (and every alias sharing those
        /// values) tells Messaging the link is gone; other statuses do nothing here, and exceptions
        /// are logged rather than rethrown.
        /// </summary>
        private static void OnStatus(StatusCodes status, IntPtr data)
        {
            try
            {
                switch (status)
                {
                    case StatusCodes.ConnectionTimedout:
                    case StatusCodes.Disconnect:
                    case StatusCodes.DisconnectEnd:
                        Messaging.Disconnected();
                        break;
                }
            }
            catch (Exception e)
            {
                WriteLogError("M360Tx.OnStatus( status= {0} [0x{1:x8}] )  EXCEPTION  {2}", status, (int)status, e);
            }
        }

        /// <summary>
        /// Copying the event into a local first keeps a concurrent unsubscribe from nulling it
        /// between the check and the call.
        /// </summary>
        private static void RaiseStatus(StatusCodes status, IntPtr data)
        {
            try
            {
                var handler = StatusChanged;
                handler?.Invoke(status, data);
            }
            catch (Exception e)
            {
                WriteLogError("M360Tx.RaiseStatus( status= {0} [0x{1:x8}] )  EXCEPTION  {2}", status, (int) status, e);
            }
        }

        /// <summary>
        /// Null or empty text returns InvalidParameter without any native call. Otherwise the text
        /// becomes an unterminated UTF-8 block whose byte count goes in Length, and the using block
        /// frees that block once the native send returns.
        /// </summary>
        private static int Send(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return (int)StatusCodes.InvalidParameter;
            }

            WriteLogDebug("M360Tx  outbound  ==>  {0}", message);

            using (var native = new NativeString(message))
            {
                // NativeString leaves Pointer zero when encoding or allocation throws, which maps
                // to InvalidParameter here.
                if (!native.IsValid)
                {
                    return (int)StatusCodes.InvalidParameter;
                }

                return Native.send(new Message
                                   {
                                       Length = native.Length,
                                       Data = native.Pointer
                                   });
            }
        }

        /// <summary>
        /// Tells Messaging the paused state; what Messaging sends is decided there.
        /// </summary>
        public static void NotifyIsPaused(bool paused)
        {
            Messaging.IsPaused(paused);
        }

        public static void NotifyUsername(string username)
        {
            Messaging.Username(username);
        }

        /// <summary>
        /// Forwards to Messaging with the caller's callbacks; success callbacks carry the request
        /// value and the reply, error callbacks carry the request, an error code, text and an extra
        /// object.
        /// </summary>
        public static void SendVolume(float request, Action<float, float> onSuccess, Action<float, ErrorCodes, string, object> onError)
        {
            Messaging.Volume(request, onSuccess, onError);
        }

        public static void SendMute(bool request, Action<bool, bool> onSuccess, Action<bool, ErrorCodes, string, object> onError)
        {
            Messaging.Mute(request, onSuccess, onError);
        }

        public static void SendSession(SessionConnectRequest request, Action<SessionConnectRequest, SessionConnectResponse> onSuccess, Action<SessionConnectRequest, ErrorCodes, string, object> onError)
        {
            Messaging.Connect(request, onSuccess, onError);
        }

        public static void SendHeartbeat(SessionHeartbeatRequest request, Action<SessionHeartbeatRequest, SessionHeartbeatResponse> onSuccess, Action<SessionHeartbeatRequest, ErrorCodes, string, object> onError)
        {
            Messaging.Heartbeat(request, onSuccess, onError);
        }

        /// <summary>
        /// Answers heartbeats from the peer here, with no public event, by echoing Handle, Sequence
        /// and Payload from the request. A NotImplementedException maps to ResponseNotHandled and
        /// any other exception to Internal.
        /// </summary>
        private static void OnHeartbeatRequested(Messaging.Response<SessionHeartbeatRequest, SessionHeartbeatResponse> transaction)
        {
            try
            {
                var request = transaction.Request;
                var response = new SessionHeartbeatResponse
                               {
                                   Handle = request.Handle,
                                   Sequence = request.Sequence,
                                   Payload = request.Payload
                               };
                transaction.Success(response);
            }
            catch (NotImplementedException ex)
            {
                transaction.Error(ErrorCodes.ResponseNotHandled, ex.Message);
            }
            catch (Exception ex)
            {
                transaction.Error(ErrorCodes.Internal, ex.Message);
            }
        }

        /// <summary>
        /// With no subscriber, the request is answered at once with ResponseNotHandled. Otherwise
        /// the handler gets a wrapper and must reply itself; a NotImplementedException maps to
        /// ResponseNotHandled, any other exception to Internal, and a normal return sends nothing
        /// from here.
        /// </summary>
        private static void OnTransportCommandRequested(Messaging.Response<TransportCommandRequest, TransportCommandResponse> transaction)
        {
            var handler = TransportCommandRequested;
            if (handler == null)
            {
                transaction.Error(ErrorCodes.ResponseNotHandled, "No support for handling transport commands");

                return;
            }

            try
            {
                var request = new RequestTransaction<TransportCommandRequest, TransportCommandResponse>(transaction);

                handler(request);
            }
            catch (NotImplementedException ex)
            {
                transaction.Error(ErrorCodes.ResponseNotHandled, ex.Message);
            }
            catch (Exception ex)
            {
                transaction.Error(ErrorCodes.Internal, ex.Message);
            }
        }

        /// <summary>
        /// Relays Messaging's volume notifications to VolumeChanged; subscriber exceptions are
        /// logged and not rethrown.
        /// </summary>
        private static void OnVolumeChanged(float volume)
        {
            var handler = VolumeChanged;
            if (handler == null)
            {
                return;
            }

            try
            {
                handler(volume);
            }
            catch (Exception e)
            {
                WriteLogError("M360Tx.VolumeChanged( volume= {0} )  EXCEPTION  {1}", volume, e);
            }
        }

        /// <summary>
        /// Relays mute notifications the same way, logging any subscriber exception.
        /// </summary>
        private static void OnMuteChanged(bool mute)
        {
            var handler = MuteChanged;
            if (handler == null)
            {
                return;
            }

            try
            {
                handler(mute);
            }
            catch (Exception e)
            {
                WriteLogError($"M360Tx.MuteChanged( mute= {mute} )  EXCEPTION  {e}");
            }
        }

        /// <summary>
        /// Relays receiver projection status to ProjectionStatusUpdate, logging any subscriber
        /// exception.
        /// </summary>
        private static void OnProjectionStatusUpdate(ReceiverProjectionStatus status)
        {
            var handler = ProjectionStatusUpdate;
            if (handler == null)
            {
                return;
            }

            try
            {
                handler(status);
            }
            catch (Exception e)
            {
                WriteLogError("M360Tx.ProjectionStatus( status= {0} )  EXCEPTION  {1}", status, e);
            }
        }

        /// <summary>
        /// Console logging is always turned on; file logging only when path is non-blank, and the
        /// path is passed as given either way.
        /// </summary>
        public static void EnableLogging(string path)
        {
            EnableLogging(true, !string.IsNullOrWhiteSpace(path), path);
        }

        /// <summary>
        /// Turns both outputs off and passes a null path.
        /// </summary>
        public static void DisableLogging()
        {
            EnableLogging(false, false, null);
        }

        /// <summary>
        /// The native import declares CharSet.Unicode, so the path is sent as UTF-16.
        /// </summary>
        private static void EnableLogging(bool toConsole, bool toFile, string path)
        {
            Native.logging(toConsole ? 1 : 0, toFile ? 1 : 0, path);
        }

        /// <summary>
        /// Logs the three settings at info level, then sends each flag as 1 or 0.
        /// </summary>
        public static int SetEncryptSetting(bool encProbe, bool encMessage, bool validateCer)
        {
            Logging.Info($"SetEncryption: Encrypt Probe Request: {encProbe}, Encrypt Message Channel: {encMessage}, Validate Trusted Certificate: {validateCer} ");
            return Native.encryptSetting(encProbe ? 1 : 0, encMessage ? 1 : 0, validateCer ? 1 : 0);
        }

        /// <summary>
        /// Only values above zero count as success: 1 passes, while 0 and negative values fail.
        /// </summary>
        public static bool IsSuccessful(this int result)
        {
            return result > 0;
        }

        public static bool Failed(this int result)
        {
            return !IsSuccessful(result);
        }

        /// <summary>
        /// These are the two values IsSuccessful separates: 1 passes and 0 fails.
        /// </summary>
        public static int Success => 1;
        
        public static int Fail => 0;

        /// <summary>
        /// Shared video settings read and written by SetVideoProperties and the Video* methods;
        /// each change resends the whole struct.
        /// </summary>
        private static DeviceVideoParameters _videoProperties;

        /// <summary>
        /// Skips leading non-digits, then captures four digit runs, each separated by any single
        /// character because the dot is not escaped.
        /// </summary>
        private static readonly Regex VersionExpression = new Regex(@"^\D*(?<version>[\d]*.[\d]*.[\d]*.[\d]*)?", RegexOptions.IgnoreCase);


        /// <summary>
        /// Reads a Message struct at pointer, copies Length bytes from Data and decodes them as
        /// UTF-8. A null pointer, zero length, null Data, or a length above int.MaxValue (negative
        /// after the cast) gives an empty string.
        /// </summary>
        public static string ToString(IntPtr pointer)
        {
            if (pointer == IntPtr.Zero)
            {
                return string.Empty;
            }

            var message = (Message) Marshal.PtrToStructure(pointer, typeof(Message));
            var length = (int)message.Length;
            if (length <= 0 || message.Data == IntPtr.Zero)
            {
                return string.Empty;
            }

            var buffer = new byte[length];
            Marshal.Copy(message.Data, buffer, 0, length);

            return Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// The "X" format writes the enum's value as eight hex digits, so Mute gives
        /// "Mute[0x00060002]"; for values shared by several names, the printed name may be any of
        /// them.
        /// </summary>
        public static string ToString(StatusCodes value)
        {
            return $"{value.ToString()}[0x{value:X}]";
        }

        /// <summary>
        /// Only Mute gets extra text, the raw pointer value of data; every other status gives an
        /// empty string.
        /// </summary>
        public static object ToString(StatusCodes status, IntPtr data)
        {
            switch (status)
            {
                case StatusCodes.Mute:

                    return $"  data= {data}";

                default:

                    return string.Empty;
            }
        }
        
        private static string CleanVersion(this string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            try
            {
                var collection = VersionExpression.Matches(input);
                if (collection.Count > 0)
                {
                    var version = collection[0].Groups["version"].Value;
                    if (!string.IsNullOrWhiteSpace(version))
                    {
                        return version;
                    }
                }
            }
            catch
            {
                // do nothing
            }

            return input;
        }

        /// <summary>
        /// Reinterprets the int's bits, so -1 becomes every flag set and every Is check below
        /// returns true.
        /// </summary>
        public static ReceiverCapabilityFlags ToReceiverCapabilities(this int product)
        {
            return (ReceiverCapabilityFlags)(uint)product;
        }

        public static bool IsPasswordRequired(this ReceiverCapabilityFlags capabilities)
        {
            return IsCapabilitySet(capabilities, ReceiverCapabilityFlags.PasswordRequired);
        }

        public static bool IsQuadViewSupported(this ReceiverCapabilityFlags capabilities)
        {
            return IsCapabilitySet(capabilities, ReceiverCapabilityFlags.QuadViewSupported);
        }

        public static bool IsRemoteViewSupported(this ReceiverCapabilityFlags capabilities)
        {
            return IsCapabilitySet(capabilities, ReceiverCapabilityFlags.RemoteViewSupported);
        }

        public static bool IsRemoteViewAlwaysOn(this ReceiverCapabilityFlags capabilities)
        {
            return IsCapabilitySet(capabilities, ReceiverCapabilityFlags.RemoteViewAlwaysOn);
        }

        public static bool IsAudioVolumeSupported(this ReceiverCapabilityFlags capabilities)
        {
            return IsCapabilitySet(capabilities, ReceiverCapabilityFlags.AudioVolumeSupported);
        }

        public static bool IsAudioMuteSupported(this ReceiverCapabilityFlags capabilities)
        {
            return IsCapabilitySet(capabilities, ReceiverCapabilityFlags.AudioMuteSupported);
        }

        public static bool IsProjectionLocked(this ReceiverCapabilityFlags capabilities)
        {
            return IsCapabilitySet(capabilities, ReceiverCapabilityFlags.ProjectionLocked);
        }

        public static bool IsCanvasSupported(this ReceiverCapabilityFlags capabilities)
        {
            return IsCapabilitySet(capabilities, ReceiverCapabilityFlags.LayoutCanvasSupported);
        }

        public static bool IsWirelessConferenceSupported(this ReceiverCapabilityFlags capabilities)
        {
            return IsCapabilitySet(capabilities, ReceiverCapabilityFlags.WirelessConferencingSupported);
        }

        public static bool IsAutoPresentDisabled(this ReceiverCapabilityFlags capabilities)
        {
            return IsCapabilitySet(capabilities, ReceiverCapabilityFlags.AutoPresentDisabled);
        }

        /// <summary>
        /// Requires every bit of flag, so a multi-bit flag fails when only some of its bits are
        /// set.
        /// </summary>
        private static bool IsCapabilitySet(this ReceiverCapabilityFlags capabilities, ReceiverCapabilityFlags flag)
        {
            return (capabilities & flag) == flag;
        }
        
        /// <summary>
        /// Each byte buffer is decoded up to its first zero byte, and the version is then trimmed
        /// by CleanVersion.
        /// </summary>
        private static void Normalize(ref DeviceEntry entry)
        {
            entry.Name = CharacterConvert(entry.name);
            entry.Version = CleanVersion(CharacterConvert(entry.version));
            entry.ProductName = CharacterConvert(entry.productName);
        }

        /// <summary>
        /// Bytes 41 42 00 43 decode to "AB"; a buffer with no zero byte is decoded whole, and null
        /// or empty input gives an empty string.
        /// </summary>
        private static string CharacterConvert(byte[] input)
        {
            if (input == null ||
                input.Length == 0)
            {
                return string.Empty;
            }

            var index = -1;
            for (var i = 0; i < input.Length; ++i)
            {
                if (input[i] == 0)
                {
                    index = i;
                    break;
                }
            }

            return index <= -1
                       ? Encoding.UTF8.GetString(input)
                       : Encoding.UTF8.GetString(input, 0, index);
        }

        /// <summary>
        /// Pointer comes before Length with no padding; ToString(IntPtr) reads this layout and Send
        /// passes it to the native send call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Message
        {
            public IntPtr Data;

            public uint Length;

            public override string ToString()
            {
                return $"Message[length: {Length} · data: {Data}]";
            }
        }

        /// <summary>
        /// Owns an unmanaged copy of a string's UTF-8 bytes with no trailing zero, and Length is
        /// the byte count. There is no finalizer, so the memory is released only by Dispose.
        /// </summary>
        public class NativeString
            : IDisposable
        {
            public bool IsValid => Pointer != IntPtr.Zero;

            public string Input { get; private set; }

            public IntPtr Pointer { get; private set; }

            public uint Length { get; private set; }

            readonly object _sync = new object();

            public NativeString(string input)
            {
                Input = input;

                var pointer = IntPtr.Zero;
                try
                {
                    var buffer = Encoding.UTF8.GetBytes(input);

                    // Marshal.SizeOf of a byte is 1, so size equals the byte count. For an empty
                    // string buffer[0] throws and the catch absorbs it, leaving Pointer zero and
                    // IsValid false; a null input throws in GetBytes with the same outcome.
                    var size = Marshal.SizeOf(buffer[0]) * buffer.Length;
                    pointer = Marshal.AllocHGlobal(size);
                    Marshal.Copy(buffer, 0, pointer, buffer.Length);

                    Length = (uint)size;
                    Pointer = pointer;
                }
                catch
                {
                    // If allocation succeeded but the copy threw, the block is freed here; Pointer
                    // is assigned only after a successful copy, so it stays zero.
                    if (pointer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pointer);
                    }
                }
            }

            /// <summary>
            /// The lock makes reading and clearing Pointer one step, so repeated or concurrent
            /// Dispose calls free the block only once; the free itself runs outside the lock.
            /// </summary>
            public void Dispose()
            {
                IntPtr pointer;
                lock (_sync)
                {
                    pointer = Pointer;
                    if (pointer == IntPtr.Zero)
                    {
                        return;
                    }
                    Pointer = IntPtr.Zero;
                }

                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>
        /// Wraps a Messaging.Response so subscribers can read the request and reply with Success or
        /// Error and nothing more; only code in this assembly can construct it.
        /// </summary>
        public class RequestTransaction<TRequest, TResponse>
        {
            private readonly Messaging.Response<TRequest, TResponse> transaction_;

            public TRequest Request => transaction_.Request;

            internal RequestTransaction(Messaging.Response<TRequest, TResponse> transaction)
            {
                transaction_ = transaction;
            }

            public void Success(TResponse response)
            {
                transaction_.Success(response);
            }

            public void Error(ErrorCodes code, string message)
            {
                transaction_.Error(code, message);
            }

            public void Error<T>(ErrorCodes code, string message, T error)
            {
                transaction_.Error(code, message, error);
            }
        }

        /// <summary>
        /// Every import uses Cdecl. String parameters without a CharSet use the default ANSI
        /// marshaling; logging alone declares Unicode.
        /// </summary>
        private static class Native
        {
            /// <summary>
            /// Shared by every import and by StatusHandler's attribute, so calls in both directions
            /// use one convention.
            /// </summary>
            public const CallingConvention Calls = CallingConvention.Cdecl;

            private const string Library = "M360TxAPI.dll";

            [DllImport(Library, EntryPoint = "M360TxInit", CallingConvention = Calls)]
            public static extern int initialize(StatusHandler handler);

            [DllImport(Library, EntryPoint = "M360TxUninit", CallingConvention = Calls)]
            public static extern int close();

            [DllImport(Library, EntryPoint = "M360TxQuery", CallingConvention = Calls)]
            public static extern int query(ref DeviceEntry param);

            [DllImport(Library, EntryPoint = "M360TxDiscoveryAlloc", CallingConvention = Calls)]
            public static extern int discover(ref IntPtr handle);

            [DllImport(Library, EntryPoint = "M360TxDiscoveryGetCount", CallingConvention = Calls)]
            public static extern int discoverGetCount(IntPtr handle, ref int count);

            [DllImport(Library, EntryPoint = "M360TxDiscoveryGetNext", CallingConvention = Calls)]
            public static extern int discoverGetNext(IntPtr handle, int index, ref DeviceEntry entry);

            [DllImport(Library, EntryPoint = "M360TxDiscoveryFree", CallingConvention = Calls)]
            public static extern int discoverFree(IntPtr handle);

            [DllImport(Library, EntryPoint = "M360TxConnect", CallingConvention = Calls)]
            public static extern int connect(DeviceParameters param);

            [DllImport(Library, EntryPoint = "M360TxDisconnect", CallingConvention = Calls)]
            public static extern int disconnect();

            [DllImport(Library, EntryPoint = "M360TxStartVideo", CallingConvention = Calls)]
            public static extern int startVideo(DeviceParameters param);
            
            [DllImport(Library, EntryPoint = "M360TxStartAudio", CallingConvention = Calls)]
            public static extern int startAudio(DeviceAudioParameters param);

            [DllImport(Library, EntryPoint = "M360TxPause", CallingConvention = Calls)]
            public static extern int pause();

            [DllImport(Library, EntryPoint = "M360TxStopVideo", CallingConvention = Calls)]
            public static extern int stopVideo();
            
            [DllImport(Library, EntryPoint = "M360TxStopAudio", CallingConvention = Calls)]
            public static extern int stopAudio();

            [DllImport(Library, EntryPoint = "M360TxVideoSource", CallingConvention = Calls)]
            public static extern int display(int id);

            [DllImport(Library, EntryPoint = "M360TxVideoSetting", CallingConvention = Calls)]
            public static extern int videoProperties(DeviceVideoParameters properties);

            [DllImport(Library, EntryPoint = "M360TxMute", CallingConvention = Calls)]
            public static extern int mute(int mute);

            /// <summary>
            /// The native int is returned directly as a StatusCodes value.
            /// </summary>
            [DllImport(Library, EntryPoint = "M360TxGetLastError", CallingConvention = Calls)]
            public static extern StatusCodes getLastError();

            [DllImport(Library, EntryPoint = "M360TxSendMessage", CallingConvention = Calls)]
            public static extern int send(Message param);

            [DllImport(Library, EntryPoint = "M360TxDebugSetting", CallingConvention = Calls, CharSet = CharSet.Unicode)]
            public static extern int logging(int param1, int param2, string filepath);
            
            [DllImport(Library, EntryPoint = "M360TxEncryptSetting", CallingConvention = Calls)]
            public static extern int encryptSetting(int encProbe, int encMessage, int validateCer);

            [DllImport(Library, EntryPoint = "M360TxQualityMetrics", CallingConvention = Calls)]
            public static extern int queryMetrics(ref M360Metrics metrics);

            [DllImport(Library, EntryPoint = "M360TxSetDeviceId", CallingConvention = Calls)]
            public static extern int setDeviceId(string id);

            [DllImport(Library, EntryPoint = "M360TxSessionStatus", CallingConvention = Calls)]
            public static extern int sessionStatus(StreamingType channel);
        }

        public enum Platform
        {
            Undefined    = 0x00,
            Windows      = 0x01,
            Mac          = 0x02,
            iOS          = 0x03,
            Android      = 0x04,
            Chromebook   = 0x05,
        }

        /// <summary>
        /// With implicit values Audio = 0 and Video = 1, these are the numbers sessionStatus
        /// receives.
        /// </summary>
        public enum StreamingType
        {
            Audio,
            Video
        }
    }
}
