/*
 * Codec identifiers with non-contiguous explicit values: Unknown is -1, Auto is 0, and the codecs
 * run 4, 7, 8, 9.
 */
namespace MirrorOp.Managed
{
	public enum VideoCodec
	{
		Unknown = -1,
		Auto,
		Jpeg = 4,
		H264 = 7,
		H265 = 8,
		H265_QuasaviaLl = 9
	}
}
