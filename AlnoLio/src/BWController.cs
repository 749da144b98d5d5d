using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BWXmlRpcClient;

namespace AlnoLio
{
	/// <summary>
	/// The application's root: it holds the sessions (the main one, the current one, trusted and
	/// slave sessions beside them), the view with its dialogs, and the UI that it tells about them;
	/// it logs in and out.
	/// </summary>
	public class BWController
	{
		/// <summary>
		/// Application-wide values by key; a key that is not there reads as null.
		/// </summary>
		public class GlobalDict : Dictionary<string, object>
		{
			public new object this[string key]
			{
				get { object v; return TryGetValue(key, out v) ? v : null; }
				set { base[key] = value; }
			}
		}

		public static GlobalDict _globalDict = new GlobalDict();

		private readonly List<BWSession> _sessions = new List<BWSession>();

		public BWControllerUIIfc UIController { get; protected set; }
		public BWControllerView View { get; protected set; }
		public BWSession MainSession { get; protected set; }
		public BWSession CurrentSession { get; protected set; }
		public DialogContainer DlgContainer { get; protected set; }
		public List<BWSession> Sessions { get { return _sessions; } }

		/// <summary>
		/// Registers the controller as MainController; RobotMode starts empty (no recording or
		/// playback), and on the UI thread its synchronization context becomes UITheadContext.
		/// </summary>
		public BWController(BWControllerUIIfc ui, BWControllerView view)
		{
			UIController = ui ?? new UIAdapter();
			View = view ?? new BWControllerView();
			View.UIController = UIController;
			View.Controller = this;
			DlgContainer = new DialogContainer();
			_globalDict["MainController"] = this;
			if (!_globalDict.ContainsKey("RobotMode")) _globalDict["RobotMode"] = string.Empty;
			if (SynchronizationContext.Current is WindowsFormsSynchronizationContext)
				_globalDict["UITheadContext"] = SynchronizationContext.Current;
		}

		public BWSession getSessionByGlobalID(int gsid)
		{
			lock (_sessions) return _sessions.Find(s => s.GlobalID == gsid);
		}

