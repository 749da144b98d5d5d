using System;
using System.Runtime.InteropServices;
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

		private AxHost.ConnectionPointCookie _cookie;

		/// <summary>
		/// Takes the engine's DWebBrowserEvents2, for its new window. Mono's WebBrowser has no engine
		/// and never calls this.
		/// </summary>
		protected override void CreateSink()
		{
			base.CreateSink();
			_cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new WebBrowserEvents(this), typeof(DWebBrowserEvents2));
		}

		protected override void DetachSink()
		{
			if (_cookie != null)
			{
				_cookie.Disconnect();
				_cookie = null;
			}
			base.DetachSink();
		}

		/// <summary>
		/// The sink of the engine's events: a window that the page opens (NewWindow3) becomes a client
		/// process (BWClientProcess.spawn) with a browser of its own in a process tab; the engine
		/// opens the window in that browser's automation object. Where spawn gives none, the engine
		/// opens its own window.
		/// </summary>
		public class WebBrowserEvents : StandardOleMarshalObject, DWebBrowserEvents2
		{
			private readonly ExtendedWebBrowser _brw;

			public WebBrowserEvents(ExtendedWebBrowser brw)
			{
				_brw = brw;
			}

			public void NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
			{
				object app = BWClientProcess.spawn(_brw, bstrUrl);
				if (app != null) ppDisp = app;
			}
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
