/*
 * Cdecl delegate signature for a native callback that carries only an opaque context pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace MirrorOp.Managed
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void DisconnectedCallback(IntPtr context);
}
