/*
 * Declares a presentation sender that loads a service, finds receivers, logs in to one and streams
 * video and audio to it, while exposing its status and tunable settings. Every operation and
 * setter is asynchronous in callback style: the caller passes an onComplete delegate and an
 * onError delegate, and errors arrive as an ErrorCode with a message. All properties are
 * read-only; values callers may change go through a matching Set method, whose completion carries
 * the old and new value and whose error callback carries a value of the property's type. Status
 * and condition properties are updated internally, and most have a matching change event.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using zalbera.services.definitions;

namespace zalbera.services
{
    public interface IZalbeRaSender
    {
        // Static properties - set once
        string Name { get; }
        LibraryInformation Library { get; }
        string Username { get; }
        /// <summary>
        /// Completion reports both the previous and the new name; the same old/new pattern applies
        /// to every Set method below.
        /// </summary>
        void SetUsername(string value,
            TaskPropertyUpdated<IZalbeRaSender, string> onComplete,
            TaskErrored<IZalbeRaSender, string> onError);
        /// <summary>
        /// Passcode has no setter; the only passcode input in this interface is the passcode
        /// argument of Login.
        /// </summary>
        string Passcode { get; }

        // Dynamic properties - status
        //  updated internally as other events processed
        ServiceStatus ServiceStatus { get; }
        ConnectionStatus ConnectionStatus { get; }
        LoginStatus LoginStatus { get; }
        StreamingStatus StreamingStatus { get; }

        bool IsLoaded { get; }
        bool IsUnloaded { get; }
        bool IsConnected { get; }
        bool IsDisconnected { get; }
        bool IsLoggedIn { get; }
        bool IsLoggedOut { get; }
        bool IsPlaying { get; }
        bool IsPaused { get; }
        bool IsStopped { get; }

        IEnumerable<IZalbeRaReceiverEndpoint> Endpoints { get; }
        /// <summary>
        /// The one current receiver, distinct from the Endpoints collection; EndpointChanged passes
        /// its previous and new value.
        /// </summary>
        IZalbeRaReceiverEndpoint Endpoint { get; }

        // Condition properties
        //  updated internally as other events processed
        ScreenLayout ScreenLayout { get; }

        /// <summary>
        /// Support flag paired with SetScreenPosition; its change event passes only the new bool,
        /// as do all the bool-flag events below.
        /// </summary>
        bool IsScreenPositionSupported { get; }
        ScreenPosition ScreenPosition { get; }
        void SetScreenPosition(ScreenPosition value,
            TaskPropertyUpdated<IZalbeRaSender, ScreenPosition> onComplete,
            TaskErrored<IZalbeRaSender, ScreenPosition> onError);
        /// <summary>
        /// Read-only and separate from the requested ScreenPosition; because each ScreenPosition
        /// cell has its own bit, one value can hold several cells, e.g. FourUpperLeft and
        /// FourLowerRight combine to 0x24.
        /// </summary>
        ScreenPosition OccupiedScreenPosition { get; }

        Latency Latency { get; }
        void SetLatency(Latency value,
            TaskPropertyUpdated<IZalbeRaSender, Latency> onComplete,
            TaskErrored<IZalbeRaSender, Latency> onError);

        /// <summary>
        /// Lists the codecs on offer, while VideoCodec holds the one in use; this list has no
        /// change event.
        /// </summary>
        IEnumerable<VideoCodec> VideoCodecsSupported { get; }
        VideoCodec VideoCodec { get; }
        void SetVideoCodec(VideoCodec value,
            TaskPropertyUpdated<IZalbeRaSender, VideoCodec> onComplete,
            TaskErrored<IZalbeRaSender, VideoCodec> onError);
        int VideoMaxFps { get; }
        void SetVideoMaxFps(int value,
            TaskPropertyUpdated<IZalbeRaSender, int> onComplete,
            TaskErrored<IZalbeRaSender, int> onError);
        /// <summary>
        /// Size is System.Windows.Size, so width and height are double values.
        /// </summary>
        Size VideoMaxResolution { get; }
        void SetVideoMaxResolution(Size value,
            TaskPropertyUpdated<IZalbeRaSender, Size> onComplete,
            TaskErrored<IZalbeRaSender, Size> onError);
        /// <summary>
        /// An int tops out at 2,147,483,647, so with the Bitrate constants 2 * Bitrate.Gbps still
        /// fits but 3 * Bitrate.Gbps does not.
        /// </summary>
        int VideoMaxBitrate { get; }
        void SetVideoMaxBitrate(int value,
            TaskPropertyUpdated<IZalbeRaSender, int> onComplete,
            TaskErrored<IZalbeRaSender, int> onError);
        int VideoQuality { get; }
        void SetVideoQuality(int value,
            TaskPropertyUpdated<IZalbeRaSender, int> onComplete,
            TaskErrored<IZalbeRaSender, int> onError);
        /// <summary>
        /// Several VideoSource names share a value, e.g. DisplayPrimary and Last are both 0x100, so
        /// comparisons cannot tell them apart.
        /// </summary>
        VideoSource VideoSource { get; }
        void SetVideoSource(VideoSource value,
            TaskPropertyUpdated<IZalbeRaSender, VideoSource> onComplete,
            TaskErrored<IZalbeRaSender, VideoSource> onError);

        bool IsAudioMuted { get; }
        void SetIsAudioMuted(bool value,
            TaskPropertyUpdated<IZalbeRaSender, bool> onComplete,
            TaskErrored<IZalbeRaSender, bool> onError);
        bool IsRemoteAudioMuteSupported { get; }

        bool IsAudioVolumeSupported { get; }
        int AudioVolume { get; }
        void SetAudioVolume(int value,
            TaskPropertyUpdated<IZalbeRaSender, int> onComplete,
            TaskErrored<IZalbeRaSender, int> onError);

        bool IsRemoteViewSupported { get; }
        bool IsRemoteViewEnabled { get; }
        void SetIsRemoteViewEnabled(bool value,
            TaskPropertyUpdated<IZalbeRaSender, bool> onComplete,
            TaskErrored<IZalbeRaSender, bool> onError);

        bool IsProjectionLocked { get; }
        /// <summary>
        /// Unlike IsProjectionLocked, IsAutoPresentDisabled has no change event, so a new value is
        /// only seen by reading it again.
        /// </summary>
        bool IsAutoPresentDisabled { get; }

        // Event/Callback interface
        //  each communicates when the property changed
        //  using the old and new value
        event Action<IZalbeRaSender, string, string> UsernameChanged;
        event Action<IZalbeRaSender, string, string> PasscodeChanged;

        event Action<IZalbeRaSender, ServiceStatus, ServiceStatus> ServiceStatusChanged;
        event Action<IZalbeRaSender, ConnectionStatus, ConnectionStatus> ConnectionStatusChanged;
        event Action<IZalbeRaSender, LoginStatus, LoginStatus> LoginStatusChanged;
        event Action<IZalbeRaSender, StreamingStatus, StreamingStatus> StreamingStatusChanged;

        /// <summary>
        /// These transition events carry only the sender, alongside the old/new status events
        /// above.
        /// </summary>
        event Action<IZalbeRaSender> Loaded;
        event Action<IZalbeRaSender> Unloaded;
        event Action<IZalbeRaSender> Connected;
        event Action<IZalbeRaSender> Disconnected;
        event Action<IZalbeRaSender> LoggedIn;
        event Action<IZalbeRaSender> LoggedOut;
        event Action<IZalbeRaSender> Playing;
        event Action<IZalbeRaSender> Paused;
        event Action<IZalbeRaSender> Stopped;

        event Action<IZalbeRaSender, IZalbeRaReceiverEndpoint, IZalbeRaReceiverEndpoint> EndpointChanged;

        event Action<IZalbeRaSender, ScreenLayout, ScreenLayout> ScreenLayoutChanged;
        event Action<IZalbeRaSender, bool> IsScreenPositionSupportedChanged;
        event Action<IZalbeRaSender, ScreenPosition, ScreenPosition> ScreenPositionChanged;
        event Action<IZalbeRaSender, ScreenPosition, ScreenPosition> OccupiedScreenPositionChanged;

        /// <summary>
        /// Unlike the Changed events, ResponseTime passes a ulong and a TimeSpan instead of an
        /// old/new pair.
        /// </summary>
        event Action<IZalbeRaSender, ulong, TimeSpan> ResponseTime;

        event Action<IZalbeRaSender, Latency, Latency> LatencyChanged;

        event Action<IZalbeRaSender, VideoCodec, VideoCodec> VideoCodecChanged;
        event Action<IZalbeRaSender, int, int> VideoMaxFpsChanged;
        event Action<IZalbeRaSender, Size, Size> VideoMaxResolutionChanged;
        event Action<IZalbeRaSender, int, int> VideoMaxBitrateChanged;
        event Action<IZalbeRaSender, int, int> VideoQualityChanged;
        event Action<IZalbeRaSender, VideoSource, VideoSource> VideoSourceChanged;

        event Action<IZalbeRaSender, bool> IsAudioMutedChanged;
        event Action<IZalbeRaSender, bool> IsAudioVolumeSupportedChanged;
        event Action<IZalbeRaSender, int, int> AudioVolumeChanged;
        event Action<IZalbeRaSender, bool> IsRemoteAudioMuteSupportedChanged;

        event Action<IZalbeRaSender, bool> IsRemoteViewSupportedChanged;
        event Action<IZalbeRaSender, bool> IsRemoteViewEnabledChanged;

        event Action<IZalbeRaSender, bool> IsProjectionLockedChanged;

        // Methods
        void Initialize(TaskCompleted<IZalbeRaSender> onComplete,
            TaskErrored<IZalbeRaSender> onError);

        void Close(TaskCompleted<IZalbeRaSender> onComplete,
            TaskErrored<IZalbeRaSender> onError);

        /// <summary>
        /// Query resolves one address to a single endpoint, whereas Discover completes with a
        /// collection of them.
        /// </summary>
        void Query(string address,
            TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete,
            TaskErrored<IZalbeRaSender> onError);

        void Discover(TaskCompleted<IZalbeRaSender, IEnumerable<IZalbeRaReceiverEndpoint>> onComplete,
            TaskErrored<IZalbeRaSender> onError);

        void Login(string address, string username, string passcode,
            TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete,
            TaskErrored<IZalbeRaSender> onError);

        /// <summary>
        /// This overload takes an endpoint, such as one from Query or Discover, instead of an
        /// address string; both complete with an endpoint.
        /// </summary>
        void Login(IZalbeRaReceiverEndpoint endpoint, string username, string passcode,
            TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete,
            TaskErrored<IZalbeRaSender> onError);

        void Disconnect(TaskCompleted<IZalbeRaSender> onComplete,
            TaskErrored<IZalbeRaSender> onError);

        void Play(TaskCompleted<IZalbeRaSender> onComplete,
            TaskErrored<IZalbeRaSender> onError);

        void Pause(TaskCompleted<IZalbeRaSender> onComplete,
            TaskErrored<IZalbeRaSender> onError);

        void Stop(TaskCompleted<IZalbeRaSender> onComplete,
            TaskErrored<IZalbeRaSender> onError);

        // Debugging
        void EnableLogging(string path, TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);
        /// <summary>
        /// Pairs with EnableLogging, which takes the log path; disabling needs only the callbacks.
        /// </summary>
        void DisableLogging(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);

        // Security
        void SetEncryptSetting(bool encProbe, bool encMessage, bool validateCer,
            TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);
    }
}
