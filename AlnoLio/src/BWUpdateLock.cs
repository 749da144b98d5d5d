using System.Collections.Generic;
using System.Windows.Forms;

namespace AlnoLio
{
	// Holds a control's layout while its children are swapped; locks nest per control.
	public class BWUpdateLock
	{
		public static readonly BWUpdateLock Default = new BWUpdateLock();
		private readonly Dictionary<Control, int> _locks = new Dictionary<Control, int>();

		public void lockUpdate(Control c)
		{
			int n;
			_locks.TryGetValue(c, out n);
			_locks[c] = n + 1;
			c.SuspendLayout();
		}

		// The last unlock lays the control out again and, with refresh, repaints it.
		public void unlockUpdate(Control c, bool refresh)
		{
			int n;
			if (!_locks.TryGetValue(c, out n)) return;
			if (n > 1) _locks[c] = n - 1;
			else _locks.Remove(c);
			c.ResumeLayout(n == 1);
			if (n == 1 && refresh) c.Invalidate(true);
		}
	}
}
