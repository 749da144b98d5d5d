using System.Windows.Forms;

namespace AlnoLio
{
	public delegate void MenuItemTraverter(ToolStripItem mi);
}
