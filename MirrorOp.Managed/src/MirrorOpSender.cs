using System.Runtime.InteropServices;

namespace MirrorOp.Managed
{
	/// <summary>
	/// The native sender object of the mirroring sender library (MirrorOpSenderC). The wrapper only
	/// holds pointers to it; the native types it hands out are nested here.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MirrorOpSender
	{
		/// <summary>
		/// Same values as QuadView: the wrapper casts between the two directly.
		/// </summary>
		public enum SplitView
		{
			None = 0,
			UpperLeft = 0x1,
			UpperRight = 0x2,
			LowerLeft = 0x4,
			LowerRight = 0x8,
			Fullscreen = 0x80
		}

		/// <summary>
		/// Same values as VideoCodec: the wrapper casts between the two directly.
		/// </summary>
		public enum IMAGE_CODING
		{
			Unknown = -1,
			Auto = 0,
			Jpeg = 4,
			H264 = 7,
			H265 = 8,
			H265_QuasaviaLl = 9
		}

		/// <summary>
		/// One receiver record, read by ReceiverEndpointInternal at fixed offsets: host name at 0,
		/// address at 40, version at 72, flags at 104 and 105, vendor at 108, product at 112.
		/// Each record is freed alone with NativeModule.delete.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public unsafe struct ReceiverEndpoint
		{
			public fixed sbyte Hostname[40];
			public fixed sbyte Address[32];
			public fixed sbyte Version[32];
			public byte IsLoginRequired;
			public byte IsQuadViewSupported;
			public int VendorId;
			public int ProductId;
		}

		/// <summary>
		/// The list of records a discovery returns; its size comes from NativeModule.sizefunc.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct ReceiverEndpointVector
		{
		}
	}
}
