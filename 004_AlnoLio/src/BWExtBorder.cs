using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWExtBorder
	{
		[XmlAttribute("id")] public string Id;
		[XmlAttribute("width")] public int _width = 1;

		public void consolidateWidth() { throw new NotImplementedException(); }

		public static bool isDefault(BWExtBorder b) { return b == null; }

		public static bool getExt(Control c, out BWExtBorder b)
		{
			BWBorderCtrl bc = c.Tag as BWBorderCtrl;
			b = bc != null ? bc._eExtBorder : null;
			return !isDefault(b);
		}
	}
}
