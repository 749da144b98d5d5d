using System.Windows.Forms;

namespace AlnoLio
{
	public static class BrowserRemotingProxy
	{
		// Hooking is done inside the native browser engine, which Mono's WebBrowser does not have; nothing to apply.
		public static void applyTo(WebBrowser wb, bool b)
		{
		}
	}
}
