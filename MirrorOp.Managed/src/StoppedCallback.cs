/*
 * Cdecl native callback whose signature matches the started callback, passing a context and a
 * split-view type.
 */
using System;
using System.Runtime.InteropServices;

namespace MirrorOp.Managed
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void StoppedCallback(IntPtr context, MirrorOpSender.SplitView splitViewType);
}
