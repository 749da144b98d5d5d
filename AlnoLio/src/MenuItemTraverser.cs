/*
 * Declares a callback that is applied to one ToolStripItem and returns nothing.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public delegate void MenuItemTraverser(ToolStripItem mi);
}
