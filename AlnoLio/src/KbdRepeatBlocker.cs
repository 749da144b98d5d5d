using System;
using System.Windows.Forms;

namespace AlnoLio
{
	// Swallows the auto-repeat of one key on a control and reports the release with the press count.
	public class KbdRepeatBlocker : IDisposable
	{
		private Control _c;
		private Keys _k;
		private int _count;

		public event KbdReleaseLockDelegate OnReleaseLock;

		public KbdRepeatBlocker(Control c, Keys k)
		{
			_c = c;
			_k = k;
			c.KeyDown += onKeyDown;
			c.KeyUp += onKeyUp;
		}

		private void onKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != _k) return;
			if (++_count > 1) e.Handled = e.SuppressKeyPress = true;
		}

		private void onKeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != _k || _count == 0) return;
			int n = _count;
			_count = 0;
			if (OnReleaseLock != null) OnReleaseLock(_c, _k, n);
		}

		public void Dispose()
		{
			_c.KeyDown -= onKeyDown;
			_c.KeyUp -= onKeyUp;
		}
	}
}
