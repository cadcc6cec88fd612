using System.Runtime.InteropServices;

namespace MirrorOp.Managed
{
	/// <summary>
	/// The library-level functions of the native mirroring sender that the wrapper reaches without a
	/// sender object.
	/// </summary>
	internal static unsafe class NativeModule
	{
		[DllImport(Native.NativeMethods.Library, EntryPoint = "mirror_op_sender_get_version", CallingConvention = CallingConvention.Cdecl)]
		public static extern int GetVersion();

		[DllImport(Native.NativeMethods.Library, EntryPoint = "mirror_op_sender_supports_extended_desktop", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool GetSupportsExtendedDesktop();

		/// <summary>
		/// Frees one receiver record.
		/// </summary>
		[DllImport(Native.NativeMethods.Library, EntryPoint = "mirror_op_sender_endpoint_free", CallingConvention = CallingConvention.Cdecl)]
		public static extern void @delete(void* endpoint);

		/// <summary>
		/// Returns the number of records in a discovery list.
		/// </summary>
		[DllImport(Native.NativeMethods.Library, EntryPoint = "mirror_op_sender_endpoint_vector_size", CallingConvention = CallingConvention.Cdecl)]
		public static extern int sizefunc(MirrorOpSender.ReceiverEndpointVector* list);
	}
}
