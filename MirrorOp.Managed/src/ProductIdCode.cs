/*
 * Product codes where several spellings share one value. Am101 is 4 and Apk is 3, so declaration
 * order does not match numeric order.
 */
namespace MirrorOp.Managed
{
	public enum ProductIdCode
	{
		Unknown,
		Am100Ex,
		Am100,
		Am101 = 4,
		Apk = 3,
		UserEntered = -10,
		PIC_UNDEFINED = Unknown,
		PIC_AM100_101 = Am100Ex,
		PIC_AM100 = Am100,
		PIC_CRESTRON = Apk,
		PIC_AM101 = Am101,
		PIC_UNKNOWN = UserEntered,
		MirroropUserDefined1 = Am100Ex,
		MirroropUserDefined2 = Am100,
		MirroropC100S = Apk,
		MirroropAm101 = Am101,
		MirroropUserInput = UserEntered
	}
}
