/*
 * Maps resource names to typed objects. A name is split at its first dot: when the part before the
 * dot loads as an assembly, the rest is looked up there, and otherwise the whole name is looked up
 * in this library's assembly. lookup returns raw objects from .resources tables or manifest
 * streams. convert then copies streams into bytes and turns the bytes into the string, icon, image
 * or byte array that T asks for.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;

namespace AlnoLio
{
	// Resources named "Assembly.Name" (a resource assembly beside the client), or plain names from AlnoLio's own resources.
	public static class BWResourceManager
	{
		public static Assembly getAssembly(string res)
		{
			// "Icons.logo" uses the assembly "Icons"; an empty name or one whose assembly does not
			// load falls back to this library's assembly.
			return loadAssembly(string.IsNullOrEmpty(res) ? null : res.Split('.')[0]) ?? typeof(BWResourceManager).Assembly;
		}

		public static T getResource<T>(string name)
		{
			if (string.IsNullOrEmpty(name)) return default(T);
			int i = name.IndexOf('.');
			// i > 0 means a name that starts with a dot is not split; "Icons.logo.png" becomes
			// assembly "Icons" and resource "logo.png".
			if (i > 0 && loadAssembly(name.Substring(0, i)) != null)
				return getResource<T>(name.Substring(0, i), name.Substring(i + 1));
			return convert<T>(lookup(typeof(BWResourceManager).Assembly, name));
		}

		public static T getResource<T>(string asmOrName, string resName)
		{
			// A null resName means asmOrName is a complete name, so it is split as in the
			// one-argument form.
			if (resName == null) return getResource<T>(asmOrName);
			Assembly a = loadAssembly(asmOrName);
			return a == null ? default(T) : convert<T>(lookup(a, resName));
		}

		public static T getResource<T>(Type t, string name)
		{
			return convert<T>(lookup(t.Assembly, name));
		}

		public static T[] getResources<T>(T def, params string[] names)
		{
			// Names are resolved in order and null results are replaced by def, so the array keeps
			// one entry for each name.
			return names.Select(n => { T r = getResource<T>(n); return r == null ? def : r; }).ToArray();
		}

		public static Stream getResourceStream(string key)
		{
			object o = getResource<object>(key);
			if (o is Stream) return (Stream)o;
			// convert has already copied any stream into a byte array, so results arrive here as
			// bytes or strings; strings are encoded as UTF-8.
			if (o is byte[]) return new MemoryStream((byte[])o);
			return o is string ? new MemoryStream(Encoding.UTF8.GetBytes((string)o)) : null;
		}

		private static Assembly loadAssembly(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			// An assembly that is already loaded is matched by simple name before Assembly.Load is
			// tried; a failed load returns null, which the callers read as "not an assembly".
			Assembly a = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == name);
			try { return a ?? Assembly.Load(name); }
			catch (Exception) { return null; }
		}

		// Searches the assembly's .resources tables, then its manifest resources (exact name or ending in ".name").
		private static object lookup(Assembly a, string name)
		{
			foreach (string rn in a.GetManifestResourceNames())
			{
				if (!rn.EndsWith(".resources")) continue;
				try
				{
					// Removing the 10 characters of ".resources" gives the base name that
					// ResourceManager expects, for example "Lib.Strings.resources" becomes
					// "Lib.Strings"; a table that throws is skipped.
					object o = new ResourceManager(rn.Substring(0, rn.Length - 10), a).GetObject(name);
					if (o != null) return o;
				}
				catch (Exception) { }
			}
			// The first exact or suffix match wins; "logo.png" matches "Lib.Images.logo.png".
			string mr = a.GetManifestResourceNames().FirstOrDefault(rn => rn == name || rn.EndsWith("." + name));
			return mr == null ? null : a.GetManifestResourceStream(mr);
		}

		private static T convert<T>(object o)
		{
			if (o is Stream)
			{
				MemoryStream ms = new MemoryStream();
				// The source stream is disposed after the copy, so callers receive the bytes and
				// not the open stream.
				using ((Stream)o) ((Stream)o).CopyTo(ms);
				o = ms.ToArray();
			}
			if (o is T) return (T)o;
			byte[] b = o as byte[];
			if (b == null) return default(T);
			// The true flag lets the reader detect the encoding from a byte-order mark.
			if (typeof(T) == typeof(string)) return (T)(object)new StreamReader(new MemoryStream(b), true).ReadToEnd();
			if (typeof(T) == typeof(Icon)) return (T)(object)new Icon(new MemoryStream(b));
			// Any T that a Bitmap can be assigned to, such as Image, gets an image decoded from
			// the bytes.
			if (typeof(T).IsAssignableFrom(typeof(Bitmap))) return (T)(object)Image.FromStream(new MemoryStream(b));
			return typeof(T).IsAssignableFrom(typeof(byte[])) ? (T)(object)b : default(T);
		}
	}
}
