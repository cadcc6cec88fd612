/*
 * Wraps a native mirror-op sender pointer as a managed sender, caching each setting in a nullable
 * field where null means "never set" and the getter supplies a default. Setters take the sync_
 * lock, skip values equal to the cached one, update the cache and the native side, then raise a
 * change event after the lock is released. PlayingState is the hub: the State setter drives the
 * IsStarted, IsPaused and IsStopped flags, while Start, Pause, Stop, Logout, SetDisplay and the
 * native-callback handlers drive State. Being logged in gates RemoteView, ReceiverView and Start,
 * and logging out forces Stopped and resets the remote-view and H.264 flags.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using MirrorOp.Native;

namespace MirrorOp.Managed {
    public partial class SenderInternal : ManagedMirrorOpSender {
        /// <summary>
        /// Each native call here passes this pointer cast to MirrorOpSender*, except Initialize and
        /// Close, which read an int at byte offset 36 from it.
        /// </summary>
        private unsafe CrestronMirrorOpSender* sender_;

        /// <summary>
        /// Lock object wrapped by AutoLock in the setters. Change events are raised after the lock
        /// scope ends, except those fired by Stop, Start and Pause while SetDisplay restarts
        /// streaming inside its own lock scope.
        /// </summary>
        private object sync_;

        private ReceiverEndpoint endpoint_;

        /// <summary>
        /// Null in these fields means the value was never assigned, so the first assignment is
        /// applied and raises its event even when it equals the getter's default. For example,
        /// AudioProjection reads false while unset, yet setting it to false the first time still
        /// calls native and raises AudioProjectionChanged.
        /// </summary>
        private bool? audio_projection_enabled_;
        private bool? is_remote_view_always_on_;
        private bool? remote_view_enabled_;
        private bool? is_logged_in_;
        private bool? is_started_;
        private bool? is_paused_;
        private bool? is_stopped_;
        private bool? is_h264_supported_;
        private QuadView? view_;
        private int? max_fps_;
        private bool? is_realtime_;
        private uint? volume_;
        private int? quality_;

        /// <summary>
        /// Unset state reads as Stopped through the State getter.
        /// </summary>
        private PlayingState? state_;
        private VideoCodec? preferred_video_codec_;
        private VideoCodec? video_codec_;
        private string username_;
        private string code_;

        /// <summary>
        /// display_ holds the requested Display, display_id_ the id last passed to native, and
        /// display_extended_ the extended flag last passed to native, which starts false.
        /// </summary>
        private Display? display_;
        private int? display_id_;
        private bool display_extended_;
        
        /// <summary>
        /// Disposed by Dispose(true) in the reverse of this declaration order.
        /// </summary>
        private readonly NativeHandleHolder started_callback_;
        private readonly NativeBufferHolder stopped_callback_;
        private readonly NativeStringHolder disconnected_callback_;
        private readonly NativeArrayHolder video_disconnected_callback_;
        private readonly NativeMemoryHolder receiver_ack_callback_;
        private readonly NativeObjectHolder message_callback_;
        private readonly NativeResourceHolder remote_view_setting_callback_;

        /// <summary>
        /// Suppresses finalization before releasing the native sender, so the finalizer does not
        /// release it a second time.
        /// </summary>
        private void DestroySender() {
            GC.SuppressFinalize(this);
            ReleaseNativeSender();
        }

        /// <summary>
        /// Builds a managed string from the native last-error pointer on each read; nothing is
        /// cached.
        /// </summary>
        public override unsafe string ErrorMessage {
            get {
                return new string(NativeMethods.mirror_op_sender_get_last_error_message((MirrorOpSender*)sender_));
            }
        }

        public override unsafe int ErrorCode {
            get {
                return NativeMethods.mirror_op_sender_get_last_error_code((MirrorOpSender*)sender_);
            }
        }

        /// <summary>
        /// Queried live from native on each read, unlike most properties here, which read cached
        /// fields.
        /// </summary>
        public override unsafe SenderStatus Status {
            get {
                return (SenderStatus)NativeMethods.mirror_op_sender_get_status((MirrorOpSender*)sender_);
            }
        }

        public override unsafe bool AudioProjection {
            get {
                return audio_projection_enabled_ ?? false;
            }

            // When the value equals the cached one, it returns without calling native or raising
            // an event. Otherwise the cache is updated and audio capture is switched natively
            // under the lock, and the event follows outside it.
            set {
                using (AutoLock sync = new AutoLock(sync_)) {
                    if ((audio_projection_enabled_ != null) && (audio_projection_enabled_ == value)) {
                        return;
                    }

                    else {
                        audio_projection_enabled_ = value;
                        NativeMethods.mirror_op_sender_set_audio_capture((MirrorOpSender*)sender_, value);
                    }
                }

                raise_AudioProjectionChanged(this, value);
            }
        }

        public override bool IsRemoteViewAlwaysOn {
            get {
                return is_remote_view_always_on_ ?? false;
            }

            // Assigned by the remote-view callback handlers and reset to false on logout.
            protected set {
                using (AutoLock sync = new AutoLock(sync_)) {
                    if ((is_remote_view_always_on_ != null) && (is_remote_view_always_on_ == value)) {
                        return;
                    }

                    else {
                        is_remote_view_always_on_ = value;
                    }
                }

                // Turning always-on true also enables RemoteView, which is ignored while logged
                // out. Turning it false leaves RemoteView as it is.
                if (is_remote_view_always_on_ == true) {
                    RemoteView = true;
                }

                raise_IsRemoteViewAlwaysOnChanged(this, value);
            }
        }

        public override unsafe bool RemoteView {
            get {
                return remote_view_enabled_ ?? false;
            }

            set {
                using (AutoLock sync = new AutoLock(sync_)) {
                    // While logged out, the request is dropped: no cache update, no native call,
                    // no event.
                    if (IsLoggedIn == false) {
                        return;
                    }

                    else if ((remote_view_enabled_ != null) && (remote_view_enabled_ == value)) {
                        return;
                    }

                    else {
                        remote_view_enabled_ = value;
                        // The setting is forwarded through the native always-on call.
                        NativeMethods.mirror_op_sender_set_remote_view_always_on((MirrorOpSender*)sender_, value);
                    }
                }

                raise_RemoteViewChanged(this, value);
            }
        }

        public override Display Display {
            get {
                return display_ ?? Display.Primary;
            }

            set {
                // The int result of SetDisplay is discarded, so rejected changes are silent here.
                SetDisplay(value);
            }
        }

        public override QuadView View {
            get {
                return view_ ?? QuadView.Fullscreen;
            }

            set {
                // Update records the layout and raises ViewChanged. Streaming restarts only if the
                // layout actually changed, the sender is Playing and the new layout is not None.
                // When paused, IsStarted is false, so the new layout is only stored.
                if (Update(value) && IsStarted && (value != QuadView.None)) {
                    Start(value);
                }
            }
        }

        public override unsafe QuadView ReceiverView {
            get {
                if (!IsLoggedIn) {
                    return QuadView.None;
                }

                // Read live from the receiver each time, not from view_.
                MirrorOpSender.SplitView v = NativeMethods.mirror_op_sender_receiver_split_view((MirrorOpSender*)sender_);
                System.Console.WriteLine("SenderInternal::ReceiverView::get  view= {0}", (int)v);
                // Negative native values are clamped to 0; for example, -1 becomes (QuadView)0.
                return (QuadView)((int)v > 0 ? (int)v : 0);
            }
        }

        public override ReceiverEndpoint Endpoint {
            get {
                return endpoint_;
            }

            protected set {
                endpoint_ = value;
            }
        }

        public override string Username {
            get {
                return username_;
            }
            set {
                // The old value is captured before the lock so the event can report both values.
                // string.Equals treats two nulls as equal.
                string old = Username;
                using (AutoLock sync = new AutoLock(sync_)) {
                    if (!string.Equals(username_, value)) {
                        username_ = value;
                    }

                    else {
                        return;
                    }
                }

                raise_UsernameChanged(this, old, value);
            }
        }

        public override string Code {
            get {
                return code_;
            }

            set {
                // Same pattern as Username: no event when the value is unchanged, null included.
                string old = Code;
                using (AutoLock sync = new AutoLock(sync_)) {
                    if (!string.Equals(code_, value)) {
                        code_ = value;
                    }

                    else {
                        return;
                    }
                }

                raise_CodeChanged(this, old, value);
            }

        }

        public override unsafe VideoCodec PreferredCodec {
            get {
                return preferred_video_codec_ ?? VideoCodec.Unknown;
            }

            set {
                // While unset, the event reports Unknown as the old value.
                VideoCodec old = PreferredCodec;
                using (AutoLock sync = new AutoLock(sync_)) {
                    if ((preferred_video_codec_ != null) && (preferred_video_codec_ == value)) {
                        return;
                    }

                    else {
                        // The native call comes before the cache update, and the enum is converted
                        // by numeric value to IMAGE_CODING.
                        NativeMethods.mirror_op_sender_set_preferred_codec((MirrorOpSender*)sender_, (MirrorOpSender.IMAGE_CODING)value);
                        preferred_video_codec_ = value;
                    }
                }

                raise_PreferredCodecChanged(this, old, value);
            }
        }

        public override bool IsH264Supported {
            get {
                return is_h264_supported_ ?? false;
            }

            // ClearIsH264Supported resets this field to null without an event, so the next
            // assignment raises the event even if it is false.
            protected set {
                using (AutoLock sync = new AutoLock(sync_)) {
                    if ((is_h264_supported_ != null) && (is_h264_supported_ == value)) {
                        return;
                    }

                    else {
                        is_h264_supported_ = value;
                    }
                }

                raise_IsH264SupportedChanged(this, value);
            }
        }

        public override bool IsLoggedIn {
            get {
                return is_logged_in_ ?? false;
            }

            protected set {
                bool?   previously_logged_in;
                using (AutoLock sync = new AutoLock(sync_)) {
                    // The prior value is kept so that LoggedOut fires only on a true-to-false
                    // transition, not on the first assignment from null.
                    previously_logged_in = is_logged_in_;

                    if ((is_logged_in_ != null) && (is_logged_in_ == value)) {
                        return;
                    }

                    else {
                        is_logged_in_ = value;
                    }
                }

                if (value) {
                    raise_LoggedIn(this);
                }

                else {
                    // Forcing Stopped clears the started and paused flags before LoggedOut is
                    // raised.
                    State = PlayingState.Stopped;
                    if (previously_logged_in == true) {
                        raise_LoggedOut(this);
                    }

                    // Logging out resets remote-view always-on and returns H.264 support to its
                    // unset state.
                    IsRemoteViewAlwaysOn = false;
                    ClearIsH264Supported();
                }
            }
        }

        public override bool IsStarted {
            get {
                return is_started_ ?? false;
            }

            protected set {
                using (AutoLock sync = new AutoLock(sync_)) {
                    bool had_started = is_started_ != null;
                    if (had_started && (is_started_ == value)) {
                        return;
                    }

                    else {
                        is_started_ = value;
                    }
                }

                // Only the transition to true raises an event; becoming false is silent.
                if (value) {
                    raise_Started(this);
                }
            }
        }

        public override bool IsPaused {
            get {
                return is_paused_ ?? false;
            }

            protected set {
                using (AutoLock sync = new AutoLock(sync_)) {
                    bool had_paused   = is_paused_ != null;
                    if (had_paused && (is_paused_ == value)) {
                        return;
                    }

                    else {
                        is_paused_ = value;
                    }
                }

                // As with IsStarted, only becoming paused raises an event.
                if (value) {
                    raise_Paused(this);
                }
            }
        }

        public override bool IsStopped {
            get {
                // Unset reads as stopped, matching the default State.
                return is_stopped_ ?? true;
            }

            protected set {
                bool had_stopped;
                using (AutoLock sync = new AutoLock(sync_)) {
                    had_stopped = is_stopped_ != null;
                    if (had_stopped && (is_stopped_ == value)) {
                        return;
                    }

                    else {
                        is_stopped_ = value;
                    }
                }

                // Stopped is raised only when the field was already set, so the first assignment
                // from null raises nothing, even when it sets true.
                if (had_stopped && value) {
                    raise_Stopped(this);
                }
            }
        }

        public override unsafe int MaxFps {
            get {
                return max_fps_ ?? 30;
            }

            set {
                int old_value = MaxFps;
                using (AutoLock sync = new AutoLock(sync_)) {
                    // The value is clamped to 1..30 before the comparison: 60 becomes 30 and 0
                    // becomes 1. Setting 60 when 30 is cached therefore does nothing.
                    if (value < 1) {
                        value = 1;
                    }
                    if (value > 30) {
                        value = 30;
                    }
                    if ((max_fps_ != null) && (max_fps_ == value)) {
                        return;
                    }

                    else {
                        NativeMethods.mirror_op_sender_set_fps((MirrorOpSender*)sender_, value);
                        max_fps_ = value;
                    }
                }

                raise_MaxFpsChanged(this, old_value, value);
            }
        }

        public override unsafe bool IsRealtime {
            get {
                // Unset reads as realtime.
                return is_realtime_ ?? true;
            }

            set {
                bool? old_value = IsRealtime;
                using (AutoLock sync = new AutoLock(sync_)) {
                    if ((is_realtime_ != null) && (is_realtime_ == value)) {
                        return;
                    }

                    else {
                        // The native flag is inverted: realtime true disables sending multiple
                        // frames, and false enables it.
                        NativeMethods.mirror_op_sender_set_send_multiple_frames((MirrorOpSender*)sender_, value == false);
                        is_realtime_ = value;
                    }
                }

                raise_IsRealtimeChanged(this, value);
            }
        }

        public override unsafe uint Volume {
            get {
                return volume_ ?? 100;
            }
            set {
                uint old_value = Volume;
                using (AutoLock sync = new AutoLock(sync_)) {
                    // Because the value is unsigned, only the upper bound needs clamping; 150
                    // becomes 100.
                    value = value <= 100 ? value : 100;
                    if ((volume_ != null) && (volume_ == value)) {
                        return;
                    }

                    else {
                        NativeMethods.mirror_op_sender_set_volume((MirrorOpSender*)sender_, value);
                        volume_ = value;
                    }
                }

                raise_VolumeChanged(this, old_value, value);
            }
        }

        public override unsafe int Quality {
            get {
                return quality_ ?? 100;
            }
            set {
                int old_value = Quality;
                using (AutoLock sync = new AutoLock(sync_)) {
                    // Clamped to 1..100; for example, -5 becomes 1 and 250 becomes 100.
                    if (value < 1) {
                        value = 1;
                    }
                    if (value > 100) {
                        value = 100;
                    }
                    if ((quality_ != null) && (quality_ == value)) {
                        return;
                    }

                    else {
                        NativeMethods.mirror_op_sender_set_quality((MirrorOpSender*)sender_, value);
                        quality_ = value;
                    }
                }

                raise_QualityChanged(this, old_value, value);
            }
        }

        public override PlayingState State {
            get {
                return state_ ?? PlayingState.Stopped;
            }

            protected set {
                // The old value comes from the getter, so unset reads as Stopped.
                PlayingState old_value = State;
                using (AutoLock sync = new AutoLock(sync_)) {
                    bool had_state  = state_ != null;
                    if (had_state && (state_ == value)) {
                        return;
                    }

                    else {
                        state_ = value;
                    }
                }

                // Going from unset to Stopped stores the field but raises no StateChanged, because
                // both sides read as Stopped.
                if (old_value != value) {
                    raise_StateChanged(this, old_value, value);
                }

                // In each case the flag that becomes true is assigned last, so its Started, Paused
                // or Stopped event fires after the other flags have been cleared.
                switch (value) {
                    case PlayingState.Stopped:
                        IsStarted = false;
                        IsPaused  = false;
                        IsStopped = true;
                        break;
                    case PlayingState.Playing:
                        IsPaused  = false;
                        IsStopped = false;
                        IsStarted = true;
                        break;
                    case PlayingState.Paused:
                        IsStarted = false;
                        IsStopped = false;
                        IsPaused  = true;
                        break;
                }
            }
        }

        /// <summary>
        /// On .NET Framework, this attribute lets corrupted-state exceptions from native code reach
        /// this method's try/finally handlers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing) {
            // The nested finally blocks make each later holder disposal run even if an earlier
            // step throws. The native sender is released first, then the base class, then the
            // holders.
            if (disposing) {
                try {
                    DestroySender();
                }
                finally {
                    try {
                        base.Dispose(true);
                    }
                    finally {
                        try {
                            ((IDisposable)remote_view_setting_callback_).Dispose();
                        }
                        finally {
                            try {
                                ((IDisposable)message_callback_).Dispose();
                            }
                            finally {
                                try {
                                    ((IDisposable)receiver_ack_callback_).Dispose();
                                }
                                finally {
                                    try {
                                        ((IDisposable)video_disconnected_callback_).Dispose();
                                    }
                                    finally {
                                        try {
                                            ((IDisposable)disconnected_callback_).Dispose();
                                        }
                                        finally {
                                            try {
                                                ((IDisposable)stopped_callback_).Dispose();
                                            }
                                            finally {
                                                ((IDisposable)started_callback_).Dispose();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            else {
                // Without disposing, only the native sender and the base class are released; the
                // managed holders are left alone.
                try {
                    ReleaseNativeSender();
                }
                finally {
                    base.Dispose(false);
                }
            }
        }

        public unsafe override void Initialize() {
            // Subscribes using the int read at byte offset 36 of the native sender. Close
            // unsubscribes with the same value, so the two calls are meant to be paired.
            NativeMethods.mirror_op_sender_subscribe(*(int*)((byte*)sender_ + 36));
        }

        public unsafe override void Close() {
            NativeMethods.mirror_op_sender_unsubscribe(*(int*)((byte*)sender_ + 36));
        }

        public unsafe override void Logout() {
            if (IsLoggedIn) {
                // State is set to Stopped before IsLoggedIn becomes false, so the later Stopped
                // assignment inside the IsLoggedIn setter is a no-op. The native shutdown runs
                // last.
                State      = PlayingState.Stopped;
                IsLoggedIn = false;
                NativeMethods.mirror_op_sender_shutdown((MirrorOpSender*)sender_);
            }
        }

        public override void SetDesktopCapture(Display display) {
            Display = display;
        }

        public override int SetExtendedDesktop([MarshalAs(UnmanagedType.U1)] bool extended_desktop) {
            // Returns 0 whatever SetDisplay returned, including a rejection of Extended.
            Display = extended_desktop ? Display.Extended : Display.Primary;
            return 0;
        }

        public unsafe override int SetDisplay(Display value) {
            Display old_value = Display;
            using (AutoLock sync = new AutoLock(sync_)) {
                // Returns -1, with no event, when Extended is not supported natively or the
                // display is unchanged.
                if ((value == Display.Extended) && !NativeMethods.mirror_op_sender_supports_extended_desktop()) {
                    return -1;
                }

                else if ((display_ != null) && (display_ == value)) {
                    return -1;
                }

                PlayingState state = State;
                bool   display_id_changed = false;
                display_ = value;

                Display display_id;
                // Primary and Extended both use the Primary id. Any other display uses its own
                // value as the id.
                switch (value) {
                    case Display.Primary:
                    case Display.Extended:
                        display_id = Display.Primary;
                        break;
                    default:
                        display_id = value;
                        break;
                }

                // The native display id is sent only when it differs from the last id sent.
                if ((display_id_ == null) || (display_id_ != (int) display_id)) {
                    display_id_changed = true;
                    display_id_        = (int) display_id;
                    NativeMethods.mirror_op_sender_set_display_id((MirrorOpSender*)sender_, (int) display_id);
                }

                // A restart is needed when the extended flag flips or the id changed. For example,
                // Primary to Extended keeps the id but flips the flag, so streaming restarts.
                // Extended to Primary flips it back and also restarts.
                bool   restart = true;
                bool   display_extended = value == Display.Extended;
                if (display_extended_ != display_extended) {
                    display_extended_ = display_extended;
                    int hr = NativeMethods.mirror_op_sender_set_display_extended((MirrorOpSender*)sender_, display_extended);
                    if (hr < 0) {
                        // A native failure is only logged, and the method still returns 0 and
                        // raises DisplayChanged.
                        Console.WriteLine("SenderInternal::Display::set  FAILED  value= {0}  result= {1}", value, hr);
                    }
                }

                else if (display_id_changed == false) {
                    restart = false;
                }

                // The state is captured before the change. Only a Playing or Paused sender is
                // restarted with the current View, and a paused one is paused again afterwards.
                if (restart && (state != PlayingState.Stopped)) {
                    Stop();
                    Start(View);

                    if (state == PlayingState.Paused) {
                        Pause();
                    }
                }
            }

            raise_DisplayChanged(this, old_value, value);
            return 0;
        }

        public unsafe override int Start(QuadView view) {
            // Returns -1 while logged out, with no native call.
            if (!IsLoggedIn) {
                return -1;
            }

            // A Playing sender is stopped before starting again, which gives the View setter its
            // restart.
            if (State == PlayingState.Playing) {
                Stop();
            }

            int hr = NativeMethods.mirror_op_sender_start((MirrorOpSender*)sender_, (MirrorOpSender.SplitView)view);
            if (hr >= 0) {
                State = PlayingState.Playing;
            }

            // The layout is recorded even when the native start fails, so View reflects the
            // request rather than the result.
            Update(view);

            return hr;
        }

        public unsafe override int Pause() {
            // Only a Playing sender can pause; a Paused or Stopped one gets -1.
            if (!IsStarted) {
                return -1;
            }

            int hr = NativeMethods.mirror_op_sender_pause((MirrorOpSender*)sender_);
            if (hr >= 0) {
                State = PlayingState.Paused;
            }

            return hr;
        }

        public unsafe override int Stop() {
            if (IsStopped) {
                return -1;
            }

            // State becomes Stopped whatever the native stop returns.
            int hr = NativeMethods.mirror_op_sender_stop((MirrorOpSender*)sender_);
            State = PlayingState.Stopped;
            return hr;
        }

        public unsafe override int Clear() {
            // Clear is only forwarded while Playing.
            if (!IsStarted) {
                return -1;
            }

            return NativeMethods.mirror_op_sender_clear((MirrorOpSender*)sender_);
        }

        /// <summary>
        /// Returns true only when the layout changed, which the View setter uses to decide on a
        /// restart.
        /// </summary>
        private bool Update(QuadView value) {
            QuadView old_value = View;
            using (AutoLock sync = new AutoLock(sync_)) {
                if (view_ != null && view_ == value) {
                    return false;
                }

                else {
                    view_ = value;
                }
            }

            raise_ViewChanged(this, old_value, value);
            return true;
        }

        /// <summary>
        /// Applies the same state changes as OnStarted, without the proxy argument.
        /// </summary>
        private void RaiseStarted(QuadView view) {
            State = PlayingState.Playing;
            Update(view);
        }

        private void RaiseStopped(QuadView view) {
            State = PlayingState.Stopped;
            Console.WriteLine("SenderInternal::RaiseStopped  view= {0}", view);
        }

        /// <summary>
        /// The Disconnected event fires while IsLoggedIn is still true, and LoggedOut follows once
        /// it becomes false.
        /// </summary>
        private void RaiseDisconnected() {
            raise_Disconnected(this);
            IsLoggedIn = false;
        }

        private void RaiseVideoDisconnected() {
            raise_VideoDisconnected(this);
            IsLoggedIn = false;
        }

        private void RaiseReceiverAck(uint serialNumber, uint time) {
            raise_ReceiverAcked(this, serialNumber, time);
        }

        private void RaiseMessage(int id, string inMessage, string outMessage) {
            raise_Message(this, id, inMessage, outMessage);
        }

        private void RaiseRemoteViewAlwaysOn([MarshalAs(UnmanagedType.U1)] bool always_on) {
            IsRemoteViewAlwaysOn = always_on;
        }

        /// <summary>
        /// Handles the native started notification. The split is converted by numeric value into
        /// the recorded View.
        /// </summary>
        private void OnStarted(IntPtr proxy, MirrorOpSender.SplitView split) {
            State = PlayingState.Playing;
            Update((QuadView)split);
        }

        /// <summary>
        /// Handles the native stopped notification. Only State changes; the split value is just
        /// logged.
        /// </summary>
        private void OnStopped(IntPtr proxy, MirrorOpSender.SplitView split) {
            State = PlayingState.Stopped;
            Console.WriteLine("SenderInternal::RaiseStopped  view= {0}", (QuadView)split);
        }

        /// <summary>
        /// Same order as RaiseDisconnected: the disconnect event first, then logout handling.
        /// </summary>
        private void OnDisconnected(IntPtr proxy) {
            raise_Disconnected(this);
            IsLoggedIn = false;
        }

        /// <summary>
        /// A video disconnect also ends the login, which stops playback and resets the remote-view
        /// and H.264 flags.
        /// </summary>
        private void OnVideoDisconnected(IntPtr proxy) {
            raise_VideoDisconnected(this);
            IsLoggedIn = false;
        }

        /// <summary>
        /// Forwards the serial number and time unchanged to the ReceiverAcked event.
        /// </summary>
        private void OnReceiverAckCallback(IntPtr proxy, uint serialNumber, uint time) {
            raise_ReceiverAcked(this, serialNumber, time);
        }

        private void OnMessageCallback(IntPtr proxy, int id, string inMessage, string outMessage) {
            raise_Message(this, id, inMessage, outMessage);
        }

        /// <summary>
        /// Routes the receiver's always-on setting through the protected setter, which also enables
        /// RemoteView when true.
        /// </summary>
        private void OnRemoteViewAlwaysOnCallback(IntPtr proxy, [MarshalAs(UnmanagedType.U1)] bool always_on) {
            IsRemoteViewAlwaysOn = always_on;
        }

        /// <summary>
        /// Resets to unset under the lock, with no event. The getter reads false afterwards.
        /// </summary>
        private void ClearIsH264Supported() {
            using (AutoLock sync = new AutoLock(sync_)) {
                is_h264_supported_ = null;
            }
        }
    }
}
