using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Xml;

namespace AlnoLio
{
	// Brushes, images and icons described by config nodes.
	public static class BWXmlRenderUtils
	{
		// A "color" child gives a solid brush; a "brush" child a gradient (c0, c1, width, height).
		public static Brush getBrush(XmlNode n, Brush def, int w, int h)
		{
			string c = XMLUtils.getNodeValue(XMLUtils.selectNode(n, "color"));
			if (!string.IsNullOrEmpty(c))
				return new SolidBrush(ColorTranslator.FromHtml(c));
			XmlNode b = XMLUtils.selectNode(n, "brush");
			if (b == null)
				return def;
			return new LinearGradientBrush(new Point(0, 0),
				new Point(XMLUtils.getNumValue(XMLUtils.selectNode(b, "width"), w), XMLUtils.getNumValue(XMLUtils.selectNode(b, "height"), h)),
				ColorTranslator.FromHtml(XMLUtils.getNodeValue(XMLUtils.selectNode(b, "c0"), "Gray")),
				ColorTranslator.FromHtml(XMLUtils.getNodeValue(XMLUtils.selectNode(b, "c1"), "Gray")));
		}

		public static Image getImage(XmlNode n, Image def)
		{
			string f = file(n);
			if (f != null) return Image.FromFile(f);
			return BWResourceManager.getResource<Image>(resource(n) ?? "") ?? def;
		}

		public static Icon getIcon(XmlNode n, Icon def)
		{
			string f = file(n);
			if (f != null) return new Icon(f);
			return BWResourceManager.getResource<Icon>(resource(n) ?? "") ?? def;
		}

		// The "src" attribute or the node text, when it names an existing file.
		private static string file(XmlNode n)
		{
			string f = XMLUtils.getAttrVal(n, "src") ?? XMLUtils.getNodeValue(n);
			return !string.IsNullOrEmpty(f) && File.Exists(f) ? f : null;
		}

		private static string resource(XmlNode n)
		{
			string r = XMLUtils.getAttrVal(n, "resource") ?? XMLUtils.getNodeValue(n);
			return string.IsNullOrEmpty(r) ? null : r;
		}
	}
}
