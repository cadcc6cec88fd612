namespace MirrorOp.Managed
{
	public enum VendorIdCode
	{
		Unknown,
		QuasaviaEx,
		/// <summary>
		/// QuasaviaEx is 1 implicitly; Quasavia jumps to 5.
		/// </summary>
		Quasavia = 5,
		Internal = -1,
		VIC_UNKNOWN = Unknown,
		VIC_NONE = QuasaviaEx,
		VIC_QUASAVIA = Quasavia,
		VIC_INTERNAL = Internal,
		MirroropEssos1 = QuasaviaEx,
		MirroropEssos2 = Quasavia
	}
}
