/*
 * Event data holding one URL string; ExtendedWebBrowser raises it from OnNavigated.
 */
using System;

namespace AlnoLio
{
	public class NavigateComplete2EventArgs : EventArgs
	{
		public NavigateComplete2EventArgs(string url) { Url = url; }

		public string Url { get; private set; }
	}
}
