/*
 * Clears browser-related data on Windows. clearUrlCache goes through the wininet cache API: it
 * first deletes the URL cache groups, then enumerates the cache entries into one growable
 * unmanaged buffer and deletes each one by its source URL. The other methods delete files under
 * the internet cache, cookies or history folders.
 */
using System;

using System.Drawing;
using System.IO;

using System.Runtime.InteropServices;

namespace AlnoLio
{
	public class BWBrowserUtils
	{
		private const int ERROR_FILE_NOT_FOUND = 2;

		[DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr FindFirstUrlCacheGroup(int dwFlags, int dwFilter,
												IntPtr lpSearchCondition, int dwSearchCondition, ref long lpGroupId, IntPtr lpReserved);

		[DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool FindNextUrlCacheGroup(IntPtr hFind, ref long lpGroupId, IntPtr lpReserved);

		[DllImport("wininet", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool DeleteUrlCacheGroup(long GroupId, int dwFlags, IntPtr lpReserved);

		[DllImport("wininet", EntryPoint = "FindFirstUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr FindFirstUrlCacheEntry([MarshalAs(UnmanagedType.LPTStr)] string lpszUrlSearchPattern, IntPtr
																lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize);

		[DllImport("wininet", EntryPoint = "FindNextUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool FindNextUrlCacheEntry(IntPtr hFind, IntPtr
															lpNextCacheEntryInfo, ref int lpdwNextCacheEntryInfoBufferSize);

		/// <summary>
		/// Explicit 80-byte layout read straight from the buffer filled by the entry enumeration;
		/// the last two fields overlay the same four bytes as a union.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 80)]
		public struct INTERNET_CACHE_ENTRY_INFOA
		{
			[FieldOffset(0)]
			public uint dwStructSize;
			[FieldOffset(4)]
			public IntPtr lpszSourceUrlName;
			[FieldOffset(8)]
			public IntPtr lpszLocalFileName;
			[FieldOffset(12)]
			public uint CacheEntryType;
			[FieldOffset(16)]
			public uint dwUseCount;
			[FieldOffset(20)]
			public uint dwHitRate;
			[FieldOffset(24)]
			public uint dwSizeLow;
			[FieldOffset(28)]
			public uint dwSizeHigh;
			[FieldOffset(32)]
			public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime;
			[FieldOffset(40)]
			public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime;
			[FieldOffset(48)]
			public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
			[FieldOffset(56)]
			public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime;
			[FieldOffset(64)]
			public IntPtr lpHeaderInfo;
			[FieldOffset(68)]
			public uint dwHeaderInfoSize;
			[FieldOffset(72)]
			public IntPtr lpszFileExtension;
			[FieldOffset(76)]
			public uint dwReserved;
			[FieldOffset(76)]
			public uint dwExemptDelta;
		}

		[DllImport("wininet", EntryPoint = "DeleteUrlCacheEntryA", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool DeleteUrlCacheEntry(IntPtr lpszUrlName);

		public static void clearUrlCache()
		{
			long groupId = 0;
			int cacheEntryInfoBuffSizeInitial = 0;
			int cacheEntryInfoBufferSize = 0;
			IntPtr cacheEntryInfoBuffer = IntPtr.Zero;
			INTERNET_CACHE_ENTRY_INFOA internetCacheEntry;
			IntPtr enumHandle = IntPtr.Zero;
			bool returnValue = false;

			// groupId stays 0 when no group is found, which ends the method before any entry is
			// touched.
			enumHandle = FindFirstUrlCacheGroup(0, 0, IntPtr.Zero, 0, ref groupId, IntPtr.Zero);
			if (enumHandle != IntPtr.Zero && 259 == Marshal.GetLastWin32Error())
			{
				// no entries
				return;
			}
			if (groupId == 0)
				return;

			while (true)
			{
				// When the delete succeeds the same group id is deleted again; the next group is
				// fetched only when the delete fails.
				returnValue = DeleteUrlCacheGroup(groupId, 2 /*CACHEGROUP_FLAG_FLUSHURL_ONDELETE*/, IntPtr.Zero);
				if (!returnValue)
				{
					returnValue = FindNextUrlCacheGroup(enumHandle, ref groupId, IntPtr.Zero);
				}
				if (!returnValue)
				{
					break;
				}
			}

			// A first call with no buffer only reports the required size in
			// cacheEntryInfoBuffSizeInitial.
			enumHandle = FindFirstUrlCacheEntry(null, IntPtr.Zero, ref cacheEntryInfoBuffSizeInitial);
			// Error 259 is what the code treats as no more entries.
			if (enumHandle == IntPtr.Zero && 259 == Marshal.GetLastWin32Error())
			{
				// no entries
				return;
			}

			cacheEntryInfoBufferSize = cacheEntryInfoBuffSizeInitial;
			cacheEntryInfoBuffer = Marshal.AllocHGlobal(cacheEntryInfoBufferSize);
			enumHandle = FindFirstUrlCacheEntry(null, cacheEntryInfoBuffer, ref cacheEntryInfoBuffSizeInitial);

			while (true)
			{

				internetCacheEntry =
					(INTERNET_CACHE_ENTRY_INFOA)Marshal.PtrToStructure(cacheEntryInfoBuffer,
																	   typeof(INTERNET_CACHE_ENTRY_INFOA));
				// The API overwrites the size argument with the size it needs, so it is reset to
				// the real buffer capacity before each call.
				cacheEntryInfoBuffSizeInitial = cacheEntryInfoBufferSize;
				// On a successful delete the loop repeats with the same buffer; the next entry is
				// fetched only after a failed delete.
				returnValue = DeleteUrlCacheEntry(internetCacheEntry.lpszSourceUrlName);
				if (!returnValue)
				{
					returnValue = FindNextUrlCacheEntry(enumHandle, cacheEntryInfoBuffer,
														ref cacheEntryInfoBuffSizeInitial);
				}
				if (!returnValue && 259 == Marshal.GetLastWin32Error())
				{
					break;
				}
				// Growth case: buffer 600 bytes and entry needs 900, so the size becomes 900, the
				// buffer is reallocated and the fetch repeated.
				if (!returnValue && cacheEntryInfoBuffSizeInitial > cacheEntryInfoBufferSize)
				{
					cacheEntryInfoBufferSize = cacheEntryInfoBuffSizeInitial;
					cacheEntryInfoBuffer = Marshal.ReAllocHGlobal(cacheEntryInfoBuffer, (IntPtr)cacheEntryInfoBufferSize);
					returnValue = FindNextUrlCacheEntry(enumHandle, cacheEntryInfoBuffer, ref cacheEntryInfoBuffSizeInitial);
				}
			}
			// Freed once after the loop; ReAllocHGlobal may have moved the block, so the latest
			// pointer is the one released.
			Marshal.FreeHGlobal(cacheEntryInfoBuffer);
		}

		public static void clearCache()
		{
			clearTempFiles();
		}

		public static void clearTempFiles()
		{
			string tempDir = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
			// Mono names no internet cache folder (empty path): there is nothing to clear.
			if (tempDir.Length == 0) return;
			clearFiles(new DirectoryInfo(tempDir));
		}

		public static void clearCookies()
		{
			string tempDir = Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
			clearFiles(new DirectoryInfo(tempDir));
		}

		public static void clearHistory()
		{
			string tempDir = Environment.GetFolderPath(Environment.SpecialFolder.History);
			clearFiles(new DirectoryInfo(tempDir));
		}

		/// <summary>
		/// Deletes every file in the tree, skipping files that fail to delete, and recurses into
		/// subfolders; the folders themselves are left in place.
		/// </summary>
		private static void clearFiles(DirectoryInfo di)
		{
			foreach (FileInfo fi in di.GetFiles())
			{
				try
				{
					fi.Delete();
				}
				catch (Exception)
				{
				}
			}

			foreach (DirectoryInfo dii in di.GetDirectories())
			{
				clearFiles(dii);
			}
		}
	}
}
