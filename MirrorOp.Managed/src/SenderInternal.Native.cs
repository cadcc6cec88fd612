/*
 * Connects the managed sender to the native mirroring library. The constructor wraps each handler
 * in a holder that pins its delegate, then creates the native sender with those function pointers,
 * so native events reach the On* handlers. Login and the other methods pass sender_ to the
 * matching native call and return its int result, where a negative value means failure.
 * ReleaseNativeSender destroys the native sender that the constructor created.
 */
using System;
using System.Runtime.InteropServices;
using MirrorOp.Native;

namespace MirrorOp.Managed {
    public partial class SenderInternal {
        /// <summary>
        /// The holders keep the callback delegates alive for as long as the native sender may call
        /// them; each callback reaches the matching On* handler.
        /// </summary>
        public unsafe SenderInternal() {
            sync_ = new object();

            started_callback_             = new NativeHandleHolder(new StartedCallback(OnStarted));
            stopped_callback_             = new NativeBufferHolder(new StoppedCallback(OnStopped));
            disconnected_callback_        = new NativeStringHolder(new DisconnectedCallback(OnDisconnected));
            video_disconnected_callback_  = new NativeArrayHolder(new VideoDisconnectedCallback(OnVideoDisconnected));
            receiver_ack_callback_        = new NativeMemoryHolder(new ReceiverAckCallback(OnReceiverAckCallback));
            message_callback_             = new NativeObjectHolder(new MessageCallback(OnMessageCallback));
            remote_view_setting_callback_ = new NativeResourceHolder(new RemoteViewAlwaysOnCallback(OnRemoteViewAlwaysOnCallback));

            // All seven holders are built before this call, so every function pointer handed to
            // create already refers to a pinned delegate.
            sender_ = NativeMethods.mirror_op_sender_create(started_callback_.pointer_, stopped_callback_.pointer_, disconnected_callback_.pointer_,
                                                            video_disconnected_callback_.pointer_, receiver_ack_callback_.pointer_, message_callback_.pointer_,
                                                            remote_view_setting_callback_.pointer_);
        }

        /// <summary>
        /// Safe to call more than once: the pointer is nulled after the first release.
        /// </summary>
        private unsafe void ReleaseNativeSender() {
            CrestronMirrorOpSender* sender = sender_;
            if (sender != null) {
                // The field is cleared before destroy runs, so a second call sees null and does
                // nothing.
                sender_ = null;
                NativeMethods.mirror_op_sender_destroy((MirrorOpSender*)sender);
            }
        }

        /// <summary>
        /// Returns -1 while already logged in. On success the receiver's endpoint, the logged-in
        /// state and its H.264 support are stored, in that order.
        /// </summary>
        public unsafe override int Login(string ipAddress, string username, string code) {
            if (IsLoggedIn) {
                return -1;
            }

            // Username and Code are stored, raising their change events, before the native login,
            // so they keep the new values even when the login fails.
            Username = username;
            Code     = code;

            int hr = NativeMethods.mirror_op_sender_login((MirrorOpSender*)sender_, ipAddress, username, code);
            // A failed login returns its code unchanged, leaving Endpoint, IsLoggedIn and
            // IsH264Supported as they were.
            if (hr < 0) {
                return hr;
            }

            ReceiverEndpoint endpoint;
            // The lookup's own result is not checked; if it fails or yields no record, Endpoint
            // becomes null while IsLoggedIn still becomes true.
            GetReceiverEndpoint(ipAddress, out endpoint);
            Endpoint        = endpoint;
            IsLoggedIn      = true;
            IsH264Supported = NativeMethods.mirror_op_sender_is_h264_supported((MirrorOpSender*)sender_);
            return hr;
        }

        public unsafe override int GetReceiverEndpoint(string ipAddress, out ReceiverEndpoint endpoint) {
            MirrorOpSender.ReceiverEndpoint* record = null;
            int hr = NativeMethods.mirror_op_sender_get_receiver_endpoint((MirrorOpSender*)sender_, ipAddress, &record);
            // A wrapper is created only when the call succeeded and produced a record; otherwise
            // endpoint is null, and hr is returned either way.
            endpoint = (hr >= 0) && (record != null) ? new ReceiverEndpointInternal(record) : null;
            return hr;
        }

        public unsafe override int DiscoverReceivers(out ReceiverEndpointList list) {
            MirrorOpSender.ReceiverEndpointVector* vector = null;
            int hr = NativeMethods.mirror_op_sender_discover_receivers((MirrorOpSender*)sender_, &vector);
            // On success the new list wrapper takes ownership of the native vector and frees it
            // when disposed.
            list = (hr >= 0) && (vector != null) ? new ReceiverEndpointListInternal(vector) : null;
            return hr;
        }

        public unsafe override int GetReceiverResolution(ref int width, ref int height) {
            return NativeMethods.mirror_op_sender_get_receiver_resolution((MirrorOpSender*)sender_, ref width, ref height);
        }

        public unsafe override int SetLog(string logfile, [MarshalAs(UnmanagedType.U1)] bool append) {
            return NativeMethods.mirror_op_sender_set_log((MirrorOpSender*)sender_, logfile, append);
        }
    }
}
