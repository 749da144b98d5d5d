using System;
using System.Windows.Forms;

namespace AlnoLio
{
	public class BWWebBrowser : WebBrowser
	{
		public void ZoomIn() { throw new NotImplementedException(); }
		public void ZoomOut() { throw new NotImplementedException(); }
		public void Zoom(int factor) { throw new NotImplementedException(); }
	}
}
