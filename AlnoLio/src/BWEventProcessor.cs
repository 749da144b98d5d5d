using System;
using BWXmlRpcClient;

namespace AlnoLio
{
	/// <summary>
	/// Runs the methods of a session's events: xmlrpc methods go to the server through the command
	/// queue, the other schemes to their protocol handler; a method with a host runs in a slave
	/// session on that host.
	/// </summary>
	public class BWEventProcessor
	{
		protected BWSession _session;

		public BWEventProcessor(BWSession s) { _session = s; }

		public object processMethod(object sender, BWMethod m, bool blocking, params object[] args)
		{
			if (m == null || string.IsNullOrEmpty(m.Name)) return false;
			object[] margs = args != null && args.Length > 0 ? args : m.ArgsArray;
			if (!string.IsNullOrEmpty(m.Host) && spawnSlaveSession(_session, m.Host, m.Name, margs)) return true;
			BWProtocolHandler h = BWProtocolHandlerFactory.getHandler(m);
			if (h is BWXmlRpcProtocolHandler)
			{
				// Plug-in events (BWEventSerializer) are sent one by one; the others merge into an
				// equal command that still waits.
				BWCmdEntry ce = new BWCmdEntry(null, sender, null, m.Name, 0, BWCmdEntry.CmdMode.User,
					sender is BWEventSerializer ? BWCmdEntry.EntryMode.serialized : BWCmdEntry.EntryMode.consolidated, margs);
				return BWCmdQueue.post(_session, ce, m.Timeout, blocking);
			}
			BWCtrl c = sender as BWCtrl;
			if (c == null && m.Type != EventType.help) return processScriptFunc(null, m.Name, margs);
			return h.process(c, m, margs);
		}

		/// <summary>
		/// Calls the script function of that name: the sender's dialog scripts first, then the
		/// session's global script. Null when no script defines it.
		/// </summary>
		public object processScriptFunc(BWCtrl c, string name, object[] args)
		{
			BWDialog d = c != null ? c.Dialog : (_session.Controller != null ? _session.Controller.DlgContainer.CurrentDialog : null);
			if (d != null)
			{
				object r;
				if (d.callScript(c, name, args, out r)) return r;
			}
			BWJScriptWrapper g = _session.GlobalScript;
			if (g != null && g.hasMethodDef(name)) return g.callMethodBySender(c, name, args);
			BWLog.warning("no script function " + name);
			return null;
		}

		/// <summary>
		/// Runs the method in a session on the given host: a trusted session beside this one, made on
		/// first use and reused after. False when there is no host, or no session could be made.
		/// </summary>
		public bool spawnSlaveSession(BWSession s, string hostUri, string method, params object[] args)
		{
			if (string.IsNullOrEmpty(hostUri) || s == null || s.Controller == null) return false;
			string uri = hostUri;
			if (!hostUri.Contains("://"))
			{
				UriBuilder ub = new UriBuilder(s.Uri);
				string[] hp = hostUri.Split(':');
				ub.Host = hp[0];
				if (hp.Length > 1) ub.Port = int.Parse(hp[1]);
				uri = ub.Uri.AbsoluteUri;
			}
			if (BWSysUtils.isSameServer(uri, s.Uri)) return false;
			BWController ctrl = s.Controller;
			BWSession slave = ctrl.getSessionByUri(uri);
			if (slave == null)
			{
				slave = ctrl.loginTrusted(uri, s);
				if (slave == null) return false;
				slave._masterSession = s;
			}
			BWCmdQueue.post(slave, BWCmdEntry.createUserCmd(null, method, args), true);
			return true;
		}

		public object process(object sender, EventType t, string target, int timeout, bool blocking, string method, params object[] args)
		{
			BWMethod m = new BWMethod();
			m.Type = t;
			m.Host = string.IsNullOrEmpty(target) ? null : target;
			m.Name = method;
			m.Timeout = timeout;
			if (args != null) m.addArgs(args);
			return processMethod(sender, m, blocking);
		}
	}
}
