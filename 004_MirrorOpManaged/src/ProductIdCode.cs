namespace MirrorOp.Managed
{
	public enum ProductIdCode
	{
		Unknown,
		Am100Ex,
		Am100,
		/// <summary>
		/// Am101 and Apk are explicit and out of declaration order: Am100 is 2, Apk 3, Am101 4.
		/// </summary>
		Am101 = 4,
		Apk = 3,
		UserEntered = -10
	}
}
