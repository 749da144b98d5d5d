/*
 * Drawing settings for the tab strip, with one shared Default instance; trimPrcListLabel shortens
 * long labels to a set length.
 */
using System.Drawing;

namespace AlnoLio
{
	public class BWExtTabStripRenderParams
	{
		public static BWExtTabStripRenderParams Default = new BWExtTabStripRenderParams();

		public Brush _brushBackTabStrip = SystemBrushes.Control;
		public Pen _penBorder = SystemPens.ControlDark;
		public int _maxTabWidth = 200;
		public int _minTabWidth = 80;
		public int _stripHeight = 27;
		public int _tabScrollDelay = 20;
		public int _tabScrollStep = -4;

		public int _maxPrcListLabel = 60;

		public string trimPrcListLabel(string s)
		{
			// With the limit 60, a 75-character label becomes its first 57 characters plus "...",
			// 60 in all; a null or shorter label is returned unchanged.
			return s != null && s.Length > _maxPrcListLabel ? s.Substring(0, _maxPrcListLabel - 3) + "..." : s;
		}
	}
}
