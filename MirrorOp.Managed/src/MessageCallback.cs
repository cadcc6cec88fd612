/*
 * Cdecl native callback that receives a context pointer, a display ID, a sender address string and
 * a message string.
 */
using System;
using System.Runtime.InteropServices;

namespace MirrorOp.Managed
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void MessageCallback(IntPtr context, int displayID, string fromIPV6, string message);
}
