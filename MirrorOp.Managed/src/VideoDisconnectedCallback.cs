/*
 * Cdecl native callback with the same single context-pointer signature as the disconnected
 * callback.
 */
using System;
using System.Runtime.InteropServices;

namespace MirrorOp.Managed
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void VideoDisconnectedCallback(IntPtr context);
}
