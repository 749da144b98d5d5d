using System.Windows.Forms;

namespace AlnoLio
{
	public class BWExtTabStrip : ToolStrip
	{
		public static bool GlassMode;
	}
}
