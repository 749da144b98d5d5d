/*
 * Event data holding one URL string; ExtendedWebBrowser fills it in OnDocumentCompleted.
 */
using System;

namespace AlnoLio
{
	public class DocumentCompleteEventArgs : EventArgs
	{
		public DocumentCompleteEventArgs(string url) { Url = url; }

		public string Url { get; private set; }
	}
}
