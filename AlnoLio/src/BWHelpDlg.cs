/*
 * Shows help pages in one shared window that puts a WebBrowser under a toolbar. Callers get the
 * window through Default, which creates, places and shows it on first use, and then call showHelp
 * to load a page. Closing the window clears the shared reference, so the next Default call builds
 * a new one. Browser navigation events drive the toolbar: Back and Cancel start disabled, Cancel
 * is enabled while a page loads, and Back only once the browser has left the page given to
 * showHelp.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
	public partial class BWHelpDlg : Form
	{
		private static Image[] SysIcons = BWResourceManager.getResources<Image>(BWImageMap.UnknownImage, "PltClose", "PltMax", "PltMin", "PltRefresh", "PltPerspective");
		private Uri _initUri;
		private static BWHelpDlg _instance;
		private static String _defTitle = BWSubsys.Default.getValue("IxsaLix Hilfe", "system", "help", "title");
		public static BWHelpDlg Default {
			get {
				// Created only on demand; OnClosed sets _instance back to null, so a closed window
				// is never returned.
				if (_instance == null) {
					_instance = new BWHelpDlg();
					_instance.StartPosition = FormStartPosition.Manual;
					// Restores the bounds saved by the Position speichern menu item, passed
					// through BWSysUtils.screenAdjust before use.
					_instance.Bounds = BWSysUtils.screenAdjust(Properties.Settings.Default.HelpDlgBounds);
					_instance.Text = _defTitle;
					_instance.Icon = BWXmlConfigUtils.getIcon(BWSubsys.Default, _instance.Icon, "system", "help", "icon");
                    _instance.Show();
				}
				return _instance;
			}
		}

		public BWHelpDlg() {
			InitializeComponent();
			tbBack.Image = BWResourceManager.getResource<Image>("QuadaTecAppRes.Back");
			tbCancel.Image = BWResourceManager.getResource<Image>("QuadaTecAppRes.Browser");
			tbHome.Image = BWResourceManager.getResource<Image>("QuadaTecAppRes.Home");
			tbPrint.Image = BWResourceManager.getResource<Image>("QuadaTecAppRes.Printer");
			tbPrintSet.Image = BWResourceManager.getResource<Image>("QuadaTecAppRes.Cog");
			Icon = BWResourceManager.getResource<Icon>("QuadaTecAppRes.SynergyIcon");
			toolStripDropDownButton1.Image = BWResourceManager.getResource<Image>("QuadaTecAppRes.Window");
			toolStripMenuItem1.Image = BWResourceManager.getResource<Image>("QuadaTecAppRes.SavePos");

			tbBack.Enabled = false;
			tbCancel.Enabled = false;
			webBrowser1.Navigating += new WebBrowserNavigatingEventHandler(webBrowser1_Navigating);
			webBrowser1.Navigated += new WebBrowserNavigatedEventHandler(webBrowser1_Navigated);
		}

		private void webBrowser1_Navigated(object sender, WebBrowserNavigatedEventArgs e) {
			tbCancel.Enabled = false;
			// Back stays disabled until showHelp has set a start page, and also while the loaded
			// address matches that start page under BWSysUtils.equalsIgnoreCase. For example,
			// after showHelp(a) and a link to b, Back turns on, and going back to a turns it off
			// again.
			tbBack.Enabled = _initUri != null && !BWSysUtils.equalsIgnoreCase(e.Url.AbsoluteUri, _initUri.AbsoluteUri);
		}

		private void webBrowser1_Navigating(object sender, WebBrowserNavigatingEventArgs e) {
			tbCancel.Enabled = true;
		}

		public void showHelp(Uri u) {
			_initUri = u;
			webBrowser1.Navigate(u);
		}

        protected override void OnClosed(EventArgs e) {
            _instance = null;
            base.OnClosed(e);
        }

        private void tbHdHome_Click(object sender, EventArgs e) {
            webBrowser1.Navigate(BWHelpManager.BaseUrl);            
        }

        // Mono's WebBrowser (no engine) has no print dialogs and throws for them.
        private void tbPrint_Click(object sender, EventArgs e) {
            try { webBrowser1.ShowPrintDialog(); }
            catch (SystemException x) { BWLog.warning("help print", x); }
        }

        /// <summary>
        /// Bound to the Abbrechen button (tbCancel) and stops the load that webBrowser1_Navigating
        /// enabled it for.
        /// </summary>
        private void tbHdFore_Click(object sender, EventArgs e) {
            webBrowser1.Stop();
        }

        private void tbHdBack_Click(object sender, EventArgs e) {
            webBrowser1.GoBack();
        }

        private void tbPrintSet_Click(object sender, EventArgs e) {
            try { webBrowser1.ShowPageSetupDialog(); }
            catch (SystemException x) { BWLog.warning("help page setup", x); }
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e) {
            // The bounds go into user settings, and Default reads them back the next time it
            // creates the window.
            Properties.Settings.Default.HelpDlgBounds = this.Bounds;            
            Properties.Settings.Default.Save();
        }
    }

  
}
