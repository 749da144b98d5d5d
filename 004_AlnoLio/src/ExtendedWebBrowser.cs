using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// The browser of BWBrowser when script windows are caught (BWSubsys.CatchScriptWindows). It
	/// raises BeforeNavigate2, NavigateComplete2 and DocumentComplete from the managed navigation
	/// events.
	/// </summary>
	public class ExtendedWebBrowser : BWWebBrowser
	{
		public BWBrowser Master { get; set; }

		/// <summary>
		/// The browser's automation object; where the engine gives none (Mono's WebBrowser), the
		/// browser itself stands for it.
		/// </summary>
		public object Application
		{
			get
			{
				try
				{
					return ActiveXInstance ?? this;
				}
				catch (NotSupportedException)
				{
					return this;
				}
			}
		}

		public event EventHandler<BeforeNavigate2EventArgs> BeforeNavigate2;
		public event EventHandler<DocumentCompleteEventArgs> DocumentComplete;
		public event EventHandler<NavigateComplete2EventArgs> NavigateComplete2;

		/// <summary>
		/// A window that the page opens becomes a client process (BWClientProcess.spawn) with a
		/// browser of its own in a process tab. The managed event names no address and takes no
		/// automation object to open the window in, so the status text (the link being followed)
		/// stands for the address: the engine's window is cancelled and the client process's browser,
		/// which spawn gives, goes there, which registers the process. Mono's WebBrowser has no
		/// engine and never raises this.
		/// </summary>
		protected override void OnNewWindow(CancelEventArgs e)
		{
			WebBrowser b = BWClientProcess.spawn(this, StatusText) as WebBrowser;
			Uri u;
			if (b != null && Uri.TryCreate(StatusText, UriKind.Absolute, out u))
			{
				e.Cancel = true;
				b.Navigate(u);
			}
			base.OnNewWindow(e);
		}

		protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
		{
			if (BeforeNavigate2 != null)
			{
				BeforeNavigate2EventArgs a = new BeforeNavigate2EventArgs(e.Url.ToString());
				BeforeNavigate2(this, a);
				e.Cancel |= a.Cancel;
			}
			base.OnNavigating(e);
		}

		protected override void OnNavigated(WebBrowserNavigatedEventArgs e)
		{
			if (NavigateComplete2 != null) NavigateComplete2(this, new NavigateComplete2EventArgs(e.Url.ToString()));
			base.OnNavigated(e);
		}

		protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
		{
			if (DocumentComplete != null) DocumentComplete(this, new DocumentCompleteEventArgs(e.Url.ToString()));
			base.OnDocumentCompleted(e);
		}
	}
}
