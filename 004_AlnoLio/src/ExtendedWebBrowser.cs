using System;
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
