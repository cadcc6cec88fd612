/*
 * Cdecl native callback that passes a context pointer with an unsigned display ID and display
 * state.
 */
using System;
using System.Runtime.InteropServices;

namespace MirrorOp.Managed
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void ReceiverAckCallback(IntPtr context, uint displayID, uint displayState);
}
