/*
 * Drives a native screen-mirroring library (M360Tx) as a ZalbeRa sender, turning the base class's
 * tasks (initialize, query, discover, login, play, pause, stop, disconnect, close) into library
 * calls while keeping the connection, login and streaming status properties in step and throwing
 * TaskException on failure. Library events arrive on the library's threads and are mostly replayed
 * on the base WorkQueue. The one exception is a play failure, which is recorded at once under a
 * lock so that a Start still running can see it. Login opens a connection and then sends a session
 * request through MessageTaskTransaction, which blocks until the library's callback fires or the
 * timeout passes. PasscodeAuthorization hashes the passcode with nonces and retries once when the
 * receiver answers with a challenge. InitializeTask must bring the service from Unloaded to Loaded
 * before other tasks are meaningful, and CloseTask reverses it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Media;
using zalbera.services.definitions;
using zalbera.services.library;
using Caliburn.Micro;
using CSharp.Toolkit.Logging;
using zalbera.utilities;
using zalbera.ViewModels;
using m360.net;
using m360.net.messaging;
using m360.net.messaging.data;
using m360.net.messaging.error;
using m360.net.messaging.receiver;
using m360.net.messaging.sender;
using m360.net.messaging.session;
using m360.net.messaging.state;
using DataProtection = zalbera.utilities.DataProtection;
using Size = m360.net.messaging.data.Size;
using StatusCodes = m360.net.M360Tx.StatusCodes;

namespace zalbera.services.splashtop
{
 /// <summary>
 /// Each UpdateX override returns true when the new value was accepted; several throw TaskException
 /// instead of returning false, so callers must expect exceptions from property updates.
 /// </summary>
 public class SplashtopZalbeRaSender : ZalbeRaSender
 {
  /// <summary>
  /// Handed to the library as its message timeout in InitializeTask.
  /// </summary>
  private static readonly TimeSpan DefaultMessageTimeout = TimeSpan.FromSeconds(30);
  /// <summary>
  /// Works out to 31.5 s and is the wait used for every blocking message: mute, volume and the
  /// session request.
  /// </summary>
  private static readonly TimeSpan DefaultMessageTaskTimeout = DefaultMessageTimeout + TimeSpan.FromSeconds(1.5);
  /// <summary>
  /// Wait passed to the library's own discovery, used only in the fallback path of DiscoverTask.
  /// </summary>
  private static readonly TimeSpan DefaultDiscoverWaitPeriod = TimeSpan.FromSeconds(4.5);
  /// <summary>
  /// Interval given to HeartbeatMonitor; with this value heartbeats are 90 s apart.
  /// </summary>
  private static readonly TimeSpan DefaultHeartbeatInterval = TimeSpan.FromSeconds(90);
  /// <summary>
  /// Log category for this sender's messages and for the library's redirected log output.
  /// </summary>
  private const string Tag = "splashtop";
  /// <summary>
  /// Only H.264 is offered to the base class as a supported codec.
  /// </summary>
  private readonly IEnumerable<VideoCodec> _videoCodecsSupported = new[] { VideoCodec.H264 };

  /// <summary>
  /// "m360" names both the library subfolder under the install path and the log file, which becomes
  /// m360.log in EnableLoggingTask.
  /// </summary>
  public static string Folder
  {
   get => "m360";
  }

  /// <summary>
  /// The descriptor expects M360TxAPI.dll inside &lt;path&gt;/m360, using the same Folder value.
  /// </summary>
  public static LibraryInformation LibraryInformation(string path)
  {
   return new LibraryInformation(definitions.LibraryInformation.TypeOfLibrary.SplashtopM360, "Splashtop, Inc.", "Mirroring360", Path.Combine(path, Folder), "M360TxAPI.dll", "ZalbeRa-v2");
  }

  /// <summary>
  /// Holds the receiver's last challenge between session requests; it is cleared on Disconnecting
  /// or Disconnected, so a new connection starts without a receiver nonce.
  /// </summary>
  private readonly PasscodeAuthorization _authorization = new PasscodeAuthorization();
  private readonly HeartbeatMonitor _heartbeat;
  private readonly object _isMutedSync = new object();
  /// <summary>
  /// Guards _playEventResult, which the library thread writes and PlayTask reads.
  /// </summary>
  private readonly object _playSync = new object();
  /// <summary>
  /// Last local mute state sent to the library; starts false, so the first Mute(false) is a no-op.
  /// </summary>
  private bool _isMuted;
  /// <summary>
  /// A failure seen during Starting, or NoError when there is none; set by SetPlayEventFailure and
  /// consumed by CheckForPlayEventFailure.
  /// </summary>
  private StatusCodes _playEventResult;
  /// <summary>
  /// Set by a TransportPlay event and read only by the event that comes straight after it.
  /// </summary>
  private bool _remotePlayStarted;
  /// <summary>
  /// True after TransportPlayFailed arrived while streaming; each transport task clears it, and
  /// PlayTask reads it first to arm the short-start check.
  /// </summary>
  private bool StreamingNetworkFailure { get; set; }
  /// <summary>
  /// Session handle from the most recent session response; it is also passed to the heartbeat
  /// monitor.
  /// </summary>
  private long _handle;

  public SplashtopZalbeRaSender(string path)
  : base(Tag, LibraryInformation(path))
  {
   // The heartbeat handler reports the sequence number (cast to ulong) and the round-trip time
   // through RaiseResponseTime.
   _heartbeat = new HeartbeatMonitor(DefaultHeartbeatInterval, (s, t) => RaiseResponseTime((ulong)s, t));

   // Library log output is routed into the application log under this sender's tag.
   M360Tx.Logging.Error = s => Log.Error(Tag, s);
   M360Tx.Logging.Info = s => Log.Info(Tag, s);
   M360Tx.Logging.Debug = s => Log.Debug(Tag, s);

   // The library uses the application's hashing helpers, one for data and one for values written
   // to logs.
   M360Tx.DataProtection.Hash = DataProtection.Hash;

   M360Tx.DataProtection.HashForLogs = utilities.DataProtectionExtensions.Hash;

   // These library events are subscribed once per instance at construction; the status event is
   // subscribed only in InitializeTask and removed in CloseTask.
   M360Tx.TransportCommandRequested += OnTransportCommandRequested;
   M360Tx.VolumeChanged += OnVolumeChanged;
   M360Tx.MuteChanged += OnMuteChanged;
   M360Tx.ProjectionStatusUpdate += OnProjectionStatus;
  }

  public override IEnumerable<VideoCodec> VideoCodecsSupported
  {
   get { return _videoCodecsSupported; }
  }

  /// <summary>
  /// Any change counts as updated even when logged out, but the receiver is told only while logged
  /// in. string.Equals is ordinal, so null and "" count as different.
  /// </summary>
  protected override bool UpdateUsername(string old, string @new)
  {
   var updated = !string.Equals(old, @new);
   if (IsLoggedIn && updated)
   {
    M360Tx.NotifyUsername(@new);
   }
   return updated;
  }

  /// <summary>
  /// Nothing is sent when the fps is unchanged; otherwise the result is the library's success for
  /// the new value, cast to uint.
  /// </summary>
  protected override bool UpdateVideoMaxFps(int old, int @new)
  {
   return (old != @new) && M360Tx.IsSuccessful(M360Tx.VideoFps((uint)@new));
  }

  protected override bool UpdateVideoMaxBitrate(int old, int @new)
  {
   // Short-circuit: the library is called only when the value differs.
   return old != @new && SetVideoMaxBitrate(@new);
  }

  /// <summary>
  /// Quality is converted to a bitrate and compared against the current VideoMaxBitrate, not
  /// against the old quality. The stored bitrate changes only when the library accepts it.
  /// </summary>
  protected override bool UpdateVideoQuality(int old, int @new)
  {
   if (old == @new)
   {
    return false;
   }

   var bitrate = SettingsViewModel.BitrateConverter.ToBitrate(@new);
   var updated = UpdateVideoMaxBitrate(VideoMaxBitrate, bitrate);
   if (updated)
   {
    VideoMaxBitrate = bitrate;
   }
   return updated;
  }

  /// <summary>
  /// Called again after each TransportPlaying event so that the bitrate derived from quality is
  /// reapplied once streaming runs.
  /// </summary>
  private bool SetVideoQuality(int quality)
  {
   var bitrate = SettingsViewModel.BitrateConverter.ToBitrate(quality);
   Log.Info(Tag, "video.quality  quality= {0}  bitrate= {1} ({2})", quality, bitrate, BitrateConverter.ToStringUnits(bitrate * 1000));
   return SetVideoMaxBitrate(bitrate);
  }

  private bool SetVideoMaxBitrate(int bitrate)
  {
   return M360Tx.IsSuccessful(M360Tx.VideoBitrate((uint)bitrate));
  }

  /// <summary>
  /// For the display cases the enum's numeric value is used directly as the display id, e.g. a
  /// value of 2 sends display 2. None, Fixed and Custom return false without calling the library.
  /// </summary>
  protected override bool UpdateVideoSource(VideoSource old, VideoSource @new)
  {
   var source = 0;
   switch (@new)
   {
    case VideoSource.None:
    case VideoSource.Fixed:
    case VideoSource.Custom:
    return false;
    default:
     source = (int)@new;
     break;
   }
   // Display ids must lie in 1..255. The library results 0 and 65542 are also accepted as success.
   if ((source <= 0) || (source >= 256))
   {
    throw new TaskException(ErrorCode.PropertyOutOfRange, "Property out of range");
   }
   var result = M360Tx.Display(source);
   return M360Tx.IsSuccessful(result) || result == 65542 || result == 0;
  }

  /// <summary>
  /// Mirrors UpdateVideoSource but never throws: non-display or out-of-range sources give 0. The
  /// result is passed to Connect and Start.
  /// </summary>
  private ushort GetVideoSource()
  {
   var source = VideoSource;
   ushort display = 0;
   switch (source)
   {
    case VideoSource.None:
    case VideoSource.Fixed:
    case VideoSource.Custom:
    break;
    default:
     display = (ushort)source;
     // Out-of-range or non-display sources fall back to 0.
     if ((display <= 0) || (display >= 256))
     {
      display = 0;
     }
     break;
   }
   return display;
  }

  /// <summary>
  /// True is returned in non-Playing states even though the library is not called, so the base
  /// keeps the new value.
  /// </summary>
  protected override bool UpdateIsAudioMuted(bool old, bool @new)
  {
   if (old == @new)
   {
    return false;
   }
   // With remote mute the receiver is asked. Otherwise the local mute is applied only while
   // Playing; in other states the change is just stored and applied when play starts.
   return IsConnected && IsRemoteAudioMuteSupported
              ? UpdateAudioRemoteMute(old, @new)
              : StreamingStatus != StreamingStatus.Playing || Mute(@new);
  }

  /// <summary>
  /// Either returns true, when the receiver echoes the requested state, or throws; it never returns
  /// false.
  /// </summary>
  private bool UpdateAudioRemoteMute(bool old, bool @new)
  {
   if (!IsRemoteAudioMuteSupported)
   {
    throw new TaskException(ErrorCode.PropertyNotSettable, "Mute not supported");
   }
   // Blocks until the receiver confirms the mute or the task timeout passes; the timeout is the
   // message timeout plus 1.5 s so the library times out first.
   var transaction = MessageTaskTransaction<bool, bool>.Execute(@new, M360Tx.SendMute, DefaultMessageTaskTimeout);
   Log.Debug(Tag, $"mute.update  {transaction}");
   if (!transaction.IsComplete)
   {
    throw new TaskException(ErrorCode.PropertyUpdateException, "Mute failed to update");
   }
   if (transaction.Response == @new)
   {
    return true;
   }
   throw new TaskException(ErrorCode.PropertyNotChanged, "Mute not changed");
  }

  /// <summary>
  /// Needs both a connection and receiver-side volume support, otherwise it throws.
  /// </summary>
  protected override bool UpdateAudioVolume(int old, int @new)
  {
   if (!IsAudioVolumeSupported || !IsConnected)
   {
    throw new TaskException(ErrorCode.PropertyNotSettable, "Volume not supported");
   }
   // Percent to fraction, e.g. 75 becomes 0.75.
   var volume = (float)@new / 100;
   // Blocks this thread until the receiver replies or 31.5 s pass.
   var transaction = MessageTaskTransaction<float, float>.Execute(volume, M360Tx.SendVolume, DefaultMessageTaskTimeout);
   Log.Debug(Tag, $"volume.update  {transaction}");
   if (!transaction.IsComplete)
   {
    throw new TaskException(ErrorCode.PropertyUpdateException, "Volume failed to update");
   }
   // The volume round-trips as a float from 0 to 1; a tolerance of 0.001 accepts 0.5 as equal to
   // 50 %.
   if (Math.Abs(transaction.Response - volume) < 0.001f)
   {
    return true;
   }
   throw new TaskException(ErrorCode.PropertyNotChanged, "Volume not changed");
  }

  protected override bool UpdateIsRemoteViewEnabled(bool old, bool @new)
  {
   // Remote view is never settable here, whatever the value.
   throw new TaskException(ErrorCode.PropertyNotSettable, "Remote view not supported");
  }

  /// <summary>
  /// The mute change is queued on WorkQueue rather than run inline, and the base handler runs after
  /// it has been queued.
  /// </summary>
  protected override void OnStreamingStatusChanged(StreamingStatus old, StreamingStatus @new)
  {
   switch (@new)
   {
    case StreamingStatus.Stopped:
    case StreamingStatus.Paused:
     // Local audio is always muted when not playing. When playing it is muted only if the user
     // muted and the receiver cannot mute.
     WorkQueue.Queue(new Action<bool>(m => { Mute(m); }), true);
     break;
    case StreamingStatus.Playing:
     WorkQueue.Queue(new Action<bool>(m => { Mute(m); }), !IsRemoteAudioMuteSupported && IsAudioMuted);
     break;
   }
   base.OnStreamingStatusChanged(old, @new);
  }

  /// <summary>
  /// The heartbeat stops whenever the status leaves Connected. The receiver challenge is dropped
  /// once disconnecting starts, but the projection lock is reset only on full Disconnected.
  /// </summary>
  protected override void OnConnectionStatusChanged(ConnectionStatus old, ConnectionStatus @new)
  {
   if (@new != ConnectionStatus.Connected)
   {
    _heartbeat.Stop();
   }
   if (@new == ConnectionStatus.Disconnecting || @new == ConnectionStatus.Disconnected)
   {
    _authorization.Required = null;
   }
   if (@new == ConnectionStatus.Disconnected)
   {
    IsProjectionLocked = false;
   }
   base.OnConnectionStatusChanged(old, @new);
  }

  /// <summary>
  /// The heartbeat stops once the service leaves Loaded.
  /// </summary>
  protected override void OnServiceStatusChanged(ServiceStatus old, ServiceStatus @new)
  {
   if (@new != ServiceStatus.Loaded)
   {
    _heartbeat.Stop();
   }
   base.OnServiceStatusChanged(old, @new);
  }

  /// <summary>
  /// Idempotent: repeating the current state returns true without calling the library. The cached
  /// flag is set before the call, so a failed call still leaves it changed.
  /// </summary>
  private bool Mute(bool mute)
  {
   try
   {
    lock (_isMutedSync)
    {
     if (_isMuted == mute)
     {
      return true;
     }
     _isMuted = mute;
     Log.Info(Tag, "mute.native  {0}  ==>  {1}", !mute, mute);
     return M360Tx.IsSuccessful(M360Tx.Mute(mute));
    }
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "mute.native  EXCEPTION  {0}", ex);
   }
   return false;
  }

  /// <summary>
  /// From Unloaded this resets every sender property to its default, wires the status event,
  /// optionally enables library logging, and initializes the library before marking the service
  /// Loaded. Defaults include 30 fps, quality 100 and volume 100.
  /// </summary>
  protected override void InitializeTask()
  {
   try
   {
    Log.Info(Tag, "task.initialize  STARTED");
    switch (ServiceStatus)
    {
     case ServiceStatus.Loaded:
      return;
     case ServiceStatus.Loading:
      throw new TaskException(ErrorCode.InvalidServiceState, "Service is stuck in the loading state");
     case ServiceStatus.Unloading:
      throw new TaskException(ErrorCode.InvalidServiceState, "Service is stuck in the unloading state");
     default:
      throw new TaskException(ErrorCode.InvalidServiceState, $"Unknown service state ({ServiceStatus})");
     case ServiceStatus.Unloaded:
      // Event wiring and defaults are done only from Unloaded; Loaded returns at once and other
      // states are errors. Any failure puts the service back to Unloaded.
      M360Tx.ReferenceClock = () => App.Now;
      ConnectionStatus = ConnectionStatus.Disconnected;
      StreamingStatus = StreamingStatus.Stopped;
      Username = string.Empty;
      Passcode = string.Empty;
      Endpoint = null;
      ScreenLayout = ScreenLayout.Fullscreen;
      ScreenPosition = ScreenPosition.Auto;
      OccupiedScreenPosition = ScreenPosition.None;
      Latency = Latency.Realtime;
      VideoCodec = VideoCodec.Auto;
      VideoMaxFps = 30;
      VideoMaxResolution = System.Windows.Size.Empty;
      VideoMaxBitrate = 5000000;
      VideoQuality = 100;
      VideoSource = VideoSource.None;
      IsAudioMuted = false;
      IsAudioVolumeSupported = false;
      IsRemoteAudioMuteSupported = false;
      AudioVolume = 100;
      IsRemoteViewSupported = false;
      IsRemoteViewEnabled = false;

      // Set before Initialize so the library starts with the 30 s timeout.
      M360Tx.MessageTimeout = DefaultMessageTimeout;

      // Subscribed before Initialize, and removed again in CloseTask.
      M360Tx.StatusChanged += OnM360TxStatusChanged;
      // Library file logging is turned on only in the Network or NetworkAndFile logging modes.
      var logType = IoC.Get<SettingsViewModel>().Logging;
      if (logType == Log.MessageType.Network || logType == Log.MessageType.NetworkAndFile)
      {
       EnableLoggingTask(SettingsViewModel.UserSettingsPath);
      }
      // A failure here throws, and the catch below resets the status to Unloaded before
      // rethrowing.
      if (!M360Tx.IsSuccessful(M360Tx.Initialize()))
      {
       Log.Error(Tag, "task.initialize  error initializing the service  result= {0}", M360Tx.Error);
       throw new TaskException(ErrorCode.InitializationError, $"Error initializing the {Library.Technology} service (error= {M360Tx.Error})");
      }

      // The device id is given to the library only after Initialize succeeds.
      M360Tx.DeviceId = SystemInfo.Computer.Id;

      // From here on, changes to the bitrate limits in settings recompute the bitrate; see
      // OnSettingsPropertyChanged.
      IoC.Get<SettingsViewModel>().PropertyChanged += OnSettingsPropertyChanged;
      VideoMaxBitrate = SettingsViewModel.BitrateConverter.ToBitrate(VideoQuality);
      // Passing 0 as the old value forces the bitrate to be sent even when it has not changed.
      UpdateVideoMaxBitrate(0, VideoMaxBitrate);

      ServiceStatus = ServiceStatus.Loaded;
      Log.Info(Tag, "task.initialize  COMPLETE");
      break;
    }
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.initialize  EXCEPTION  {0}", ex);
    ServiceStatus = ServiceStatus.Unloaded;
    throw;
   }
  }

  /// <summary>
  /// Only the two bitrate-level properties matter. Both recompute the bitrate from the current
  /// quality and force it to the library through the old value 0.
  /// </summary>
  private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
  {
   switch (args.PropertyName)
   {
    case "BitrateMaxLevel":
    case "BitrateMinLevel":
     VideoMaxBitrate = SettingsViewModel.BitrateConverter.ToBitrate(VideoQuality);
     UpdateVideoMaxBitrate(0, VideoMaxBitrate);
     break;
   }
  }

  /// <summary>
  /// Only Loaded does work: Unloaded returns at once and the other states throw. A failed library
  /// Close is only logged, so the service still ends Unloaded.
  /// </summary>
  protected override void CloseTask()
  {
   try
   {
    switch (ServiceStatus)
    {
     case ServiceStatus.Unloaded:
      return;
     case ServiceStatus.Loading:
      throw new TaskException(ErrorCode.InvalidServiceState, "Service is stuck in the loading state");
     case ServiceStatus.Unloading:
      throw new TaskException(ErrorCode.InvalidServiceState, "Service is stuck in the unloading state");
     default:
      throw new TaskException(ErrorCode.InvalidServiceState, $"Unknown service state ({ServiceStatus})");
     case ServiceStatus.Loaded:
      // Unsubscribed before disconnecting so the status events caused by closing are not handled
      // as receiver events.
      M360Tx.StatusChanged -= OnM360TxStatusChanged;
      // Streaming and the connection are torn down before the library itself is closed.
      SafelyDisconnectTask();
      Log.Info(Tag, "task.close  STARTED");
      if (!M360Tx.IsSuccessful(M360Tx.Close()))
      {
       Log.Error(Tag, "task.close  error closing the service  result= {0}", M360Tx.Error);
      }
      ServiceStatus = ServiceStatus.Unloaded;
      break;
    }
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.close  EXCEPTION  {0}", ex);
    ServiceStatus = ServiceStatus.Unloaded;
    throw;
   }
   finally
   {
    Log.Info(Tag, "task.close  COMPLETE");
   }
  }

  /// <summary>
  /// Builds a DeviceEntry with the address as both address and name and the library's default port.
  /// The library fills it in through ref and the filled entry becomes the endpoint.
  /// </summary>
  protected override IZalbeRaReceiverEndpoint QueryTask(string address)
  {
   try
   {
    Log.Debug(Tag, "task.query  address= {0}", address);
    var entry = new M360Tx.DeviceEntry
    {
     Address = address
     ,
     Name = address
     ,
     Port = M360Tx.DefaultPort.ToString()
    };
    if (M360Tx.Failed(M360Tx.Query(ref entry)))
    {
     // A failed query is split on the library's last error code: ChannelFail becomes
     // SecureChannelFailed, anything else QueryFailed.
     if (M360Tx.LastErrorCode == M360Tx.ChannelFail)
     {
      throw new TaskException<string>(ErrorCode.SecureChannelFailed, $"Failed to query {address}", M360Tx.Error);
     }
     throw new TaskException<string>(ErrorCode.QueryFailed, $"Failed to query {address}", M360Tx.Error);
    }
    return new SplashtopZalbeRaReceiverEndpoint(this, entry);
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.query  EXCEPTION  {0}", ex);
    throw;
   }
  }

  /// <summary>
  /// False when the Windows service is stopped, missing or unreadable; every non-running outcome is
  /// logged as a warning.
  /// </summary>
  private static bool IsBonjourServiceRunning
  {
   get
   {
    try
    {
     var service = new System.ServiceProcess.ServiceController("Bonjour Service");
     var running = service.Status == System.ServiceProcess.ServiceControllerStatus.Running;
     if (!running)
     {
      Log.Warn(Tag, "task.discover  BONJOUR SERVICE  not running");
     }
     return running;
    }
    catch (Exception ex)
    {
     Log.Warn(Tag, "task.discover  BONJOUR SERVICE  EXCEPTION  {0}", ex.Message);
    }
    return false;
   }
  }

  /// <summary>
  /// Discovery uses the configured scan time and retry count. If it throws, the library's own
  /// discovery is tried, and when that is unavailable a NotSupportedException wraps the first
  /// error.
  /// </summary>
  protected override IEnumerable<IZalbeRaReceiverEndpoint> DiscoverTask()
  {
   try
   {
    Log.Debug(Tag, "task.discover");
    try
    {
     var settings = IoC.Get<SettingsViewModel>();
     return SplashtopDiscovery.Discover(this, settings.DiscoverScanTime, settings.DiscoverRetry);
    }
    catch (Exception ex)
    {
     Log.Error(Tag, "task.discover  ZEROCONF EXCEPTION  {0}", ex);
     // The library's own discovery is used only as a fallback when the Bonjour service runs;
     // entries with no version are dropped.
     if (IsBonjourServiceRunning && M360Tx.IsSuccessful(M360Tx.Discover(out M360Tx.DeviceEntry[] devices, DefaultDiscoverWaitPeriod)))
     {
      return devices.Where(x => !string.IsNullOrWhiteSpace(x.Version))
                    .Select(x => new SplashtopZalbeRaReceiverEndpoint(this, x))
                    .Cast<IZalbeRaReceiverEndpoint>()
                    .ToList();
     }
     throw new NotSupportedException("BONJOUR SERVICE not available", ex);
    }
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.discover  EXCEPTION  {0}", ex);
    throw;
   }
  }

  /// <summary>
  /// The address overload drops any existing login, marks Connecting and LoggingIn, resolves the
  /// address with QueryTask and hands the endpoint to the other overload. Any failure leaves the
  /// sender LoggedOut and Disconnected.
  /// </summary>
  protected override IZalbeRaReceiverEndpoint LoginTask(string address, string username, string passcode)
  {
   try
   {
    if (LoginStatus == LoginStatus.LoggedIn)
    {
     SafelyDisconnectTask();
    }
    ConnectionStatus = ConnectionStatus.Connecting;
    LoginStatus = LoginStatus.LoggingIn;
    Username = username;
    var endpoint = QueryTask(address);
    return LoginTask(endpoint, username, passcode);
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.login  address= {0}  EXCEPTION  {2}", address, passcode, ex);
    LoginStatus = LoginStatus.LoggedOut;
    if (ConnectionStatus == ConnectionStatus.Connected)
    {
     SafelyDisconnectTask();
    }
    ConnectionStatus = ConnectionStatus.Disconnected;
    throw;
   }
  }

  /// <summary>
  /// Steps in order: connect if needed, send the session request, then store the passcode and
  /// endpoint and copy the receiver's capabilities into the sender properties.
  /// </summary>
  protected override IZalbeRaReceiverEndpoint LoginTask(IZalbeRaReceiverEndpoint endpoint, string username, string passcode)
  {
   try
   {
    if (LoginStatus == LoginStatus.LoggedIn)
    {
     SafelyDisconnectTask();
    }
    // Username and passcode are hashed before logging.
    Log.Debug(Tag, "task.login  endpoint= {0}  username= {1}  passcode= {2}", endpoint, username.Hash(), passcode.Hash());
    Username = username;
    if (ConnectionStatus != ConnectionStatus.Connected)
    {
     ConnectionStatus = ConnectionStatus.Connecting;
     // The connect is skipped if already connected, so a retry after an authorization error reuses
     // the open connection.
     if (M360Tx.Failed(M360Tx.Connect(endpoint.Address, passcode, GetVideoSource())))
     {
      if (M360Tx.LastErrorCode == M360Tx.CertificateFail)
      {
       throw new TaskException<string>(ErrorCode.CertificateFailed, "Invalid Certificate", M360Tx.Error);
      }
      throw new TaskException<string>(ErrorCode.ConnectFailed, "Failed to connect", M360Tx.Error);
     }
     ConnectionStatus = ConnectionStatus.Connected;
    }
    LoginStatus = LoginStatus.LoggingIn;
    StreamingNetworkFailure = false;
    // May throw TaskException<AuthorizationRequired>, which the first catch below handles without
    // closing the connection.
    var response = SendSessionRequest(passcode);
    // Passcode and Endpoint are stored only after the session is accepted, because PlayTask reuses
    // both for Start.
    Passcode = passcode;
    Endpoint = endpoint;
    // A missing Properties section, or a missing sub-object, yields false for each flag.
    IsProjectionLocked = response.Properties?.Projection != null && response.Properties.Projection.IsLocked;
    IsAutoPresentDisabled = response.Properties?.Projection != null && response.Properties.Projection.IsAutoPresentDisabled;
    IsRemoteViewSupported = false;
    IsRemoteViewEnabled = false;
    IsAudioVolumeSupported = response.Properties?.Audio != null && response.Properties.Audio.IsVolumeSupported;
    // This flag picks the mute path in UpdateIsAudioMuted and in the Playing branch of
    // OnStreamingStatusChanged.
    IsRemoteAudioMuteSupported = response.Properties?.Capabilities != null && M360Tx.IsAudioMuteSupported(response.Properties.Capabilities);
    ScreenLayout = ScreenLayout.Fullscreen;
    // Local audio starts muted after login; PlayTask later sets it from the user setting.
    Mute(true);
    LoginStatus = LoginStatus.LoggedIn;
    return endpoint;
   }
   catch (TaskException<AuthorizationRequired> ex)
   {
    Log.Error(Tag, "task.login  endpoint= {0}  AUTHORIZATION ERROR  {2}", endpoint, passcode, ex);
    LoginStatus = LoginStatus.LoggedOut;
    // On an authorization error the connection is kept so that a retry with a passcode can go
    // straight to the session request.
    if (ConnectionStatus != ConnectionStatus.Connected)
    {
     ConnectionStatus = ConnectionStatus.Disconnected;
    }
    throw;
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.login  endpoint= {0}  EXCEPTION  {2}", endpoint, passcode, ex);
    LoginStatus = LoginStatus.LoggedOut;
    // Any other failure tears the connection down fully before the error is rethrown.
    SafelyDisconnectTask();
    ConnectionStatus = ConnectionStatus.Disconnected;
    throw;
   }
  }

  /// <summary>
  /// Streaming is stopped before the library disconnects. The finally block sets LoggedOut and
  /// Disconnected even when an error is only logged and swallowed.
  /// </summary>
  protected override void DisconnectTask()
  {
   if (IsDisconnected)
   {
    return;
   }
   try
   {
    Log.Debug(Tag, "task.disconnect  endpoint= {0}", Endpoint);
    ConnectionStatus = ConnectionStatus.Disconnecting;
    LoginStatus = LoginStatus.LoggingOut;
    SafelyStopTask();
    StreamingNetworkFailure = false;
    M360Tx.Disconnect();
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.disconnect  EXCEPTION  {0}", ex);
   }
   finally
   {
    LoginStatus = LoginStatus.LoggedOut;
    ConnectionStatus = ConnectionStatus.Disconnected;
   }
  }

  /// <summary>
  /// Starts or resumes the stream with the endpoint and passcode stored at login. A recorded play
  /// event or a suspiciously short start can turn a successful library result into PlayFailed, and
  /// every failure ends in Stopped.
  /// </summary>
  protected override void PlayTask()
  {
   try
   {
    EnsureLoggedIn();

    Log.Debug(Tag, "task.play  endpoint= {0}", Endpoint);
    // Read before the flag is cleared below, since the short-start check further down needs the
    // value from the previous attempt.
    var remoteFailure = StreamingNetworkFailure;
    // Captured before the status moves to Starting; on resume the receiver is told the stream is
    // no longer paused after Start succeeds.
    var resume = StreamingStatus == StreamingStatus.Paused;
    // A Play issued while already Playing keeps Playing instead of going back through Starting.
    if (StreamingStatus != StreamingStatus.Playing)
    {
     StreamingStatus = StreamingStatus.Starting;
    }
    StreamingNetworkFailure = false;
    ResetPlayEventFailure();
    // Local audio is muted only when the user muted and the receiver cannot mute remotely.
    Mute(!IsRemoteAudioMuteSupported && IsAudioMuted);
    var start = App.Now;
    // Start blocks; the elapsed time around it feeds the short-start check below.
    var startResult = M360Tx.Start(Endpoint.Address, Passcode, GetVideoSource());
    var elapsed = App.Now - start;
    // A TransportPlayFailed event that arrives while Start is running is recorded by
    // SetPlayEventFailure; this turns an otherwise successful result into a failure.
    CheckForPlayEventFailure(ref startResult);
    if (M360Tx.Failed(startResult))
    {
     throw new TaskException<string>(ErrorCode.PlayFailed, "Failed to play", M360Tx.Error);
    }

    // A start that returns in under 240 ms right after a remote play failure is treated as failed:
    // the stream is stopped and an error raised instead of reporting Playing.
    if (remoteFailure && (elapsed < TimeSpan.FromMilliseconds(240)))
    {
     StopTask();
     Log.Error(Tag, $"task.play  ERROR  WORKAROUND #144687  elapsed= {elapsed}");
     throw new TaskException<string>(ErrorCode.PlayFailed, "Failed to play: #144687", M360Tx.Error);
    }

    if (resume)
    {
     M360Tx.NotifyIsPaused(false);
    }

    StreamingStatus = StreamingStatus.Playing;
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.play  EXCEPTION  {0}", ex);
    StreamingStatus = StreamingStatus.Stopped;
    throw;
   }
   finally
   {
    Log.Debug(Tag, "task.play  COMPLETE  endpoint= {0}", Endpoint);
    // Cleared in finally as well so a failure recorded for this attempt cannot leak into the next
    // Start.
    ResetPlayEventFailure();
   }
  }

  /// <summary>
  /// Sets the recorded play failure back to NoError before and after each PlayTask attempt.
  /// </summary>
  private void ResetPlayEventFailure()
  {
   lock (_playSync)
   {
    _playEventResult = StatusCodes.NoError;
   }
  }

  /// <summary>
  /// Runs on the library's event thread; the Starting check reads StreamingStatus outside the lock.
  /// </summary>
  private void SetPlayEventFailure(StatusCodes status)
  {
   // Only failures seen while Starting count; events during other states are handled by the queued
   // status handler alone.
   if (StreamingStatus != StreamingStatus.Starting)
   {
    return;
   }
   lock (_playSync)
   {
    Log.Error(Tag, "event.play.failed.set  code= {0}", status);
    _playEventResult = status;
   }
  }

  /// <summary>
  /// Can only turn success into failure; a result that has already failed is left alone. Example:
  /// Start succeeds but TransportPlayFailed was recorded, so result becomes M360Tx.Fail and
  /// PlayTask throws PlayFailed.
  /// </summary>
  private void CheckForPlayEventFailure(ref int result)
  {
   if (!M360Tx.IsSuccessful(result))
   {
    return;
   }
   lock (_playSync)
   {
    if (_playEventResult != StatusCodes.NoError)
    {
     Log.Error(Tag, "event.play.failed.raise  code= {0}", _playEventResult);
     result = M360Tx.Fail;
    }
   }
  }

  /// <summary>
  /// A successful pause mutes local audio, sets Paused and then tells the receiver. Any failure
  /// ends in Stopped and the error is rethrown.
  /// </summary>
  protected override void PauseTask()
  {
   try
   {
    EnsureLoggedIn();

    Log.Debug(Tag, "task.pause  endpoint= {0}", Endpoint);
    if (StreamingStatus != StreamingStatus.Paused)
    {
     StreamingStatus = StreamingStatus.Pausing;
    }
    StreamingNetworkFailure = false;
    if (M360Tx.Failed(M360Tx.Pause()))
    {
     throw new TaskException<string>(ErrorCode.PauseFailed, "Failed to pause", M360Tx.Error);
    }
    Mute(true);
    StreamingStatus = StreamingStatus.Paused;
    M360Tx.NotifyIsPaused(true);
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.pause  EXCEPTION  {0}", ex);
    StreamingStatus = StreamingStatus.Stopped;
    throw;
   }
  }

  /// <summary>
  /// An already-stopped stream returns without calling the library.
  /// </summary>
  protected override void StopTask()
  {
   if (IsStopped)
   {
    return;
   }
   // Stop always ends in Stopped, even when the library call fails; the error is logged but not
   // thrown.
   try
   {
    EnsureLoggedIn();

    Log.Debug(Tag, "task.stop  endpoint= {0}", Endpoint);
    if (StreamingStatus != StreamingStatus.Stopped)
    {
     StreamingStatus = StreamingStatus.Stopping;
    }
    StreamingNetworkFailure = false;
    if (M360Tx.Failed(M360Tx.Stop()))
    {
     throw new TaskException<string>(ErrorCode.StopFailed, "Failed to stop", M360Tx.Error);
    }
    // Local audio is muted after a successful stop; if Stop throws, this line is skipped and the
    // mute comes from OnStreamingStatusChanged instead.
    Mute(true);
    StreamingStatus = StreamingStatus.Stopped;
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.stop  EXCEPTION  {0}", ex);
   }
   finally
   {
    StreamingStatus = StreamingStatus.Stopped;
   }
  }

  /// <summary>
  /// Writes the library log to &lt;path&gt;/m360.log. A blank or missing directory turns logging
  /// off instead, and errors are only logged.
  /// </summary>
  protected override void EnableLoggingTask(string path)
  {
   try
   {
    if (!string.IsNullOrWhiteSpace(path) && Directory.Exists(path))
    {
     path = Path.Combine(path, Folder + ".log");
     Log.Debug(Tag, "task.logging.enable  path= {0}", path);
     M360Tx.EnableLogging(path);
    }
    else
    {
     DisableLoggingTask();
    }
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.logging.enable  EXCEPTION  {0}", ex);
   }
  }

  protected override void DisableLoggingTask()
  {
   try
   {
    M360Tx.DisableLogging();
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.logging.disable  EXCEPTION  {0}", ex);
   }
  }

  /// <summary>
  /// The library's return code is logged but not checked, so this task never fails on a bad result.
  /// </summary>
  protected override void SetEncryptSettingTask(bool encProbe, bool encMessage, bool validateCer)
  {
   try
   {
    Log.Info(Tag, $"SetEncryptSettingTask: Encrypt Probe Request: {encProbe}, Encrypt Message Channel: {encMessage}, Validate Trusted Certificate: {validateCer} ");
    int iReturn = M360Tx.SetEncryptSetting(encProbe, encMessage, validateCer);
    Log.Info(Tag, $"SetEncryptSettingTask: result: {iReturn}");
   }
   catch (Exception ex)
   {
    Log.Error(Tag, "task.SetEncrypSettingTask  EXCEPTION  {0}", ex);
   }
  }

  /// <summary>
  /// Library-thread entry point. Only the play-failure flag is set here; all status handling is
  /// done by the queued overload below.
  /// </summary>
  private void OnM360TxStatusChanged(StatusCodes status, IntPtr data)
  {
   Log.Info(Tag, "event.status  {0}", status);
   // Recorded synchronously on the library thread, before queuing, so a Start still in progress
   // can see it in CheckForPlayEventFailure.
   if (status == StatusCodes.TransportPlayFailed)
   {
    SetPlayEventFailure(status);
   }
   WorkQueue.Queue(new Action<StatusCodes>(OnM360TxStatusChanged), status);
  }

  /// <summary>
  /// Runs on WorkQueue, so the status properties change in the order the events were queued.
  /// </summary>
  private void OnM360TxStatusChanged(StatusCodes status)
  {
   switch (status)
   {
    case StatusCodes.TransportPlayFailed:
    {
     // Marks a network failure only if something was streaming, which arms the short-start check
     // in PlayTask.
     StreamingNetworkFailure = StreamingStatus != StreamingStatus.Stopped;
     StreamingStatus = StreamingStatus.Stopped;
    }
    break;
    // A network failure or disconnect drops streaming, login and connection together, without
    // calling the library.
    case StatusCodes.NetworkFailed:
    case StatusCodes.Disconnected:
    {
     StreamingStatus = StreamingStatus.Stopped;
     LoginStatus = LoginStatus.LoggedOut;
     ConnectionStatus = ConnectionStatus.Disconnected;
    }
    break;
    // The quality bitrate is queued again each time the library reports Playing.
    case StatusCodes.TransportPlaying:
    {
     WorkQueue.Queue(new Action(() =>
     {
      SetVideoQuality(VideoQuality);
     }));
     if (_remotePlayStarted)
     {
      Log.Warn(Tag, "REMOTE PLAY");
      StreamingStatus = StreamingStatus.Playing;
     }
    }
    break;
    case StatusCodes.TransportStopped:
    {
     // A Stopped event during Starting is ignored so a transient stop inside Start does not end
     // the attempt.
     if (StreamingStatus != StreamingStatus.Starting)
     {
      StreamingStatus = StreamingStatus.Stopped;
     }
    }
    break;
    case StatusCodes.TransportPlay:
    {
     // A Play event while not Starting means the receiver began playback itself; the next
     // TransportPlaying then moves status to Playing.
     _remotePlayStarted = StreamingStatus != StreamingStatus.Starting;
    }
    break;
   }

   // The remote-play mark lives only until the very next status event, so it must be followed
   // directly by TransportPlaying to take effect.
   if (status != StatusCodes.TransportPlay)
   {
    _remotePlayStarted = false;
   }
  }

  /// <summary>
  /// Converts each system display to the library's integer Size, truncating fractional resolution,
  /// aspect ratio and DPI values.
  /// </summary>
  private static SenderVideoSource[] VideoSources
  {
   get
   {
    return SystemInfo.VideoSources.ToList()
                     .Select(source => new SenderVideoSource
                     {
                      Id = source.Id
                      ,
                      Name = source.Name
                      ,
                      IsPrimary = source.IsPrimary
                      ,
                      IsVirtual = source.IsVirtual
                      ,
                      Resolution = new Size
                      {
                       Width = (int)source.Resolution.Width, Height = (int)source.Resolution.Height
                      }
                      ,
                      AspectRatio = new Size
                      {
                       Width = (int)source.AspectRatio.Width, Height = (int)source.AspectRatio.Height
                      }
                      ,
                      Dpi = new Size
                      {
                       Width = (int)source.Dpi.Width, Height = (int)source.Dpi.Height
                      }
                     })
                     .ToArray();
   }
  }

  /// <summary>
  /// Describes this machine to the receiver; Language is the three-letter Windows name of the
  /// configured culture.
  /// </summary>
  private static SenderDeviceInfo CreateDeviceInfo()
  {
   return new SenderDeviceInfo
   {
    Platform = M360Tx.Platform.Windows
    ,
    OS = SystemInfo.OS.ProductString
    ,
    Version = SystemInfo.OS.VersionString
    ,
    Manufacturer = SystemInfo.Computer.Manufacturer
    ,
    Model = SystemInfo.Computer.Model
    ,
    Language = SettingsViewModel.GetConfigCultureInfo().ThreeLetterWindowsLanguageName
    ,
    Hostname = SystemInfo.Hostname
   };
  }

  /// <summary>
  /// Example with passcode "1234" and no stored challenge: the first request carries an empty
  /// receiver nonce. If the receiver challenges, its nonce is kept and a second request is sent; if
  /// that also fails, the newer challenge is kept and the error is rethrown to LoginTask.
  /// </summary>
  private SessionConnectResponse SendSessionRequest(string passcode)
  {
   // First try uses no receiver nonce; if the receiver answers with a challenge it is stored and a
   // second request is sent with it. With a challenge already held or an empty passcode, only one
   // request is sent.
   if ((_authorization.Required == null) && !string.IsNullOrWhiteSpace(passcode))
   {
    try
    {
     return SendSessionRequestInternal(passcode);
    }
    catch (TaskException<AuthorizationRequired> ex)
    {
     _authorization.Required = ex.Supplemental;
    }
   }
   try
   {
    return SendSessionRequestInternal(passcode);
   }
   catch (TaskException<AuthorizationRequired> ex)
   {
    Log.Error(Tag, "task.session-request  AUTHORIZATION ERROR  {1}", passcode, ex);
    _authorization.Required = ex.Supplemental;
    throw;
   }
  }

  /// <summary>
  /// Builds a protocol 3.0 session request with a fresh authorization and this machine's device and
  /// display details, then blocks for the reply.
  /// </summary>
  private SessionConnectResponse SendSessionRequestInternal(string passcode)
  {
   var request = new SessionConnectRequest
   {
    Protocol = "3.0"
    , Timestamp = DateTime.Now.ToString("O")
    , Authorization = _authorization.Authorize(passcode)
    , Useragent = SystemInfo.UserAgent
    , Username = Username
    , Version = BuildSystem.Version
    , Device = CreateDeviceInfo()
    , Network = Network.Default
    , Properties = new SenderProperties
    {
     Video = new SenderVideo
     {
      Sources = VideoSources
     }
     , IsAutoPresentAware = true
    }
   };
   var transaction = MessageTaskTransaction<SessionConnectRequest, SessionConnectResponse>.Execute(request,
                                                                                                   M360Tx.SendSession,
                                                                                                   DefaultMessageTaskTimeout);
   Log.Header(Tag, "task.session-request  COMPLETE  elapsed= {0}\r\n\trequest= {1}\r\n\tresponse= {2}", transaction.Time, request, transaction.Response);
   // Handles the reply before returning it; this is where the session handle is stored and the
   // heartbeat started.
   OnSessionResponse(transaction.Request, transaction.Response);
   return transaction.Response;
  }

  /// <summary>
  /// Stores the session handle, starts the heartbeat and queues the receiver's screen resolution as
  /// the video limit. Parse failures are swallowed, so the login still goes ahead.
  /// </summary>
  private void OnSessionResponse(SessionConnectRequest request, SessionConnectResponse response)
  {
   Log.Debug(Tag, "task.session-request  request= {0}  response= {1}", request, response);
   try
   {
    _handle = response.Handle;
    _heartbeat.Start(_handle);
    var resolution = response.Properties.Resolution.Screen;
    // The resolution is applied only when both dimensions are positive.
    if (resolution.Width > 0 && resolution.Height > 0)
    {
     WorkQueue.Queue(new Action<Size>(r => { M360Tx.VideoMaxResolution(r); }), resolution);
    }
   }
   catch
   {
    // do not propagate library response parse issues
   }
  }

  /// <summary>
  /// Maps the current streaming status to the command reported back to the receiver; transitional
  /// states report their target, and any unknown state reports Stop.
  /// </summary>
  private TransportCommand ToTransportCommand()
  {
   switch (StreamingStatus)
   {
    case StreamingStatus.Starting:
    case StreamingStatus.Playing:
     return TransportCommand.Play;

    case StreamingStatus.Pausing:
    case StreamingStatus.Paused:
     return TransportCommand.Pause;

    case StreamingStatus.Stopped:
    case StreamingStatus.Stopping:
    default:
     return TransportCommand.Stop;
   }
  }

  /// <summary>
  /// Handles playback commands sent by the receiver, running the same Stop, Play or Pause task
  /// through the base Execute. Success replies with the resulting state and failure replies
  /// InternalError with the message; an unknown command throws on the library's thread.
  /// </summary>
  private void OnTransportCommandRequested(M360Tx.RequestTransaction<TransportCommandRequest, TransportCommandResponse> transaction)
  {
   Action execute;
   var command = transaction.Request.Command;
   switch (command)
   {
    case TransportCommand.Stop:
     Log.Info(Tag, "receiver.transport.request.stop");
     execute = StopTask;
     break;

    case TransportCommand.Play:
     Log.Info(Tag, "receiver.transport.request.play");
     execute = PlayTask;
     break;

    case TransportCommand.Pause:
     Log.Info(Tag, "receiver.transport.request.pause");
     execute = PauseTask;
     break;

    default:
     throw new NotImplementedException($"Transport command {command} not supported");
   }

   TaskCompleted<SplashtopZalbeRaSender> onComplete = s =>
   {
    transaction.Success(new TransportCommandResponse
    {
     Command = ToTransportCommand()
    });
   };
   TaskErrored<SplashtopZalbeRaSender> onError = (s, c, m) =>
   {
    transaction.Error(ErrorCodes.InternalError, m);
   };
   // The reply reports the resulting streaming state, which may differ from the command asked for
   // if the task failed partway.
   Execute(onComplete, onError, this, execute);
  }

  /// <summary>
  /// A null status is ignored; otherwise the lock and auto-present flags are copied as sent.
  /// </summary>
  private void OnProjectionStatus(ReceiverProjectionStatus status)
  {
   if (status == null)
   {
    return;
   }
   Log.Info(Tag, "task.receiver-projection  status= {0}", status);
   IsProjectionLocked = status.IsLocked;
   IsAutoPresentDisabled = status.IsAutoPresentDisabled;
  }

  /// <summary>
  /// Example: a volume of 0.5 becomes 50, queued onto WorkQueue before AudioVolume is set.
  /// </summary>
  private void OnVolumeChanged(float volume)
  {
   // Fraction back to percent, rounded, e.g. 0.746 gives 75.
   var v = (int)Math.Round(volume * 100);
   Log.Info(Tag, $"session.volume  volume= {volume}  ( {v}% )");
   WorkQueue.Queue(new Action<int>(value => { AudioVolume = value; }), v);
  }

  /// <summary>
  /// Unlike volume, mute is set directly on the library's thread instead of being queued.
  /// </summary>
  private void OnMuteChanged(bool mute)
  {
   IsAudioMuted = mute;
  }

  /*** BEGIN :: Nested Classes & Interfaces  ***/

  private class SplashtopZalbeRaReceiverEndpoint : IZalbeRaReceiverEndpoint
  {
   /// <summary>
   /// A name such as twelve hex digits, '@', then a host splits into MAC and hostname; any other
   /// name is used whole with an empty MAC.
   /// </summary>
   private static readonly Regex DeviceNameExpression = new Regex("^(?<mac>[0-9a-fA-F]{12})@(?<hostname>.*)?", RegexOptions.IgnoreCase);
   /// <summary>
   /// The library's device entry, kept as given; Version and Address read through to it.
   /// </summary>
   private readonly M360Tx.DeviceEntry _device;
   private readonly string _name;
   private readonly string _product;
   /// <summary>
   /// Capability flags decoded once from the entry's product field; every feature property reads
   /// from them.
   /// </summary>
   private readonly ReceiverCapabilityFlags _capabilities;
   private readonly SplashtopZalbeRaSender _service;
   private readonly string _macAddress;

   /// <summary>
   /// Example: "a1b2c3d4e5f6@room" gives mac "a1b2c3d4e5f6" and name "room", while "room" gives mac
   /// "" and name "room". A null input throws inside Matches, and the swallowed error leaves name
   /// null.
   /// </summary>
   private static void ParseDeviceName(string input, out string mac, out string name)
   {
    mac = string.Empty;
    name = input;
    try
    {
     var matches = DeviceNameExpression.Matches(input);
     if (matches.Count <= 0)
     {
      return;
     }
     var match = matches[0];
     mac = match.Groups["mac"].Value;
     name = match.Groups["hostname"].Value;
    }
    catch
    {
    }
   }

   /// <summary>
   /// A blank product name is replaced by a fixed vendor string, and the entry's Name is split into
   /// MAC and hostname.
   /// </summary>
   internal SplashtopZalbeRaReceiverEndpoint(SplashtopZalbeRaSender service, M360Tx.DeviceEntry device)
   {
    _service = service;
    _device = device;
    _capabilities = M360Tx.ToReceiverCapabilities(device.Product);
    _product = string.IsNullOrWhiteSpace(device.ProductName) ? "Crestron Electronics, Inc." : device.ProductName;
    ParseDeviceName(_device.Name, out _macAddress, out _name);
   }

   public IZalbeRaSender Service
   {
    get { return _service; }
   }

   public string Vendor
   {
    // The vendor comes from the sender's library descriptor, not from the device.
    get { return _service.Library.Manufacturer; }
   }

   public string Product
   {
    get { return _product; }
   }

   public string Version
   {
    get { return _device.Version; }
   }

   public string Hostname
   {
    get { return _name; }
   }

   public string Address
   {
    get { return _device.Address; }
   }

   public string MacAddress
   {
    get { return _macAddress; }
   }

   /// <summary>
   /// These receivers expose no code, so this is always empty.
   /// </summary>
   public string Code
   {
    get { return string.Empty; }
   }

   public bool IsLoginRequired
   {
    get { return M360Tx.IsPasswordRequired(_capabilities); }
   }

   /// <summary>
   /// Endpoints here are always discovered and never persisted.
   /// </summary>
   public bool IsDiscovered
   {
    get { return true; }
   }

   public bool IsAudioVolumeSupported
   {
    get { return M360Tx.IsAudioVolumeSupported(_capabilities); }
   }

   public bool IsQuadLayoutSupported
   {
    get { return M360Tx.IsQuadViewSupported(_capabilities); }
   }

   public bool IsRemoteViewSupported
   {
    get { return M360Tx.IsRemoteViewSupported(_capabilities); }
   }

   public bool IsProjectionLocked
   {
    get { return M360Tx.IsProjectionLocked(_capabilities); }
   }

   public bool IsCanvasSupported
   {
    get { return M360Tx.IsCanvasSupported(_capabilities); }
   }

   public bool IsRemoteAudioMuteSupported
   {
    get { return M360Tx.IsAudioMuteSupported(_capabilities); }
   }

   public bool IsPersisted
   {
    get { return false; }
   }

   /// <summary>
   /// The only mutable member; callers set it, and ToString prints it.
   /// </summary>
   public DateTime LastConnected { get; set; }

   /// <summary>
   /// Produces a one-line summary for logs. LastConnected is printed only when it is later than 40
   /// years before today, so an unset default DateTime is left out.
   /// </summary>
   public override string ToString()
   {
    var sb = new StringBuilder();
    var comma = false;
    sb.AppendFormat("Endpoint.{0}", _service.Library.Technology)
      .Append("[")
      .Append(Hostname, ref comma)
      .Append(Address, ref comma)
      .Append(MacAddress, ref comma)
      .Append(Code, ref comma)
      .Append(Vendor, ref comma)
      .Append(Product, ref comma)
      .Append(Version, ref comma)
      .Append(IsLoginRequired ? "login-required" : string.Empty, ref comma)
      .Append(IsDiscovered ? "discovered" : string.Empty, ref comma)
      .Append(IsAudioVolumeSupported ? "volume-supported" : string.Empty, ref comma)
      .Append(IsRemoteAudioMuteSupported ? "mute-supported" : string.Empty, ref comma)
      .Append(IsQuadLayoutSupported ? "quad-view-supported" : string.Empty, ref comma)
      .Append(LastConnected > DateTime.Today.AddYears(-40) ? LastConnected.ToString("s") : string.Empty, ref comma)
      .Append($"{_capabilities}", ref comma)
      .Append("]");
    return sb.ToString();
   }
  }

  /// <summary>
  /// Turns the library's callback-based send into a blocking call. The constructor starts the send
  /// at once, and Execute waits on the base Signal, then throws for error or timeout states.
  /// </summary>
  private class MessageTaskTransaction<TRequest, TResponse> : ComponentModel.TaskTransactionBase
  {
   /// <summary>
   /// Shape of the library's send methods, such as SendMute, SendVolume and SendSession, which take
   /// a request plus a completion and an error callback.
   /// </summary>
   public delegate void Method(TRequest request, Action<TRequest, TResponse> onComplete, Action<TRequest, ErrorCodes, string, object> onError);

   public TRequest Request { get; private set; }
   public TResponse Response { get; private set; }
   public ErrorCodes ErrorCode { get; private set; }
   public string ErrorMessage { get; private set; }
   public object ErrorData { get; private set; }

   private readonly Method _method;

   /// <summary>
   /// Returns null when the error data is missing or of another type.
   /// </summary>
   public T ToErrorData<T>() where T : class
   {
    return ErrorData as T;
   }

   private static MessageTaskTransaction<TRequest, TResponse> Execute(TRequest request, Method method)
   {
    return new MessageTaskTransaction<TRequest, TResponse>(request, method);
   }

   /// <summary>
   /// Throws for errors and timeouts, so a caller that gets a transaction back only needs to check
   /// IsComplete and Response.
   /// </summary>
   public static MessageTaskTransaction<TRequest, TResponse> Execute(TRequest request, Method method, TimeSpan timeout)
   {
    var transaction = Execute(request, method);
    // On timeout the state is forced to TimedOut; a reply that arrives later is not returned to
    // the caller.
    if (!transaction.Signal.WaitOne(timeout))
    {
     transaction.State = Status.TimedOut;
    }
    if (transaction.IsErrored)
    {
     // The two authorization codes become TaskException<AuthorizationRequired>, which
     // SendSessionRequest catches to pick up the receiver nonce; any other error is reported as
     // ConnectFailed.
     switch (transaction.ErrorCode)
     {
      case ErrorCodes.SessionNotAuthorized:
      {
       Log.Error(Tag, "task.message  AUTHORIZATION FAILED  elapsed= {3}  error code= {1}  error message= {2}  request= {0}",
        request, transaction.ErrorCode, transaction.ErrorMessage, transaction.Time);
       throw new TaskException<AuthorizationRequired>(definitions.ErrorCode.LoginRejected, "Incorrect passcode", transaction.ToErrorData<AuthorizationRequired>());
      }

      case ErrorCodes.SessionAuthorizationRequired:
      {
       Log.Error(Tag, "task.message  NOT AUTHORIZED  elapsed= {3}  error code= {1}  error message= {2}  request= {0}",
        request, transaction.ErrorCode, transaction.ErrorMessage, transaction.Time);
       throw new TaskException<AuthorizationRequired>(definitions.ErrorCode.LoginRequired, "Passcode required", transaction.ToErrorData<AuthorizationRequired>());
      }

      default:
      {
       Log.Error(Tag, "task.message  ERROR  elapsed= {3}  error code= {1}  error message= {2}  request= {0}",
        request, transaction.ErrorCode, transaction.ErrorMessage, transaction.Time);
       throw new TaskException<object>(definitions.ErrorCode.ConnectFailed, $"Receiver errored on the request (code= {transaction.ErrorCode} message {transaction.ErrorMessage})",
        transaction.ErrorData);
      }
     }
    }
    if (transaction.IsTimedOut)
    {
     Log.Error(Tag, "task.message  TIMED_OUT  elapsed= {1}  request= {0}",
      request, transaction.Time);
     throw new TaskException(definitions.ErrorCode.TimedOut, $"Failed to get a response from the receiver (code= {transaction.ErrorCode} message {transaction.ErrorMessage})");
    }
    return transaction;
   }

   /// <summary>
   /// Because Run is called here, a callback can fire before Execute starts waiting; the Signal
   /// wait still sees the completed state.
   /// </summary>
   private MessageTaskTransaction(TRequest request, Method method)
   {
    Request = request;
    _method = method;
    Run();
   }

   private void Run()
   {
    _method.Invoke(Request, OnCompleted, OnErrored);
   }

   /// <summary>
   /// Runs on the library's callback thread; Response is set before State so the waiting thread
   /// sees it.
   /// </summary>
   private void OnCompleted(TRequest request, TResponse response)
   {
    // Disposing here assumes the base signals Signal when the state changes, which wakes the
    // thread waiting in Execute.
    using (this)
    {
     Response = response;
     State = Status.Complete;
    }
   }

   /// <summary>
   /// Error details are set before the state so that Execute can read them as soon as it wakes.
   /// </summary>
   private void OnErrored(TRequest request, ErrorCodes code, string message, object data)
   {
    using (this)
    {
     ErrorCode = code;
     ErrorMessage = message;
     ErrorData = data;
     // AuthenticationRequired is kept apart from Errored and so is not thrown by the IsErrored
     // branch in Execute.
     State = (code == ErrorCodes.AuthenticationRequired) ? Status.Authenticate : Status.Errored;
    }
   }
  }

  /// <summary>
  /// Builds the Authorization for each session request from the passcode, a fresh sender nonce and
  /// the receiver nonce held in Required.
  /// </summary>
  private class PasscodeAuthorization
  {
   private static readonly RandomNumberGenerator RandomGenerator = new RNGCryptoServiceProvider();
   private AuthorizationRequired _authorizationRequired;

   public AuthorizationRequired Required
   {
    get { return _authorizationRequired; }
    set { _authorizationRequired = value; }
   }

   /// <summary>
   /// Lowercase hex, two characters per byte; null or empty input gives "".
   /// </summary>
   private static string ToString(byte[] input)
   {
    if ((input == null) || (input.Length == 0))
    {
     return string.Empty;
    }
    var sb = new StringBuilder();
    foreach (var b in input)
    {
     sb.AppendFormat("{0:x2}", b);
    }
    return sb.ToString();
   }

   /// <summary>
   /// UTF-8 bytes of the string; null or empty gives an empty array, whose hash is still computed.
   /// </summary>
   private static byte[] ToBytes(string input)
   {
    if ((input == null) || (input.Length == 0))
    {
     return new byte[] { };
    }
    return Encoding.UTF8.GetBytes(input);
   }

   /// <summary>
   /// Joins the parts in the order receiver, code, sender, skipping null or whitespace-only parts.
   /// </summary>
   private static string Combine(string code, string sender, string receiver)
   {
    var sb = new StringBuilder();
    if (!string.IsNullOrWhiteSpace(receiver))
    {
     sb.Append(receiver);
    }
    if (!string.IsNullOrWhiteSpace(code))
    {
     sb.Append(code);
    }
    if (!string.IsNullOrWhiteSpace(sender))
    {
     sb.Append(sender);
    }
    return sb.ToString();
   }

   /// <summary>
   /// Example: receiver "", passcode "1234" and sender nonce N hash the UTF-8 bytes of "1234"
   /// followed by N, giving 64 hex characters.
   /// </summary>
   private static string Hash(string code, string sender, string receiver)
   {
    var input = ToBytes(Combine(code, sender, receiver));
    return ToString(SHA256.Create().ComputeHash(input));
   }

   private static string CreateNonce()
   {
    // 16 random bytes give a 32-character hex nonce, fresh for each request.
    var input = new byte[16];
    RandomGenerator.GetBytes(input);
    var sb = new StringBuilder();
    foreach (var b in input)
    {
     sb.AppendFormat("{0:x2}", b);
    }
    return sb.ToString();
   }

   public Authorization Authorize(string passcode)
   {
    // A blank passcode sends no authorization at all.
    if (string.IsNullOrWhiteSpace(passcode))
    {
     return null;
    }
    var sender = CreateNonce();
    // The code is SHA-256 over receiver nonce, then passcode, then sender nonce, concatenated as
    // UTF-8 and written as lowercase hex; empty parts are left out of the input.
    var receiver = Required != null ? Required.Nonce : string.Empty;
    var code = Hash(passcode, sender, receiver);
    return new Authorization
    {
     Code = code
     ,
     SenderNonce = sender
     ,
     ReceiverNonce = receiver
    };
   }
  }

  /// <summary>
  /// Tracks at most one heartbeat in flight for the current session handle. Replies are checked
  /// against the handle and sequence before the round-trip time goes to the handler.
  /// </summary>
  private class HeartbeatMonitor
  {
   private readonly Action<long, TimeSpan> _handler;
   private readonly object _sync = new object();
   private Timer _timer;
   /// <summary>
   /// Session handle echoed in each request; 0 counts as invalid in the response checks.
   /// </summary>
   private long _handle;
   /// <summary>
   /// Running counter for request sequence numbers.
   /// </summary>
   private long _sequence;
   /// <summary>
   /// Sequence of the request awaiting a reply; 0 means none.
   /// </summary>
   private long _activeSequence;

   public HeartbeatMonitor(TimeSpan interval, Action<long, TimeSpan> handler)
   {
    Interval = interval;
    _handler = handler;
   }

   public TimeSpan Interval { get; set; }
   private TimeSpan Now => App.Now;

   public void Start(long handle)
   {
   }

   public void Stop()
   {
   }

   private void Send()
   {
    SessionHeartbeatRequest request;
    lock (_sync)
    {
     // Only one heartbeat may be outstanding; a tick that finds an active sequence skips sending
     // rather than queuing a second request.
     if (_activeSequence != 0)
     {
      Log.Info(Tag, "heartbeat  ACTIVE REQUEST  handle= 0x{0:x8}  sequence= {1}", _handle, _activeSequence);
      return;
     }
     // Sequence 0 marks "no request in flight", so after the counter wraps past zero it is bumped
     // again to keep 0 out of use.
     var sequence = ++_sequence;
     if (sequence == 0)
     {
      sequence = ++_sequence;
     }
     request = new SessionHeartbeatRequest
     {
      Handle = _handle
      ,
      Sequence = sequence
      ,
      Payload = Now.ToString()
     };
     _activeSequence = request.Sequence;
    }
    // The success callback checks the handle before the locked checks, so replies for another or a
    // cleared handle are dropped without logging.
    M360Tx.SendHeartbeat(request,
     (req, resp) =>
     {
      if ((resp.Handle == _handle) && (_handle != 0))
      {
       OnHeartbeatResponse(req, resp);
      }
     },
     (req, code, message, data) => { OnHeartbeatFailed(req, code, message); });
   }

   /// <summary>
   /// Handle, sequence and zero checks run under the lock, and only a matching reply clears the
   /// active sequence and reports its time.
   /// </summary>
   private void OnHeartbeatResponse(SessionHeartbeatRequest request, SessionHeartbeatResponse response)
   {
    lock (_sync)
    {
     if (response.Handle != _handle)
     {
      Log.Error(Tag, "heartbeat  WRONG HANDLE  received= 0x{0:x8}  expected= 0x{1:x8}", response.Handle, _handle);
      return;
     }
     if (_handle == 0)
     {
      Log.Error(Tag, "heartbeat  INVALID HANDLE  handle= 0x{0:x8}", _handle);
      return;
     }
     if (response.Sequence != _activeSequence)
     {
      Log.Error(Tag, "heartbeat  WRONG SEQUENCE  received= {0}  expected= {1}", response.Sequence, _activeSequence);
      return;
     }
     // Both the mismatch check above and this zero check are needed: a response for sequence 0
     // would otherwise match an idle monitor whose active sequence is also 0.
     if (_activeSequence == 0)
     {
      Log.Error(Tag, "heartbeat  INVALID SEQUENCE  sequence= {0}", _activeSequence);
      return;
     }
     _activeSequence = 0;
    }
    var now = Now;
    // Round trip is local now minus the echoed send time, e.g. sent at 00:10:00.000 and answered
    // at 00:10:00.250 gives 250 ms.
    var then = TimeSpan.Parse(response.Payload);
    var elapsed = now - then;
    Log.Debug(Tag, "heartbeat  handle= 0x{0:x8}  sequence= {1}  elapsed= {2}", response.Handle, response.Sequence, elapsed);
    _handler.Invoke(response.Sequence, elapsed);
   }

   /// <summary>
   /// Runs on the library's error callback; the elapsed time is measured from the request's own
   /// payload and only logged.
   /// </summary>
   private void OnHeartbeatFailed(SessionHeartbeatRequest request, ErrorCodes code, string message)
   {
    lock (_sync)
    {
     // Clearing the active sequence on failure lets the next tick send again instead of waiting
     // forever on a lost reply.
     _activeSequence = 0;
     var now = Now;
     var then = TimeSpan.Parse(request.Payload);
     var elapsed = now - then;
     Log.Info(Tag, "task.session-heartbeat  ERROR  request= {0}  error code= {1}  error message= {2}  elapsed= {3}", request, code, message, elapsed);
    }
   }
  }

  /*** END ***/
 }
}
