/*
 * Combinable bit flags. The quadrants use bits 1 to 8, so UpperLeft | LowerRight is 9. Fullscreen
 * is a separate bit, 0x80.
 */
using System;

namespace MirrorOp.Managed
{
	[Flags]
	public enum QuadView
	{
		None = 0,
		Fullscreen = 0x80,
		UpperLeft = 0x1,
		UpperRight = 0x2,
		LowerLeft = 0x4,
		LowerRight = 0x8,
		Empty = None,
		View0 = Fullscreen,
		View1 = UpperLeft,
		View2 = UpperRight,
		View3 = LowerLeft,
		View4 = LowerRight
	}
}
