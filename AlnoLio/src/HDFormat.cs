/*
 * Win32 header format bits that show the sort-down and sort-up arrows in an HDITEM's fmt.
 */
namespace AlnoLio
{
	public static class HDFormat
	{
		public const int SortDown = 0x200;
		public const int SortUp = 0x400;
	}
}
