/*
 * Win32 header mask bit that marks HDITEM.fmt as valid for a get or set.
 */
namespace AlnoLio
{
	public static class HDMask
	{
		public const int Format = 0x4;
	}
}
