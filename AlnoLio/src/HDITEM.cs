/*
 * Sequential layout that mirrors the native header item, so it can be marshaled as is to a header
 * control.
 */
using System;
using System.Runtime.InteropServices;

namespace AlnoLio
{
	// Win32 header control item (HDITEM).
	[StructLayout(LayoutKind.Sequential)]
	public struct HDITEM
	{
		public int mask;
		public int cxy;
		public IntPtr pszText;
		public IntPtr hbm;
		public int cchTextMax;
		/// <summary>
		/// Format bits such as HDFormat.SortUp; the native control reads them only when mask
		/// includes HDMask.Format.
		/// </summary>
		public int fmt;
		public IntPtr lParam;
		public int iImage;
		public int iOrder;
		public uint type;
		public IntPtr pvFilter;
		public uint state;
	}
}
