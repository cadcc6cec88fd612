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
		Internal = -1
	}
}
