/*
 * A callback that gets a root control and another control and returns a bool.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public delegate bool BWHotKeyDelegate(Control root, Control c);
}
