/*
 * Describes a sender that finds receiver endpoints, logs in to one, streams video and audio to it,
 * and reports its state. Most adjustable values follow one pattern: a read-only property, a Set
 * method that takes the value with an onComplete and an onError callback, and a Changed event
 * carrying the sender and two values of the property's type. Support flags and other boolean
 * values instead carry a single bool in their events. The status values for service, connection,
 * login and streaming each pair a property with a Changed event. They are backed by parameterless
 * events and Is properties for individual states. Every operation returns void and reports its
 * outcome only through the callbacks it is given.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
using Crestron.Zalbera.Presentation.Core.Enums;
using Crestron.Zalbera.Presentation.Core.Utilities;
using Crestron.Zalbera.Common.Interfaces.Canvas;

namespace Crestron.Zalbera.Presentation.Core.Interfaces
{
    /// <summary>
    /// No property has a setter, so a value that can be changed from outside is changed through its
    /// Set method, and the result comes back through the supplied callbacks.
    /// </summary>
    public interface IZalbeRaSender
    {
        string Name { get; }

        LibraryInformation Library { get; }

#region Username

        string Username { get; }
        /// <summary>
        /// Both callbacks are parameterised by the sender type and by string, the same type as the
        /// requested value.
        /// </summary>
        void SetUsername(string value,
            TaskPropertyUpdated<IZalbeRaSender, string> onComplete,
            TaskErrored<IZalbeRaSender, string> onError);

        event Action<IZalbeRaSender, string, string> UsernameChanged;

        #endregion

        #region Passcode

        /// <summary>
        /// Passcode has a getter and a Changed event but no Set method; Login is the only member
        /// that accepts a passcode.
        /// </summary>
        string Passcode { get; }

        event Action<IZalbeRaSender, string, string> PasscodeChanged;

        #endregion

        #region Service

        ServiceStatus ServiceStatus { get; }
        event Action<IZalbeRaSender, ServiceStatus, ServiceStatus> ServiceStatusChanged;

        #endregion

        #region Connection

        ConnectionStatus ConnectionStatus { get; }
        event Action<IZalbeRaSender, ConnectionStatus, ConnectionStatus> ConnectionStatusChanged;

        #endregion

        #region Authentication
        LoginStatus LoginStatus { get; }

        event Action<IZalbeRaSender, LoginStatus, LoginStatus> LoginStatusChanged;

        #endregion

        #region Streaming
        StreamingStatus StreamingStatus { get; }

        event Action<IZalbeRaSender, StreamingStatus, StreamingStatus> StreamingStatusChanged;

        #endregion

        #region Connectivity

        /// <summary>
        /// Each event here pairs with an Is property below: Loaded, Connected and LoggedIn have
        /// opposites, and streaming has three states, Playing, Paused and Stopped.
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

        bool IsLoaded { get; }
        bool IsUnloaded { get; }

        bool IsConnected { get; }
        bool IsDisconnected { get; }

        bool IsLoggedIn { get; }
        bool IsLoggedOut { get; }

        bool IsPlaying { get; }
        bool IsPaused { get; }
        bool IsStopped { get; }

        #endregion

        #region Endpoint

        /// <summary>
        /// Endpoints is a plain sequence with no change event, so callers re-read it; Endpoint is a
        /// single receiver with its own EndpointChanged event.
        /// </summary>
        IEnumerable<IZalbeRaReceiverEndpoint> Endpoints { get; }

        IZalbeRaReceiverEndpoint Endpoint { get; }

        event Action<IZalbeRaSender, IZalbeRaReceiverEndpoint, IZalbeRaReceiverEndpoint> EndpointChanged;

        #endregion

        #region Layout

        /// <summary>
        /// ScreenLayout and OccupiedScreenPosition are read-only with Changed events;
        /// ScreenPosition is the only layout value with a Set method, and IsScreenPositionSupported
        /// has its own event for when support changes.
        /// </summary>
        ScreenLayout ScreenLayout { get; }
        event Action<IZalbeRaSender, ScreenLayout, ScreenLayout> ScreenLayoutChanged;

        bool IsScreenPositionSupported { get; }
        event Action<IZalbeRaSender, bool> IsScreenPositionSupportedChanged;

        ScreenPosition ScreenPosition { get; }
        void SetScreenPosition(ScreenPosition value, TaskPropertyUpdated<IZalbeRaSender, ScreenPosition> onComplete,
            TaskErrored<IZalbeRaSender, ScreenPosition> onError);
        event Action<IZalbeRaSender, ScreenPosition, ScreenPosition> ScreenPositionChanged;

        ScreenPosition OccupiedScreenPosition { get; }
        event Action<IZalbeRaSender, ScreenPosition, ScreenPosition> OccupiedScreenPositionChanged;

        #endregion

        #region ResponseTime

        /// <summary>
        /// ResponseTime is an event only, with no matching property, and passes a ulong and a
        /// TimeSpan alongside the sender.
        /// </summary>
        event Action<IZalbeRaSender, ulong, TimeSpan> ResponseTime;

        #endregion

        #region Latency

        Latency Latency { get; }
        void SetLatency(Latency value, TaskPropertyUpdated<IZalbeRaSender, Latency> onComplete,
            TaskErrored<IZalbeRaSender, Latency> onError);
        event Action<IZalbeRaSender, Latency, Latency> LatencyChanged;
        #endregion
        #region Video

        /// <summary>
        /// VideoCodecsSupported has no change event, unlike the selected VideoCodec, which can be
        /// set and reports changes.
        /// </summary>
        IEnumerable<VideoCodec> VideoCodecsSupported { get; }
        VideoCodec VideoCodec { get; }
        void SetVideoCodec(VideoCodec value, TaskPropertyUpdated<IZalbeRaSender, VideoCodec> onComplete, 
            TaskErrored<IZalbeRaSender, VideoCodec> onError);
        event Action<IZalbeRaSender, VideoCodec, VideoCodec> VideoCodecChanged;

        int VideoMaxFps { get; }
        void SetVideoMaxFps(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete,
            TaskErrored<IZalbeRaSender, int> onError);
        event Action<IZalbeRaSender, int, int> VideoMaxFpsChanged;

        Size VideoMaxResolution { get; }
        void SetVideoMaxResolution(Size value, TaskPropertyUpdated<IZalbeRaSender, Size> onComplete, 
            TaskErrored<IZalbeRaSender, Size> onError);
        event Action<IZalbeRaSender, Size, Size> VideoMaxResolutionChanged;

        int VideoMaxBitrate { get; }
        void SetVideoMaxBitrate(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, 
            TaskErrored<IZalbeRaSender, int> onError);
        event Action<IZalbeRaSender, int, int> VideoMaxBitrateChanged;

        int VideoQuality { get; }
        void SetVideoQuality(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, 
            TaskErrored<IZalbeRaSender, int> onError);
        event Action<IZalbeRaSender, int, int> VideoQualityChanged;

        VideoSource VideoSource { get; }
        void SetVideoSource(VideoSource value, TaskPropertyUpdated<IZalbeRaSender, VideoSource> onComplete, 
            TaskErrored<IZalbeRaSender, VideoSource> onError);
        event Action<IZalbeRaSender, VideoSource, VideoSource> VideoSourceChanged;
        #endregion

        #region Audio

        /// <summary>
        /// The support flags in this region are read-only with their own events, and no Set method
        /// here takes them as a parameter.
        /// </summary>
        bool IsAudioMuted { get; }
        void SetIsAudioMuted(bool value, TaskPropertyUpdated<IZalbeRaSender, bool> onComplete, 
            TaskErrored<IZalbeRaSender, bool> onError);
        event Action<IZalbeRaSender, bool> IsAudioMutedChanged;

        bool IsRemoteAudioMuteSupported { get; }
        event Action<IZalbeRaSender, bool> IsRemoteAudioMuteSupportedChanged;

        bool IsAudioVolumeSupported { get; }
        event Action<IZalbeRaSender, bool> IsAudioVolumeSupportedChanged;

        int AudioVolume { get; }
        void SetAudioVolume(int value, TaskPropertyUpdated<IZalbeRaSender, int> onComplete, 
            TaskErrored<IZalbeRaSender, int> onError);
        event Action<IZalbeRaSender, int, int> AudioVolumeChanged;

        #endregion

        #region RemoteView
        bool IsRemoteViewSupported { get; }
        event Action<IZalbeRaSender, bool> IsRemoteViewSupportedChanged;

        bool IsRemoteViewEnabled { get; }
        void SetIsRemoteViewEnabled(bool value, TaskPropertyUpdated<IZalbeRaSender, bool> onComplete,
            TaskErrored<IZalbeRaSender, bool> onError);
        event Action<IZalbeRaSender, bool> IsRemoteViewEnabledChanged;

        #endregion

        #region Project Lock

        bool IsProjectionLocked { get; }
        event Action<IZalbeRaSender,bool> IsProjectionLockedChanged;
        /// <summary>
        /// IsAutoPresentDisabled, unlike IsProjectionLocked, has no Changed event.
        /// </summary>
        bool IsAutoPresentDisabled { get; }

        #endregion

        void Close(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);

        /// <summary>
        /// Query resolves one address to one endpoint, while Discover takes a scan time and a retry
        /// count and completes with a sequence of endpoints.
        /// </summary>
        void Query(string address, TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<IZalbeRaSender> onError);
        void Discover(TimeSpan scanTime, int retries, TaskCompleted<IZalbeRaSender, IEnumerable<IZalbeRaReceiverEndpoint>> onComplete, TaskErrored<IZalbeRaSender> onError);
        /// <summary>
        /// The two Login overloads take either an address string or an endpoint object, with a
        /// username and passcode, and both complete with an endpoint.
        /// </summary>
        void Login(string address, string username, string passcode, TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete,
            TaskErrored<IZalbeRaSender> onError);
        void Login(IZalbeRaReceiverEndpoint endpoint, string username, string passcode,
            TaskCompleted<IZalbeRaSender, IZalbeRaReceiverEndpoint> onComplete, TaskErrored<IZalbeRaSender> onError);
        void Disconnect(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);

        void Play(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);
        void Pause(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);
        void Stop(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);

        void StartAudio(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);

        void StopAudio(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);
        void EnableLogging(string path, TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);
        void DisableLogging(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);

        /// <summary>
        /// The three encryption switches are passed together in one call, and the interface has no
        /// getters for them.
        /// </summary>
        void SetEncryptSetting(bool encProbe, bool encMessage, bool validateCer, TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);
        void Initialize(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);
        void ReInitialize(TaskCompleted<IZalbeRaSender> onComplete, TaskErrored<IZalbeRaSender> onError);
        /// <summary>
        /// BitrateLevelChanged is the only method that takes no arguments and no callbacks.
        /// </summary>
        void BitrateLevelChanged();

        /// <summary>
        /// The peripheral video and audio formats are read-only and have no Changed events.
        /// </summary>
        PeripheralVideoFormat PeripheralVideoFormat { get; }
        PeripheralAudioFormat PeripheralAudioFormat { get; }
    }
}
