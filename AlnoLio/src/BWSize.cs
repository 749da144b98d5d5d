using System.Drawing;

namespace AlnoLio
{
	// Portlet size spec: each side is pixels ("200"), a percentage ("30%"), or empty / "*" for the remaining space
	// (no preferred height: the pane shares what the others leave among such portlets).
	public class BWSize
	{
		public string width;
		public string height;

		static bool isFixed(string v) { int i; return int.TryParse(v, out i); }

		static int resolve(string v, int max, int def)
		{
			int i;
			if (string.IsNullOrEmpty(v) || v == "*") return def;
			if (v.EndsWith("%") && int.TryParse(v.TrimEnd('%'), out i)) return (int)((long)max * i / 100);
			return int.TryParse(v, out i) ? System.Math.Min(i, max) : def;
		}

		public Size getSize(int mw, int mh) { return new Size(resolve(width, mw, 0), resolve(height, mh, 0)); }

		public Size getSize(Size sz, ref Size def)
		{
			return new Size(resolve(width, sz.Width, def.Width > 0 ? def.Width : sz.Width), resolve(height, sz.Height, def.Height > 0 ? def.Height : sz.Height));
		}

		public void setSize(Size s) { width = s.Width.ToString(); height = s.Height.ToString(); }
		public void setWidth(string w) { width = w; }
		public void setHeight(string h) { height = h; }
		public int getHeight(int max) { return resolve(height, max, 0); }
		public bool hasFixedSize() { return isFixed(width) && isFixed(height); }
		public bool hasFixedHeight() { return isFixed(height); }
		public bool hasRemainingHeight() { return string.IsNullOrEmpty(height) || height == "*"; }
	}
}