		public BWSession getSessionByUri(string uri)
		{
			lock (_sessions) return _sessions.Find(s => s.Connected && string.Equals(s.Uri, uri, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// A session that dies (the server ended it or no longer knows it) is finalized, so that
		/// logout passes it by.
		/// </summary>
		public void addSession(BWSession s)
		{
			lock (_sessions)
			{
				if (_sessions.Contains(s)) return;
				_sessions.Add(s);
			}
			s.OnSessionDied += delegate { s.finalize(0); };
		}

		public bool selectSession(BWSession s)
		{
			if (s == null || getSessionByGlobalID(s.GlobalID) == null) return false;
			CurrentSession = s;
			BWLog.sessionChange(s);
			return true;
		}

		/// <summary>
		/// Logs in: after the connection set-up (connect: the real server and the session cookie)
		/// the session is made (BWSession.create) with the token that its trusted sessions log in
		/// with, and the UI told of the connection, or of the error; a proxy that asks for
		/// credentials gets the stored ones or those of the proxy dialog (BWAuth), and the login is
		/// tried again. Then the back channel that the session asked for opens and the inactivity
		/// watchdog starts, with the idle time of the Subsys setting system/inactivity (seconds; 0
		/// keeps the watchdog's own). Null when the login failed.
		/// </summary>
		public BWSession login(string uri, string user, string passwd, int lang, string clientSpec, string token)
		{
			BWError.Code err = BWError.Code.Success;
			BWSession s = null;
			try
			{
				string cookie;
				uri = connect(uri, out cookie);
				do s = BWSession.create(this, uri, user, passwd, token, lang, clientSpec ?? string.Empty, null,
					null, null, ref err, 0, -1, cookie);
				while (s == null && err == BWError.Code.AUTH_CANCEL && BWAuth.handleProxyAuthXcpt(null));
			}
			catch (UriFormatException)
			{
				err = BWError.Code.MALFORMED_URI;
			}
			if (s == null)
			{
				UIController.handleLoginError(err == BWError.Code.Success ? BWError.Code.LOGIN_FAILED : err);
				return null;
			}
			s._securityToken = token;
			addSession(s);
			if (MainSession == null) MainSession = s;
			selectSession(s);
			UIController.setConnected(s.Uri);
			UIController.showConnectionInfo(s.Uri, s.SessionID);
			openChannel(s);
			BWActivityWatchdog.Default.start(this, BWSubsys.Default.getValue<int>(0, "system", "inactivity"));
			return s;
		}

		/// <summary>
		/// The connection set-up before a login. A load balancer at the address names the real
		/// server (WinInet.getRealServer), which the login goes to; the client announces itself
		/// there with its tag and version (getConnectionInfo). The session cookie is the Com
		/// config's xmlrpc/sessioncookie; else, with xmlrpc/cookieinit balancer or appserver, the
		/// one that the balancer or the server puts into the browser's cookie store; else the one
		/// that the server set in its answer to the announcement, which then goes into that store
		/// for the browser too.
		/// </summary>
		private string connect(string uri, out string cookie)
		{
			string real = WinInet.getRealServer(uri);
			string target = string.IsNullOrEmpty(real) ? uri : real;
			Dictionary<string, string> info = WinInet.getConnectionInfo(target.TrimEnd('/'), BWSubsys.CustomID, BWRuntime.AppVersion);
			cookie = BWConfig.Com.getValue(string.Empty, "xmlrpc", "sessioncookie");
			string init = BWConfig.Com.getValue(string.Empty, "xmlrpc", "cookieinit");
			if (cookie.Length == 0 && (init == "balancer" || init == "appserver")) cookie = browserCookie(init == "balancer" ? uri : target, init == "balancer");
			if (string.IsNullOrEmpty(cookie) && info.TryGetValue("Set-Cookie", out cookie))
			{
				try { WinInet.initSessionCookieFromBalancer(target, cookie); }
				catch (Exception x) { BWLog.warning("session cookie not put into the browser's cookie store", x); }
			}
			return target;
		}

		/// <summary>
		/// The session cookie that the balancer (on init?getRealServer=true) or the app server (on
		/// init?requestSessionCookie=true) puts into the browser's cookie store, read once the
		/// hidden browser has loaded that page; null when it has not within 10 s.
		/// </summary>
		private string browserCookie(string uri, bool balancer)
		{
			string cookie = null;
			ManualResetEvent got = new ManualResetEvent(false);
			CookieInvoker ci = c => { cookie = c; got.Set(); };
			BWSysUtils.uiOp(View, delegate
			{
				try
				{
					if (balancer) WinInet.initSessionCookieByBalancer(uri, ci);
					else WinInet.initSessionCookieByAppServer(uri, ci);
				}
				catch (Exception x) { BWLog.warning("session cookie not asked for", x); }
			}, 5000);
			if (!got.WaitOne(10000)) BWLog.warning("no session cookie from the browser's cookie store");
			return cookie;
		}

		/// <summary>
		/// A trusted session beside the given one (the main session when none is given): logged in
		/// to the address with that session's security token; its back channel opens.
		/// </summary>
		public BWSession loginTrusted(string uri, BWSession master = null)
		{
			master = master ?? MainSession;
			if (master == null) return null;
			BWError.Code err = BWError.Code.Success;
			BWSession s = master.createTrusted(this, uri, master.getResourceParam("clispec", string.Empty), null, null, null, ref err, 0, -1);
			if (s == null)
			{
				UIController.handleLoginError(err);
				return null;
			}
			s._securityToken = master._securityToken;
			addSession(s);
			openChannel(s);
			return s;
		}

		/// <summary>
		/// The back channel of the kind and compression that the login asked for (BChannelType and
		/// BChannelCompression of the client arguments; the first of a repeated one counts). The
		/// comet stream reads comet/&lt;sid&gt; of the server, the path that the websocket takes too.
		/// When the server closes it because it has ended the session (COMM_LOST), the channel stops
		/// and the session dies.
		/// </summary>
		private void openChannel(BWSession s)
		{
			string spec = s.getResourceParam("clispec", string.Empty);
			Match t = Regex.Match(spec, "[?&]BChannelType=([^&]*)");
			Match c = Regex.Match(spec, "[?&]BChannelCompression=([^&]*)");
			BWChannelType ct = BWSysUtils.parseEnum(t.Success ? t.Groups[1].Value : null, BWChannelType.longpoll);
			BWCompression.Mode cm = BWSysUtils.parseEnum(c.Success ? c.Groups[1].Value : null, BWCompression.Mode.gzip);
			s.openCometChannel(ct == BWChannelType.stream ? "comet/" + s.SessionID : s.Uri, ct, cm, -1);
			IBWChannel ch = s.CometChannel;
			if (ch != null) ch.setCallbacks(null, null, reason =>
			{
				if (reason != COMM_LOST || !s.Connected || s.RequestLogout != BWSession.LogoutState.Unknown) return;
				ch.cancel();
				s.propagateDeath();
			});
		}

		/// <summary>
		/// The fault with which the server answers the back channel of a session it has ended.
		/// </summary>
		public const int COMM_LOST = -771;

		/// <summary>
		/// Logs every session out: requestLogout with the reason, then bws.logout once the request
		/// has been answered, then finalize, which stops the queue and the back channel. The dialogs
		/// close and the UI is told.
		/// </summary>
		public void logout(BWSession.LogoutState reason)
		{
			BWActivityWatchdog.Default.stop();
			BWSession[] all;
			lock (_sessions) all = _sessions.ToArray();
			foreach (BWSession s in all)
			{
				if (!s.Connected) continue;
				s.requestLogout(reason, null);
				DateTime end = DateTime.Now.AddSeconds(10);
				do Thread.Sleep(50); while (s.IsComActive && DateTime.Now < end);
				try { s.logout(false); }
				catch (BWCom1Exception x) { BWLog.warning("logout failed", x); }
				s.shutdownExtension();
				s.finalize(0);
			}
			lock (_sessions) _sessions.Clear();
			MainSession = null;
			CurrentSession = null;
			BWSysUtils.uiOp(View, delegate { DlgContainer.closeDialogs(); }, 5000);
			UIController.loggedOut();
		}

		public void exit()
		{
			if (MainSession != null) logout(BWSession.LogoutState.UserClose);
			BWSysUtils.exitSystem();
		}
	}
}
