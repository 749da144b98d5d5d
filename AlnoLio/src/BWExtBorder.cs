using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWExtBorder
	{
		[XmlAttribute("id")] public string Id;
		[XmlAttribute("width")] public int _width = 1;

		/// <summary>
		/// Settles the width before the control takes it as its inset on every side (BorderInset,
		/// the entry height patch): a negative width counts as none.
		/// </summary>
		public void consolidateWidth()
		{
			if (_width < 0) _width = 0;
		}

		public static bool isDefault(BWExtBorder b) { return b == null; }

		public static bool getExt(Control c, out BWExtBorder b)
		{
			BWBorderCtrl bc = c.Tag as BWBorderCtrl;
			b = bc != null ? bc._eExtBorder : null;
			return !isDefault(b);
		}
	}
}
