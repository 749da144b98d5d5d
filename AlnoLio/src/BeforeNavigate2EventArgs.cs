/*
 * Event data that carries a navigation URL and a Cancel flag that can be set.
 */
using System;

namespace AlnoLio
{
	public class BeforeNavigate2EventArgs : EventArgs
	{
		public BeforeNavigate2EventArgs(string url) { Url = url; }

		public string Url { get; private set; }
		public bool Cancel { get; set; }
	}
}
