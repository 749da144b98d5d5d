using System;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// COM-visible so that page scripts can call it; every public member of this class can be
	/// reached from the page.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
	public class ScriptObj : IDisposable

	{
		private BWBrowser _browser;

		public ScriptObj(BWBrowser b)
		{
			_browser = b;
		}

		public void requestDOM(string method, string fragment, string jopts)
		{
			// Without a fragment, the id of the page's focused element is sent; any failure
			// reading it sends "undefined" instead.
			if (fragment == null)
			{
				try
				{
					var el = (_browser._ctrl as WebBrowser).Document.ActiveElement;
					fragment = el.Id;
				}
				catch (Exception)
				{
					fragment = "undefined";
				}
			}
			BWMethod bwm = new BWMethod();
			// A null or empty method name falls back to "requestDOM", which is how bwLoad sends
			// its request.
			bwm.Name = String.IsNullOrEmpty(method) ? "requestDOM" : method;
			bwm.addArgs(_browser.getPID(), _browser.Id, fragment, jopts);
			_browser.processMethod(bwm);
		}
		/** enable to trace  all DOM activity */
		private void logDom(String msg)
		{
		}
		//  browser scripts call this to indicate the the current page is fully loaded
		public void nextDOM()
		{
			_browser.nextDOM();
		}

		/** used by JavaScript functions to send commands to server
			 */
		public void postCommand(string cmd)
		{
			processCommand(cmd);
		}
		public Object processCommand(string cmd)
		{
			//called by browser scripts
			return processCommand(cmd, true);
		}
		public Object processCommand(string cmd, bool blocking)
		{
			// During automatic client play, script commands are dropped and false is returned.
			if (BWSysUtils.isAutoClientPlay()) return false; //play

			//called by browser scripts
			WebBrowser webb = _browser._ctrl as WebBrowser;
			var el = webb.Document != null ? webb.Document.ActiveElement : null;
			// With no focused element (or no document, where the browser has no engine), the
			// parsed method receives null as its element argument.
			var myEl = el != null ? el.DomElement : null;

			var args = new object[] { myEl, webb, _browser };
			BWMethod method = BWMethod.parse(cmd, args);
			EventType type = method.Type;
			switch (type)
			{
				case EventType.cjscript:
					// JavaScript methods attached to a server module
					//  are differentiated from regular qjs methods by a "c" prefix   
					return _browser.Session.EventProcessor.processScriptFunc(_browser, method.Name, method.ArgsArray);
				default:
					return _browser.processMethod(method, blocking);

			}
		}

		public void bwLoad(String fragment, String options)
		{
			requestDOM(string.Empty, fragment, options);
		}

		public void setWait()
		{
			logDom("Browser.scriptObj setWait()");
			_browser.SyncJS = true;
		}

		public void releaseWait()
		{
			logDom("Browser.scriptObj releaseWait()");
			_browser.SyncJS = false;
		}

		/** used by JavaScript functions to log debug information in server console.
		Browsers cannot write to the server console log directly because they're not running as a trusted signed
		application
		 */
		public void debugLog(string msg)
		{
			BWLog.dbg(msg);
		}

		/** used by JavaScript functions to log error debug information in server console.
		Browsers cannot write to the server console log directly because they're not running as a trusted signed
		application
		 */
		public void errorLog(string msg)
		{
			BWLog.error(msg, null);
		}

		public void Dispose()
		{
			// Drops the browser reference, so scripts must not call in after disposal.
			_browser = null;
		}

	}//class ScriptObj

}
