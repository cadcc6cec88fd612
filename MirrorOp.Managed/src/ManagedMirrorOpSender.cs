using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

namespace MirrorOp.Managed
{
    /// <summary>
    /// Provides access to MirrorOp SDK <see cref="Sender"/> object APIs.
    /// </summary>
    public abstract class ManagedMirrorOpSender : IDisposable
    {
        /// <summary>
        /// Get or set a value indicating if audio playback is on the receiver.
        /// Upon a call to this method, the <see cref="AudioProjectionChanged"/> event is invoked with the new value.
        /// </summary>
        public abstract bool AudioProjection { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        /// <summary>
        /// This event is invoked after the <see cref="AudioProjection"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, bool> AudioProjectionChanged;

        /// <summary>
        /// Raises the event <see cref="AudioProjectionChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        [SpecialName]
        protected void raise_AudioProjectionChanged(ManagedMirrorOpSender value0, [MarshalAs(UnmanagedType.U1)] bool value1) => AudioProjectionChanged?.Invoke(value0, value1);

        /// <summary>
        /// Get a value indicating if keeping remote view on is always on or not.
        /// </summary>
        public abstract bool IsRemoteViewAlwaysOn { [return: MarshalAs(UnmanagedType.U1)] get; protected set; }

        /// <summary>
        /// This event is invoked after the <see cref="IsRemoteViewAlwaysOn"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, bool> IsRemoteViewAlwaysOnChanged;

        /// <summary>
        /// Raises the event <see cref="IsRemoteViewAlwaysOnChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        [SpecialName]
        protected void raise_IsRemoteViewAlwaysOnChanged(ManagedMirrorOpSender value0, [MarshalAs(UnmanagedType.U1)] bool value1) => IsRemoteViewAlwaysOnChanged?.Invoke(value0, value1);

        /// <summary>
        /// Get or set a value indicating if remote view is on (true) or off (false).
        /// Upon a call to this method, the <see cref="RemoteViewChanged"/> event is invoked with the new value.
        /// </summary>
        public abstract bool RemoteView { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        /// <summary>
        /// This event is invoked after the <see cref="RemoteView"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, bool> RemoteViewChanged;

        /// <summary>
        /// Raises the event <see cref="RemoteViewChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        [SpecialName]
        protected void raise_RemoteViewChanged(ManagedMirrorOpSender value0, [MarshalAs(UnmanagedType.U1)] bool value1) => RemoteViewChanged?.Invoke(value0, value1);

        /// <summary>
        /// Get or set the desktop to be sent.
        /// This value can be determined using the <see cref="DesktopShare.Desktops" /> property.
        /// Upon a call to this method, the <see cref="DisplayChanged"/> event is invoked with the new value.
        /// </summary>
        public abstract Display Display { get; set; }

        /// <summary>
        /// This event is invoked after the <see cref="Display"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, Display, Display> DisplayChanged;

        /// <summary>
        /// Raises the event <see cref="DisplayChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        [SpecialName]
        protected void raise_DisplayChanged(ManagedMirrorOpSender value0, Display value1, Display value2) => DisplayChanged?.Invoke(value0, value1, value2);

        /// <summary>
        /// Get or set the number of views to be sent: one or four.
        /// Upon a call to this method, the <see cref="ViewChanged"/> event is invoked with the new value.
        /// </summary>
        public abstract QuadView View { get; set; }

        /// <summary>
        /// This event is invoked after the <see cref="View"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, QuadView, QuadView> ViewChanged;

        /// <summary>
        /// Raises the event <see cref="ViewChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        [SpecialName]
        protected void raise_ViewChanged(ManagedMirrorOpSender value0, QuadView value1, QuadView value2) => ViewChanged?.Invoke(value0, value1, value2);

        /// <summary>
        /// Get the number of views being sent by the receiver: one or four.
        /// </summary>
        public abstract QuadView ReceiverView { get; }

        /// <summary>
        /// Get a <see cref="ReceiverEndpoint"/> with information about the current receiver the sender is logged into.
        /// This information is only valid if <see cref="IsLoggedIn"/> returns true and contains the information of the receiver the sender is connected to.
        /// </summary>
        public abstract ReceiverEndpoint Endpoint { get; protected set; }

        /// <summary>
        /// Get or set username used for security purpose this sender identifies itself when connecting to the receiver.
        /// Upon a call to this method, the <see cref="UsernameChanged"/> event is invoked with the new value.
        /// </summary>
        public abstract string Username { get; set; }

        /// <summary>
        /// This event is invoked after the <see cref="Username"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, string, string> UsernameChanged;

        /// <summary>
        /// Raises the event <see cref="UsernameChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        [SpecialName]
        protected void raise_UsernameChanged(ManagedMirrorOpSender value0, string value1, string value2) => UsernameChanged?.Invoke(value0, value1, value2);

        /// <summary>
        /// Get or set code or passcode used for security purpose, must match the one used by the receiver in order to permit a connection.
        /// Upon a call to this method, the <see cref="CodeChanged"/> event is invoked with the new value.
        /// </summary>
        public abstract string Code { get; set; }

        /// <summary>
        /// This event is invoked after the <see cref="Code"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, string, string> CodeChanged;

        /// <summary>
        /// Raises the event <see cref="CodeChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        [SpecialName]
        protected void raise_CodeChanged(ManagedMirrorOpSender value0, string value1, string value2) => CodeChanged?.Invoke(value0, value1, value2);

        /// <summary>
        /// Get or set a value indicating the maximum number of frames per second to be sent.
        /// Upon a call to this method, the <see cref="MaxFpsChanged"/> event is invoked with the new value.
        /// </summary>
        public abstract int MaxFps { get; set; }

        /// <summary>
        /// This event is invoked after the <see cref="MaxFps"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, int, int> MaxFpsChanged;

        /// <summary>
        /// Raises the event <see cref="MaxFpsChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        [SpecialName]
        protected void raise_MaxFpsChanged(ManagedMirrorOpSender value0, int value1, int value2) => MaxFpsChanged?.Invoke(value0, value1, value2);

        /// <summary>
        /// Get or set a flag indicating if transmission of realtime video is enabled.
        /// Initially this flag has the value <c>false</c>.
        /// Upon a call to this method, the <see cref="IsRealtimeChanged"/> event is invoked with the new value.
        /// </summary>
        /// <remarks>
        /// When realtime video is enabled AND <see cref="MaxFps"/> is greater than zero, the sender will transmit realtime video frames at the maximum rate indicated by <see cref="MaxFps"/>.
        /// </remarks>
        public abstract bool IsRealtime { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        /// <summary>
        /// This event is invoked after the <see cref="IsRealtime"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, bool> IsRealtimeChanged;

        /// <summary>
        /// Raises the event <see cref="IsRealtimeChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        [SpecialName]
        protected void raise_IsRealtimeChanged(ManagedMirrorOpSender value0, [MarshalAs(UnmanagedType.U1)] bool value1) => IsRealtimeChanged?.Invoke(value0, value1);

        /// <summary>
        /// Get or set a value in the range [<c>0</c>..<c>100</c>] indicating the audio volume.
        /// </summary>
        /// <remarks>
        /// Setting the value to zero mutes the audio altogether.
        /// </remarks>
        public abstract uint Volume { get; set; }

        /// <summary>
        /// This event is invoked after the <see cref="Volume"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, uint, uint> VolumeChanged;

        /// <summary>
        /// Raises the event <see cref="VolumeChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        [SpecialName]
        protected void raise_VolumeChanged(ManagedMirrorOpSender value0, uint value1, uint value2) => VolumeChanged?.Invoke(value0, value1, value2);

        /// <summary>
        /// Get or set a value in the range [<c>0</c>..<c>100</c>] indicating video quality.
        /// </summary>
        public abstract int Quality { get; set; }

        /// <summary>
        /// This event is invoked after the <see cref="Quality"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, int, int> QualityChanged;

        /// <summary>
        /// Raises the event <see cref="QualityChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        [SpecialName]
        protected void raise_QualityChanged(ManagedMirrorOpSender value0, int value1, int value2) => QualityChanged?.Invoke(value0, value1, value2);

        /// <summary>
        /// Get or set the preferred video codec for digital data transmission. Initially set to <see cref="VideoCodec.Invalid"/> so it will send what the receiver's receive.
        /// </summary>
        public abstract VideoCodec PreferredCodec { get; set; }

        /// <summary>
        /// This event is invoked after the <see cref="PreferredCodec"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, VideoCodec, VideoCodec> PreferredCodecChanged;

        /// <summary>
        /// Raises the event <see cref="PreferredCodecChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        [SpecialName]
        protected void raise_PreferredCodecChanged(ManagedMirrorOpSender value0, VideoCodec value1, VideoCodec value2) => PreferredCodecChanged?.Invoke(value0, value1, value2);

        /// <summary>
        /// Get a value indicating if the connected receiver supports H.264 video codec. This value is only valid after a successful login into a receiver.
        /// </summary>
        public abstract bool IsH264Supported { [return: MarshalAs(UnmanagedType.U1)] get; protected set; }

        /// <summary>
        /// This event is invoked after the <see cref="IsH264Supported"/> value is changed.
        /// </summary>
        public event Action<ManagedMirrorOpSender, bool> IsH264SupportedChanged;

        /// <summary>
        /// Raises the event <see cref="IsH264SupportedChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        [SpecialName]
        protected void raise_IsH264SupportedChanged(ManagedMirrorOpSender value0, [MarshalAs(UnmanagedType.U1)] bool value1) => IsH264SupportedChanged?.Invoke(value0, value1);

        /// <summary>
        /// Get the current error message.
        /// </summary>
        public abstract string ErrorMessage { get; }

        /// <summary>
        /// Get the current error code.
        /// </summary>
        public abstract int ErrorCode { get; }

        /// <summary>
        /// Get the current sender status.
        /// </summary>
        public abstract SenderStatus Status { get; }

        /// <summary>
        /// Get a value indicating if the sender is currently logged into a receiver.
        /// </summary>
        public abstract bool IsLoggedIn { [return: MarshalAs(UnmanagedType.U1)] get; protected set; }

        /// <summary>
        /// This event is invoked after a successful login to a receiver.
        /// </summary>
        public event Action<ManagedMirrorOpSender> LoggedIn;

        /// <summary>
        /// Raises the event <see cref="LoggedIn" />.
        /// </summary>
        [SpecialName]
        protected void raise_LoggedIn(ManagedMirrorOpSender value0) => LoggedIn?.Invoke(value0);

        /// <summary>
        /// This event is invoked after a call to <see cref="Logout()"/>.
        /// </summary>
        public event Action<ManagedMirrorOpSender> LoggedOut;

        /// <summary>
        /// Raises the event <see cref="LoggedOut" />.
        /// </summary>
        [SpecialName]
        protected void raise_LoggedOut(ManagedMirrorOpSender value0) => LoggedOut?.Invoke(value0);

        /// <summary>
        /// Get the current playing state of the sender.
        /// </summary>
        public abstract PlayingState State { get; protected set; }

        /// <summary>
        /// Get a value indicating if the sender is currently started.
        /// </summary>
        public abstract bool IsStarted { [return: MarshalAs(UnmanagedType.U1)] get; protected set; }

        /// <summary>
        /// Get a value indicating if the sender is currently paused.
        /// </summary>
        public abstract bool IsPaused { [return: MarshalAs(UnmanagedType.U1)] get; protected set; }

        /// <summary>
        /// Get a value indicating if the sender is currently stopped.
        /// </summary>
        public abstract bool IsStopped { [return: MarshalAs(UnmanagedType.U1)] get; protected set; }

        /// <summary>
        /// This event is invoked after a successful call to <see cref="Start(QuadView)"/>
        /// </summary>
        public event Action<ManagedMirrorOpSender> Started;

        /// <summary>
        /// Raises the event <see cref="Started" />.
        /// </summary>
        [SpecialName]
        protected void raise_Started(ManagedMirrorOpSender value0) => Started?.Invoke(value0);

        /// <summary>
        /// This event is invoked after a successful call to <see cref="Pause()"/>
        /// </summary>
        public event Action<ManagedMirrorOpSender> Paused;

        /// <summary>
        /// Raises the event <see cref="Paused" />.
        /// </summary>
        [SpecialName]
        protected void raise_Paused(ManagedMirrorOpSender value0) => Paused?.Invoke(value0);

        /// <summary>
        /// This event is invoked after a successful call to <see cref="Stop()"/>
        /// </summary>
        public event Action<ManagedMirrorOpSender> Stopped;

        /// <summary>
        /// Raises the event <see cref="Stopped" />.
        /// </summary>
        [SpecialName]
        protected void raise_Stopped(ManagedMirrorOpSender value0) => Stopped?.Invoke(value0);

        /// <summary>
        /// This event is invoked whenever a connection with the receiver is lost/dropped.
        /// </summary>
        public event Action<ManagedMirrorOpSender> Disconnected;

        /// <summary>
        /// Raises the event <see cref="Disconnected" />.
        /// </summary>
        [SpecialName]
        protected void raise_Disconnected(ManagedMirrorOpSender value0) => Disconnected?.Invoke(value0);

        /// <summary>
        /// This event is invoked whenever a live connection with the receiver is lost/dropped.
        /// </summary>
        public event Action<ManagedMirrorOpSender> VideoDisconnected;

        /// <summary>
        /// Raises the event <see cref="VideoDisconnected" />.
        /// </summary>
        [SpecialName]
        protected void raise_VideoDisconnected(ManagedMirrorOpSender value0) => VideoDisconnected?.Invoke(value0);

        /// <summary>
        /// This event is invoked after the <see cref="State"/> value of the sender changes. This occurs after a call to <see cref="Start(QuadView)"/>, <see cref="Stop()"/> or <see cref="Pause()"/> calls.
        /// </summary>
        public event Action<ManagedMirrorOpSender, PlayingState, PlayingState> StateChanged;

        /// <summary>
        /// Raises the event <see cref="StateChanged" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        [SpecialName]
        protected void raise_StateChanged(ManagedMirrorOpSender value0, PlayingState value1, PlayingState value2) => StateChanged?.Invoke(value0, value1, value2);

        /// <summary>
        /// Get the version of this library.
        /// </summary>
        public static int Version => NativeModule.GetVersion();

        /// <summary>
        /// Set log file name. Logging is stopped if <paramref name="logfile"/> is null.
        /// The log file is overwritten each session unless <paramref name="append"/> is set to true.
        /// </summary>
        public abstract int SetLog(string logfile, [MarshalAs(UnmanagedType.U1)] bool append);

        /// <summary>
        /// This event is invoked after the receiver calls back to the sender when certain operations are perfomed in the receiver itself by the user.
        /// This event thus informs the sender code that another module has modified a vital piece of state information.
        /// </summary>
        public event Action<ManagedMirrorOpSender, uint, uint> ReceiverAcked;

        /// <summary>
        /// Raises the event <see cref="ReceiverAcked" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        [SpecialName]
        protected void raise_ReceiverAcked(ManagedMirrorOpSender value0, uint value1, uint value2) => ReceiverAcked?.Invoke(value0, value1, value2);

        /// <summary>
        /// This event is invoked after an internal message is generated and ready for handling.
        /// </summary>
        public event Action<ManagedMirrorOpSender, int, string, string> Message;

        /// <summary>
        /// Raises the event <see cref="Message" />.
        /// </summary>
        /// <param name="value0"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="value3"></param>
        [SpecialName]
        protected void raise_Message(ManagedMirrorOpSender value0, int value1, string value2, string value3) => Message?.Invoke(value0, value1, value2, value3);

        /// <summary>
        /// Initialize internal resources or structures so that it can be used.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Close the sender connection and all internal resources.
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// Get a receiver endpoint with information about a particular IP address. If successful, the receiver's information will be reported in the <paramref name="endpoint"/> parameter.
        /// </summary>
        public abstract int GetReceiverEndpoint(string ipAddress, out ReceiverEndpoint endpoint);

        /// <summary>
        /// Scan the network for all receivers currently running and ready to be contacted. If successful, all receivers information will be reported in the <paramref name="list"/> parameter.
        /// <para>
        /// <b>NOTE:</b> The size of the buffer <paramref name="list"/> will need to be specified accordingly: either empty list will automatically be resized, non-empty list will be as long as the method returns.
        /// </para>
        /// </summary>
        public abstract int DiscoverReceivers(out ReceiverEndpointList list);

        /// <summary>
        /// Login the sender into a receiver if we are not already logged in. This method will success only when the given code in <paramref name="code"/> matches the receiver's one. Furthermore, a username must be set for security purpose.
        /// </summary>
        public abstract int Login(string ipAddress, string username, string code);

        /// <summary>
        /// Logout the sender from the connected receiver if we are logged in.
        /// </summary>
        public abstract void Logout();

        /// <summary>
        /// Get the receiver's screen resolution. This values not only depend on the receiver, but also on the number of views being sent (either one or four).
        /// </summary>
        public abstract int GetReceiverResolution(ref int width, ref int height);

        /// <summary>
        /// Set the desktop of the given display for sending as soon as the sender starts transmitting. This method allows to change the displayed desktop at real time.
        /// The current desktop show on the given display can be determined using the <see cref="DesktopShare.Desktops" /> property.
        /// </summary>
        public abstract int SetDisplay(Display value);

        /// <summary>
        /// Capture the given display's desktop for sending as soon as the sender starts transmitting. This method allows to "turn on/off" sending of desktops at real time.
        /// </summary>
        public abstract void SetDesktopCapture(Display display);

        /// <summary>
        /// This method allows to force using extended desktops, rather than using mirrored desktop or GDI capture.
        /// The default behaviour is setup automatically in <see cref="Initialize"/>.
        /// </summary>
        public abstract int SetExtendedDesktop([MarshalAs(UnmanagedType.U1)] bool extended_desktop);

        /// <summary>
        /// Start transmitting desktops and audio. After a call to this method, <see cref="State"/> equals to <see cref="PlayingState.Started"/>, and a receiver can get connected.
        /// </summary>
        /// <param name="view">
        /// Indicates if we should start a new stream (<see cref="QuadView.Single"/> or <see cref="QuadView.Quad"/>) or if we should resume streaming (<see cref="QuadView.None"/>) after a call to <see cref="Pause"/>.
        /// </param>
        public abstract int Start(QuadView view);

        /// <summary>
        /// Pause transmitting desktops and audio temporarily until the next call to <see cref="Start(QuadView)"/> where the view parameter will be either <see cref="QuadView.None"/> to resume a paused stream, or some other value to restart a stream.
        /// After a call to this method, <see cref="State"/> equals to <see cref="PlayingState.Paused"/>, and no receiver can get connected.
        /// </summary>
        public abstract int Pause();

        /// <summary>
        /// Stop transmitting desktops and audio. After a call to this method, <see cref="State"/> equals to <see cref="PlayingState.Stopped"/>, and no receiver can get connected.
        /// </summary>
        public abstract int Stop();

        /// <summary>
        /// Clear any parameters and data previously set, such as the log file name.
        /// </summary>
        public abstract int Clear();

        /// <summary>
        /// Get a value indicating if we can send extended desktops in received using this sender instance.
        /// <para>
        /// <b>Outcome</b>: use only one end point even for multiple monitors, however Windows may alter window rendering
        /// </para>
        /// </summary>
        public static bool SupportsExtendedDesktop { [return: MarshalAs(UnmanagedType.U1)] get => NativeModule.GetSupportsExtendedDesktop(); }

        /// <summary>
        /// Create a new instance of the managed sender.
        /// </summary>
        public static ManagedMirrorOpSender Create() => new SenderInternal();

        /// <summary>
        /// Initializes a new instance of the managed sender.
        /// </summary>
        public ManagedMirrorOpSender()
        {
        }

        /// <summary>
        /// Call destructors and/or finalizers.
        /// </summary>
        /// <param name="disposing">
        /// Indicates if we are closing this managed object.
        /// </param>
#pragma warning disable CC0091
        [HandleProcessCorruptedStateExceptions]
#pragma warning restore CC0091
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        /// <summary>
        /// Perform necessary destructors and/or finalizers.
        /// </summary>
        public void Dispose()
        {
            // Overrides of Dispose(bool) release the sender's resources here. This base version
            // does nothing. The call must come before GC.SuppressFinalize so that the cleanup has
            // already run once the finalizer is turned off.
            Dispose(true);
            // Finalization is suppressed only after Dispose(true) returns normally. If the
            // override throws, the object stays registered for finalization.
            GC.SuppressFinalize(this);
        }
    }
}
