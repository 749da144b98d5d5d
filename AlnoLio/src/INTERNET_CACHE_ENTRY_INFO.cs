using System.Runtime.InteropServices;

namespace AlnoLio
{
	// Leading fields of the WinInet cache entry, read with Marshal.PtrToStructure.
	[StructLayout(LayoutKind.Sequential)]
	public class INTERNET_CACHE_ENTRY_INFO
	{
		public int dwStructSize;
		[MarshalAs(UnmanagedType.LPStr)] public string lpszSourceUrlName;
	}
}
