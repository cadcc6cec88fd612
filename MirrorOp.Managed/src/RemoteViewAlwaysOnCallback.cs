/*
 * Cdecl native callback whose bool is marshaled as a single byte instead of the default four-byte
 * BOOL.
 */
using System;
using System.Runtime.InteropServices;

namespace MirrorOp.Managed
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void RemoteViewAlwaysOnCallback(IntPtr context, [MarshalAs(UnmanagedType.U1)] bool enabled);
}
