/*
 * Callback taking a control, a key and a press count; KbdRepeatBlocker raises it when the key is
 * released.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public delegate void KbdReleaseLockDelegate(Control c, Keys k, int count);
}
