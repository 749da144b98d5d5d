/*
 * An interface with one method that takes a window message and a session and returns a bool.
 */
using System.Windows.Forms;

namespace AlnoLio
{
	public interface Blockable
	{
		bool isMsgBusyGranted(Message m, BWSession s);
	}
}
