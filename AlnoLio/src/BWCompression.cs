/*
 * Converts byte arrays and streams between plain and compressed form with SharpZipLib, and
 * extracts zip archives from disk. inflate compresses, while deflate and getStream decompress gzip
 * or zip data. In impl mode, deflate and getStream take the real format from a leading byte. unzip
 * either inflates a compressed buffer into a rewound MemoryStream or writes each archive entry
 * under a destination folder. That second path uses getEntryName, getRootPath and isBelowRoot to
 * name entries and keep them inside the folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml.Serialization;
using Newtonsoft.Json;


namespace AlnoLio
{
	public class BWCompression
	{
		[XmlType(TypeName = "BWCompressionMode", IncludeInSchema = false)]
		public enum Mode
		{
			none = 0x00,
			impl = 0x11,
			zip = 0x44,
			gzip = 0x66,
		}

		public static byte[] inflate(byte[] data, Mode mode)
		{
			Stream os;
			MemoryStream ms = new MemoryStream();
			switch (mode)
			{
				case Mode.impl:
					os = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(ms);
					break;
				case Mode.zip:
					ICSharpCode.SharpZipLib.Zip.ZipOutputStream zos = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(ms);
					zos.PutNextEntry(new ZipEntry("data"));
					os = zos;
					break;
				// Any other mode, none and gzip included, returns the input array itself without
				// copying.
				default:
					return data;
			}

			int z = 0;
			byte[] buffer = new byte[4096];
			MemoryStream rms = new MemoryStream(data);
			do
			{
				z = rms.Read(buffer, 0, buffer.Length);
				if (z > 0) os.Write(buffer, 0, z);
			}
			while (z > 0);

			// Closing finishes the compressed stream so its trailer is in ms before ToArray, which
			// still works on a closed MemoryStream.
			os.Close();

			return ms.ToArray();
		}

		public static Stream getStream(Stream sIn, Mode mode)
		{
			switch (mode)
			{
				case Mode.impl:
					// In impl mode the first byte of the stream names the actual format, e.g. 0x66
					// selects gzip, and is consumed before wrapping.
					mode = (Mode)sIn.ReadByte();
					break;
				default:
					break;
			}

			switch (mode)
			{
				case Mode.gzip:
					return new ICSharpCode.SharpZipLib.GZip.GZipInputStream(sIn);
				case Mode.zip:
					return new ICSharpCode.SharpZipLib.Zip.ZipInputStream(sIn);
				default:
					// none, impl or any unrecognised byte returns the stream unwrapped.
					return sIn;
			}
		}

		public static byte[] deflate(byte[] data, Mode mode)
		{
			int offset = 0;

			// Null or empty input is returned as is.
			if (data == null || data.Length == 0)
			{
				return data;
			}

			switch (mode)
			{
				case Mode.impl:
					offset = 1;
					mode = (Mode)data[0];
					break;
				default:
					break;
			}

			// offset skips the format byte in impl mode so only the payload is decompressed.
			MemoryStream ms = new MemoryStream(data, offset, data.Length - offset);
			Stream ds;
			switch (mode)
			{
				case Mode.gzip:
					ds = new ICSharpCode.SharpZipLib.GZip.GZipInputStream(ms);
					break;
				case Mode.zip:
					ICSharpCode.SharpZipLib.Zip.ZipInputStream zis = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(ms);
					// Positions the zip stream at the first entry; only that entry is read.
					zis.GetNextEntry();
					ds = zis;
					break;
				default:
					// For an unknown mode this returns a copy of the payload, minus the format
					// byte in impl mode.
					return ms.ToArray();
			}
			
			int z = 0;
			byte[] buffer = new byte[4096];
			MemoryStream mso = new MemoryStream();
			do
			{
				z = ds.Read(buffer, 0, buffer.Length);
				if (z > 0) mso.Write(buffer, 0, z);
			}
			while (z > 0);
			
			return mso.ToArray();
		}

		public static MemoryStream unzip(byte[] data)
		{
			if (data == null)
				return null;

			MemoryStream zms = null;
			MemoryStream mso = null;
			ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream iis = null;
			
			try
			{
				zms = new MemoryStream(data);
				mso = new MemoryStream();
				iis = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.InflaterInputStream(zms);
				byte[] buffer = new byte[data.Length];

				for (; ; )
				{
					int len = iis.Read(buffer, 0, buffer.Length);
					if (len <= 0) break;
					mso.Write(buffer, 0, len);
				}

				mso.Flush();
				// Rewound so callers read from the start; mso is returned open and left for the
				// caller to dispose.
				mso.Seek(0, SeekOrigin.Begin);
			}
			finally
			{
				if (zms != null)
					zms.Close();

				if (iis != null)
					iis.Close();

				zms = null;
				iis = null;
			}

			return mso;
		}

		private static string getEntryName(ZipEntry e)
		{
			byte[] extra = e.ExtraData;
			if (extra != null && extra.Length > 1)
			{
				// Only when the first extra byte is 0x12 is the entry name URL-unescaped with '+'
				// turned into a space; otherwise the stored name is used.
				if (extra[0] == 0x12)
				{
					string lpath = Encoding.ASCII.GetString(extra, 2, extra[1]);
					return Uri.UnescapeDataString(e.Name).Replace('+', ' ');
				}
			}

			return e.Name;
		}

		private static string getRootPath(string dir)
		{
			string root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
			// The trailing separator keeps a root like C:\out from matching a sibling such as
			// C:\outside in isBelowRoot.
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;
			return root;
		}

		private static bool isBelowRoot(string root, string path)
		{
			string full = Path.GetFullPath(path);
			// The destination folder itself, resolved without a trailing separator, counts as
			// inside.
			if (!full.EndsWith(Path.DirectorySeparatorChar.ToString()) && (full + Path.DirectorySeparatorChar).Equals(root, StringComparison.OrdinalIgnoreCase))
				return true;
			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		public static bool unzip(String pathName, String dstPath)
		{
			if (!File.Exists(pathName))
				return false;

			try
			{
				using (FileStream fsrc = new FileStream(pathName, FileMode.Open, FileAccess.Read))
				{
					byte[] buffer = new byte[4096];
					ZipInputStream zstm = new ZipInputStream(fsrc);
					string dstRoot = getRootPath(dstPath);

					for (; ; )
					{
						ZipEntry e = zstm.GetNextEntry();
						if (e == null) break;
						string name = getEntryName(e);
						string dstName = Path.Combine(dstPath, name);

						// Entries resolving outside the destination, e.g. ..\x giving a path above
						// it, are skipped silently.
						if (!isBelowRoot(dstRoot, dstName))
							continue;
						
						if (e.IsDirectory)
						{
							if (!Directory.Exists(dstName)) Directory.CreateDirectory(dstName);
							continue;
						}

						string dstDir = Path.GetDirectoryName(dstName);
						if (!Directory.Exists(dstDir)) Directory.CreateDirectory(dstDir);
						// FileMode.Create overwrites an existing file of the same name.
						FileStream fdst = new FileStream(dstName, FileMode.Create, FileAccess.ReadWrite);
						for (int z = zstm.Read(buffer, 0, buffer.Length); z > 0; z = zstm.Read(buffer, 0, buffer.Length))
						{
							fdst.Write(buffer, 0, z);
						}
						fdst.Flush();
						fdst.Close();
					}

					zstm.Close();
					fsrc.Close();
				}

				return true;
			}
			catch (Exception)
			{
				// Any I/O or archive error reports false; files already written stay on disk.
				return false;
			}
		}
	}
}
