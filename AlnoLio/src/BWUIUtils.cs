/*
 * Shared UI helpers: default snap margins and error notification.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public static class BWUIUtils
	{
		public static Padding DefSnapMargins = new Padding(3);

		public static void notifyError(string title, string msg)
		{
			// The error is logged before the modal OK box, which blocks until it is closed.
			BWLog.error(title + ": " + msg);
			MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
