/*
 * Declares the entry points of the native mirroring sender library. mirror_op_sender_create builds
 * a sender from seven callback pointers and returns a pointer to the 40-byte struct declared
 * above, while every other per-sender call takes a MirrorOpSender* instead. Calls that return int
 * report failure through a negative value. Receiver discovery hands back a native list that is
 * read record by record with mirror_op_sender_endpoint_vector_at and then released with
 * mirror_op_sender_endpoint_vector_free. Subscription calls take the integer id read from the
 * created sender rather than a pointer.
 */
using System.Runtime.InteropServices;
using MirrorOp.Managed;

namespace MirrorOp.Native
{
	/// <summary>
	/// The sender object the library creates. Only its subscription id at byte 36 is read directly.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 40)]
	public struct CrestronMirrorOpSender
	{
	}

	/// <summary>
	/// The functions of the native mirroring sender library. C++ bool is one byte, so every bool is
	/// marshalled as U1; strings are char*. A negative int result is a failure whose code and text
	/// stay readable through get_last_error_code and get_last_error_message.
	/// </summary>
	internal static unsafe class NativeMethods
	{
		/// <summary>
		/// Every import below names this constant, so the runtime loads this one library lazily on
		/// the first call to any of these entry points.
		/// </summary>
		internal const string Library = "MirrorOpSenderC.dll";

		/// <summary>
		/// The seven callbacks are matched by position, so their order must match the native
		/// signature. They are raw pointers, so any delegate turned into one must stay reachable
		/// for as long as the native side may call it; otherwise the garbage collector can reclaim
		/// it.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern CrestronMirrorOpSender* mirror_op_sender_create(void* started, void* stopped, void* disconnected, void* video_disconnected, void* receiver_ack, void* message, void* remote_view_always_on);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_destroy(MirrorOpSender* sender);

		/// <summary>
		/// The return type is sbyte* rather than string because a string return would make the
		/// marshaller free the native buffer after copying it. The caller copies the text, for
		/// example with new string(sbyte*).
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern sbyte* mirror_op_sender_get_last_error_message(MirrorOpSender* sender);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_get_last_error_code(MirrorOpSender* sender);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_get_status(MirrorOpSender* sender);

		/// <summary>
		/// Like the other void setters here, this call has no result, so nothing reports whether
		/// the native side rejected the value.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_set_audio_capture(MirrorOpSender* sender, [MarshalAs(UnmanagedType.U1)] bool enabled);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_set_remote_view_always_on(MirrorOpSender* sender, [MarshalAs(UnmanagedType.U1)] bool enabled);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern MirrorOpSender.SplitView mirror_op_sender_receiver_split_view(MirrorOpSender* sender);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_set_preferred_codec(MirrorOpSender* sender, MirrorOpSender.IMAGE_CODING codec);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_set_fps(MirrorOpSender* sender, int fps);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_set_send_multiple_frames(MirrorOpSender* sender, [MarshalAs(UnmanagedType.U1)] bool enabled);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_set_volume(MirrorOpSender* sender, uint volume);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_set_quality(MirrorOpSender* sender, int quality);

		/// <summary>
		/// This takes the int subscription id stored in the created sender rather than a sender
		/// pointer, so it depends on that field having been read first.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_subscribe(int subscription);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_unsubscribe(int subscription);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_shutdown(MirrorOpSender* sender);

		/// <summary>
		/// There is no sender argument, so this can be queried before any sender exists.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool mirror_op_sender_supports_extended_desktop();

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_set_display_id(MirrorOpSender* sender, int display_id);

		/// <summary>
		/// The extended flag is sent through its own call, separate from the numeric id set above,
		/// and unlike that call it returns an int status.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_set_display_extended(MirrorOpSender* sender, [MarshalAs(UnmanagedType.U1)] bool extended);

		/// <summary>
		/// view is a SplitView value passed as an int-sized enum.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_start(MirrorOpSender* sender, MirrorOpSender.SplitView view);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_pause(MirrorOpSender* sender);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_stop(MirrorOpSender* sender);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_clear(MirrorOpSender* sender);

		/// <summary>
		/// With the default ANSI string marshalling, each string is copied into a temporary char*
		/// buffer that lives only for the duration of the call.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_login(MirrorOpSender* sender, string address, string username, string code);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool mirror_op_sender_is_h264_supported(MirrorOpSender* sender);

		/// <summary>
		/// The caller passes the address of a local pointer, and the native side writes the new
		/// record's address there.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_get_receiver_endpoint(MirrorOpSender* sender, string address, MirrorOpSender.ReceiverEndpoint** endpoint);

		/// <summary>
		/// A caller takes the count from sizefunc, calls vector_at for indexes 0 to count-1, and
		/// then frees the list. Because each record is a copy, the records stay usable after the
		/// list is freed.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_discover_receivers(MirrorOpSender* sender, MirrorOpSender.ReceiverEndpointVector** list);

		/// <summary>
		/// Returns a copy of one record of the list (null when the index is out of range), so that
		/// it outlives the list and is freed alone.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern MirrorOpSender.ReceiverEndpoint* mirror_op_sender_endpoint_vector_at(MirrorOpSender.ReceiverEndpointVector* list, int index);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern void mirror_op_sender_endpoint_vector_free(MirrorOpSender.ReceiverEndpointVector* list);

		/// <summary>
		/// The ref ints are passed as pointers to the caller's variables, so C# requires both to be
		/// assigned before the call.
		/// </summary>
		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_get_receiver_resolution(MirrorOpSender* sender, ref int width, ref int height);

		[DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
		public static extern int mirror_op_sender_set_log(MirrorOpSender* sender, string logfile, [MarshalAs(UnmanagedType.U1)] bool append);
	}
}
