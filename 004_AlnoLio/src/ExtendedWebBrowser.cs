using System;

namespace AlnoLio
{
	public class ExtendedWebBrowser : BWWebBrowser
	{
		public BWBrowser Master { get; set; }
		public object Application { get { throw new NotImplementedException(); } }

		public event EventHandler<BeforeNavigate2EventArgs> BeforeNavigate2;
		public event EventHandler<DocumentCompleteEventArgs> DocumentComplete;
		public event EventHandler<NavigateComplete2EventArgs> NavigateComplete2;
	}
}
