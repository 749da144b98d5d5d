/*
 * Each public method passes a family name, size and style to cached, which builds a key from them
 * under a lock and runs the factory only when the key is new, so concurrent callers get the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AlnoLio
{
	// Shares one Font instance per family, size and style.
	public static class BWFontFactory
	{
		private static readonly Dictionary<string, Font> _fonts = new Dictionary<string, Font>();

		public static Font get(Font f)
		{
			// When a font with the same family, size and style is already cached, that earlier
			// instance is returned and f is not stored.
			return cached(f.FontFamily.Name, f.Size, f.Style, () => f);
		}

		public static Font create(FontFamily fam, float sz, FontStyle st)
		{
			return cached(fam.Name, sz, st, () => new Font(fam, sz, st));
		}

		public static Font create(string fam, float sz, FontStyle st)
		{
			return cached(fam, sz, st, () => new Font(fam, sz, st));
		}

		public static bool tryGetFamily(string name, out FontFamily ff)
		{
			// Names are compared with BWSysUtils.equalsIgnoreCase, so the first installed family
			// that matches wins.
			ff = Array.Find(FontFamily.Families, f => BWSysUtils.equalsIgnoreCase(f.Name, name));
			return ff != null;
		}

		private static Font cached(string fam, float sz, FontStyle st, Func<Font> make)
		{
			// For example, "Arial", 9 and Bold give the key "Arial|9|Bold".
			string key = fam + "|" + sz + "|" + st;
			lock (_fonts)
			{
				Font f;
				if (!_fonts.TryGetValue(key, out f))
					_fonts[key] = f = make();
				return f;
			}
		}
	}
}
