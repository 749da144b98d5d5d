/*
 * Win32 constants: WM_ values are message ids, HTBOTTOMRIGHT is a WM_NCHITTEST result and
 * MA_NOACTIVATE is a WM_MOUSEACTIVATE reply.
 */
namespace AlnoLio
{
	public static class PInvoke
	{
		public const int WM_SIZE = 0x0005;
		public const int WM_MOUSEACTIVATE = 0x0021;
		public const int WM_NCHITTEST = 0x0084;
		public const int WM_MOUSEMOVE = 0x0200;
		public const int WM_LBUTTONDOWN = 0x0201;
		public const int HTBOTTOMRIGHT = 17;
		public const int MA_NOACTIVATE = 3;
	}
}
