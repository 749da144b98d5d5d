using System;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// The browser of BWBrowser, with a zoom in percent (100 is the normal size) set as the
	/// document body's CSS zoom (BWBrowser.setZoom). Without a document, as with Mono's
	/// WebBrowser, which has no engine, the zoom is only kept. The print and property dialogs,
	/// which Mono's WebBrowser does not have, are only logged there.
	/// </summary>
	public class BWWebBrowser : WebBrowser
	{
		private const int ZOOM_STEP = 10;
		private int _zoom = 100;

		public void ZoomIn() { Zoom(_zoom + ZOOM_STEP); }
		public void ZoomOut() { Zoom(_zoom - ZOOM_STEP); }

		/// <summary>
		/// The zoom never goes below one step.
		/// </summary>
		public void Zoom(int factor)
		{
			_zoom = Math.Max(factor, ZOOM_STEP);
			BWBrowser.setZoom(Document, _zoom / 100f);
		}

		public new void Print() { engine(base.Print); }
		public new void ShowPrintDialog() { engine(base.ShowPrintDialog); }
		public new void ShowPrintPreviewDialog() { engine(base.ShowPrintPreviewDialog); }
		public new void ShowPageSetupDialog() { engine(base.ShowPageSetupDialog); }
		public new void ShowPropertiesDialog() { engine(base.ShowPropertiesDialog); }

		private static void engine(Action a)
		{
			try
			{
				a();
			}
			catch (SystemException e)
			{
				BWLog.warning("The browser engine has no " + a.Method.Name, e);
			}
		}
	}
}
