/*
 * Hosts windows opened by page scripts in hidden browsers and registers each as a client process
 * keyed by its first address. spawn creates a process whose browser's Application object is handed
 * back to the opener. The first Navigating event stores the address. If PrcDict already holds that
 * address, the navigation is cancelled and the existing process is selected. Otherwise Navigated
 * registers the process, gives it a handle from the shared counter and raises the created event.
 * Document completion keeps title and icon current, activate shows the browser in the controller
 * view, and finished frees the address again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace AlnoLio {
	public class BWClientProcess : BWPrcInfo {

		/// <summary>
		/// Handles below PROC_ID_OFFSET are returned unchanged. A higher one, e.g. 100003, is
		/// matched against the registered client processes so the caller gets the live instance;
		/// with no match the given object comes back.
		/// </summary>
		public static BWPrcInfo verify( BWPrcInfo pi) {
			if (pi.ProcessHandle < PROC_ID_OFFSET)
				return pi;
			foreach (BWPrcInfo ap in PrcDict.Values) {
				if (ap.ProcessHandle == pi.ProcessHandle)
					return ap;
			}
			return pi;
		}

		/// <summary>
		/// The hidden browser's Application object, read once in the constructor; spawn returns it
		/// to the script that opened the window.
		/// </summary>
		internal object Application {
			get {
				return _app;
			}
		}

		public override bool IsLocal {
			get {return true;}
		}

		//
		// Unique HANDLE for client process.
		public const int PROC_ID_OFFSET = 100000;
		/// <summary>
		/// Shared by all instances and incremented in initInstance, so the first registered process
		/// gets handle 100000 and the next 100001, keeping client handles at or above
		/// PROC_ID_OFFSET where verify looks for them.
		/// </summary>
		private static int _hpCounter = PROC_ID_OFFSET;	// Handle-Prozess-ID
		private const string EVT_CLP_CREATED = "clientProcessCreated";

		// 
		// URL <-> Client-Process mapping.
		public static Dictionary<string,BWClientProcess> PrcDict = new Dictionary<string,BWClientProcess>();

		/// <summary>
		/// check if specified browser is subsys internal, e.g. for preload scripts
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool isCliProcView( ExtendedWebBrowser b) {
			// Compares by reference with each registered process's own browser, so a window that
			// never registered gives false.
			foreach (BWClientProcess pi in PrcDict.Values) {
				if (pi._brw == b)
					return true;
			}
			return false;
		}

		//
		// Injection point of client process.
		public static object spawn( ExtendedWebBrowser master, string url) {
			// When script windows are not caught, null is returned and no process object is
			// created.
			return (BWSubsys.CatchScriptWindows) ? new BWClientProcess( master, url).Application : null;
		}

		/// <summary>
		/// Set by every navigation and cleared in _brw_DocumentCompleted once the completed count
		/// reaches the frame count.
		/// </summary>
		public bool isLazyMan = false;

		//
		// Private interface

		private ExtendedWebBrowser	_brw;
		private BWController		_cc;		// Verlinkung.
		private BWSession			_ses;		// Session-Link
		private object	_app;
		private string	_uri = string.Empty;
		int iframe_counter = 0;

		//
		// Constructor - Method 2 (new spawn).
		public BWClientProcess( ExtendedWebBrowser m, string url) 
			: base( new Hashtable()) {
			// A BWBrowser in Tag becomes the master; otherwise Master must already be set, because
			// its session is read on the next line.
			if (m.Tag is BWBrowser) m.Master = m.Tag as BWBrowser;
			_ses = m.Master._session;
			_cc = _ses.Controller;
			// Prefers the master's own process info and falls back to the session's current
			// process, copying icon, session ID and gsid so the new process carries them.
			BWPrcInfo pi = m.Master.getProcessInfo();
			if (pi == null && _ses != null && _ses.CurrentProc != null) pi = _ses.CurrentProc;
			if (pi != null) {
				_args[EVT_PARAM_ICON_SRC] = pi.IconSrc;
				_args[EVT_PARAM_SID] = pi.SessionID;
				_args["gsid"] = pi.GSID;
			}
			_brw = new ExtendedWebBrowser();
            _brw.Master = m.Master;
			_brw.ScriptErrorsSuppressed = BWSubsys.SuppressScriptErrors;
			_brw.Navigating += _brw_Navigating;
			// The browser is attached to the controller view only while its Application object is
			// read and is detached right after; it becomes visible only when activate adds it.
			_brw.Parent = _cc.View;
			_app = _brw.Application;
			_brw.Parent = null;
		}

		private void _brw_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e) {
			if (e.CurrentProgress == 0) {
			}
		}

		private void _brw_DocumentTitleChanged(object sender, EventArgs e) {
			try {
				if (!string.IsNullOrEmpty(_brw.DocumentTitle)) { // document title is sometimes empty
					string title = _brw.DocumentTitle;
					// The update event is raised only when the title differs from the stored
					// display name, so repeated title events with the same text raise nothing.
					if (!_args.ContainsKey(EVT_PARAM_DISP_NAME) || !_args[EVT_PARAM_DISP_NAME].Equals(title)) {
                        _args[EVT_PARAM_DISP_NAME] = title;
                        _cc.View.UIController.triggerEvent(EVT_PROCESS_UPDATED, _args);                        
					}
				}
			}
			catch (UnauthorizedAccessException ) {
			}
		}

		/// <summary>
		/// Runs only when the process is first registered; the generic display name it sets is
		/// later replaced by the page title in the title and completion handlers.
		/// </summary>
		private void initInstance() {
			_brw.Dock = DockStyle.Fill;
			_args["Instance"] = this;
			_args[EVT_PARAM_IS_CURRENT] = true;
			_args[EVT_PARAM_PH] = _hpCounter++;
			_args[EVT_PARAM_DISP_NAME] = "Client Browser-Process";	// Javascript Error Console
			_args[EVT_PARAM_PROC_NAME] = "Client Browser-Process";	// Javascript Error Console
		}

		public override bool cancel( BWController c) {
			closeRequest( c);
			return true;
		}

		/// <summary>
		/// Goes back within the window's own history when possible; on the first page the process
		/// is closed instead, and true is returned.
		/// </summary>
		public override bool back( BWController c) {
			if (_brw.CanGoBack) 
				return _brw.GoBack();
			closeRequest( c);
			return true;
		}

		private void _brw_Navigating(object sender, WebBrowserNavigatingEventArgs e) {
			isLazyMan = true;
			// Only the first navigation decides reuse; later navigations keep the stored address.
			if (string.IsNullOrEmpty(_uri)) {
				_uri = e.Url.AbsoluteUri;
				BWClientProcess proc;
				// A window for an already open address is cancelled and the existing task is selected
				// instead of opening a second one.
				if (PrcDict.TryGetValue(_uri, out proc)) {
					_brw.Navigating -= _brw_Navigating;
					_brw = proc._brw; // <- reuse of existing available browser instance !
					e.Cancel = true;
					proc.select(proc._brw.Master.Session.Controller);
				} 
				else {
					// Handlers are attached only for a new address, so a reused window never
					// registers itself.
					_brw.Navigated += _brw_Navigated;
					_brw.DocumentCompleted += _brw_DocumentCompleted;
					_brw.DocumentTitleChanged += _brw_DocumentTitleChanged;
					_brw.ProgressChanged += _brw_ProgressChanged;
					e.Cancel = false;
				}
			}
		}
		
		/// <summary>
		/// Handles the BeforeNavigate2 event in the same way as _brw_Navigating, but hooks
		/// DocumentComplete and NavigateComplete2 for registration and title updates.
		/// </summary>
		private void _brw_BeforeNavigate2(object sender, BeforeNavigate2EventArgs e) {
			if (string.IsNullOrEmpty(_uri)) {
				_uri = e.Url;
				BWClientProcess proc;
				if (PrcDict.TryGetValue(_uri, out proc)) {
					_brw.BeforeNavigate2 -= _brw_BeforeNavigate2;
					_brw = proc._brw; // <- reuse of existing available browser instance !
					e.Cancel = true;
					proc.select(proc._brw.Master.Session.Controller);
				} 
				else {
					_brw.DocumentComplete += _brw_DocumentComplete;
					_brw.DocumentTitleChanged += _brw_DocumentTitleChanged;
					_brw.ProgressChanged += _brw_ProgressChanged;
					_brw.NavigateComplete2 += _brw_NavigateComplete2;
					e.Cancel = false;
				}
			}
		}

		private void _brw_DocumentComplete(object sender, DocumentCompleteEventArgs e) {
			bool hasChanged = false;
			// Only completion of the stored address updates title and icon; completions for other
			// addresses, such as frames, change nothing.
			if (BWSysUtils.equalsIgnoreCase( e.Url, _uri)) {
				if (!string.IsNullOrEmpty(_brw.DocumentTitle)) {
					if (!_args.ContainsKey(EVT_PARAM_DISP_NAME) || !_args[EVT_PARAM_DISP_NAME].Equals(_brw.DocumentTitle)) {
						_args[EVT_PARAM_DISP_NAME] = _brw.DocumentTitle;
						hasChanged = true;
					}
				}
				// update icon
				foreach (HtmlElement el in _brw.Document.GetElementsByTagName("link")) {
					if (BWSysUtils.equalsIgnoreCase("shortcut icon", el.GetAttribute("rel"))) {
						string href = el.GetAttribute("href");
						Uri relUri = new Uri(_brw.Url, href);
						_args[EVT_PARAM_ICON_SRC] = relUri.ToString();
						hasChanged = true;
						break;
					}
				}
				if (hasChanged) _cc.View.UIController.triggerEvent(EVT_PROCESS_UPDATED, _args);
				_brw.Document.Click += new HtmlElementEventHandler(Document_Click);
			}
		}

		private void _brw_NavigateComplete2(object sender, NavigateComplete2EventArgs e) {
			// Registration, handle assignment and the created event happen once per address, as in
			// _brw_Navigated.
			if (BWSysUtils.equalsIgnoreCase(e.Url, _uri)) {
				// Registration and the created event happen once per address even if the page is
				// navigated again.
				if (!PrcDict.ContainsKey(_uri)) {
					PrcDict.Add(_uri, this);
					initInstance();
					_cc.View.UIController.triggerEvent(EVT_PROCESS_CREATED, _args);
					_ses.postCmd( EVT_CLP_CREATED, new object[] {ProcessHandle});
				}
			}
		}

		private void _brw_Navigated(object sender, WebBrowserNavigatedEventArgs e) {
			// Registration waits until the stored address itself has been reached; initInstance
			// runs before the events so _args already holds the handle and names they report.
			if ( BWSysUtils.equalsIgnoreCase(e.Url.AbsoluteUri, _uri)) {
				if (!PrcDict.ContainsKey(_uri)) {
					PrcDict.Add(_uri, this);
					initInstance();
					_cc.View.UIController.triggerEvent(EVT_PROCESS_CREATED, _args);
					_ses.postCmd( EVT_CLP_CREATED, new object[] {ProcessHandle});
				}
			}
		}

		private void _brw_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
			// Counts only completions whose URL equals the top document's URL.
			if (((WebBrowser)sender).Document.Url.Equals(e.Url))
				iframe_counter++;
			// With no frames the first such completion makes the count 1 and clears isLazyMan;
			// with two frames two such completions are needed.
			if (((WebBrowser)sender).Document.Window.Frames.Count <= iframe_counter) {
				isLazyMan = false;
			}
			bool hasChanged = false;
			if ( BWSysUtils.equalsIgnoreCase(e.Url.AbsoluteUri, _uri)) {
				if (!string.IsNullOrEmpty(_brw.DocumentTitle)) {
					if (!_args.ContainsKey(EVT_PARAM_DISP_NAME) || !_args[EVT_PARAM_DISP_NAME].Equals(_brw.DocumentTitle)) {
						_args[EVT_PARAM_DISP_NAME] = _brw.DocumentTitle;
						hasChanged = true;
					}
				}
				// update icon
				foreach (HtmlElement el in _brw.Document.GetElementsByTagName("link")) {
					if (BWSysUtils.equalsIgnoreCase("shortcut icon", el.GetAttribute("rel"))) {
						string href = el.GetAttribute("href");
						Uri relUri = new Uri(_brw.Url, href);
						_args[EVT_PARAM_ICON_SRC] = relUri.ToString();
						hasChanged = true;
						break;
					}
				}
				if (hasChanged) _cc.View.UIController.triggerEvent(EVT_PROCESS_UPDATED, _args);
				_brw.Document.Click += new HtmlElementEventHandler(Document_Click);
			}
		}

		private void Document_Click(object sender, HtmlElementEventArgs e) {
			HtmlElement el = _brw.Document.ActiveElement;
		}
		
		public override void activate( BWController c) {
			// When this browser is already the view's only control nothing changes; otherwise the
			// view is cleared and the browser added.
			if ((c.View.Controls.Count != 1) || (c.View.Controls[0] != _brw)) {
				c.View.Controls.Clear();
				if (_brw.Url == null) {	// happens after logoff e.g.
					_brw.DocumentText = "<html><body>Abgemeldet</body></html>";
				}
				c.View.Controls.Add( _brw);
			}
		}
		
		override public void finished( BWController c ) {
			// Frees the address so a later window with the same address creates a new process.
			PrcDict.Remove( _uri);
		}
	}
}
