/*
 * Base class for plugins: it loads event definitions from a command's "events" child, reads named
 * parameters from the subsystem configuration, and turns notify calls into methods dispatched
 * through the session's event processor. Dispose does nothing here, and extcmd_dispose lets a
 * command trigger it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace AlnoLio {
	public class BWPluginBase : IDisposable {
		protected Dictionary<string, string> _vDict = new Dictionary<string, string>();

		/// <summary>
		/// event definitions from the event collection section
		/// </summary>
		protected BWEventCollection _events = null;
		protected internal BWSession _session;

		protected void initEvents(XmlNode cmd) {
			XmlNode evtColl = XMLUtils.selectNode(cmd, "events");

			if (evtColl != null) _events = BWSysUtils.deserialize<BWEventCollection>(evtColl.OuterXml);
		}

		public void extcmd_dispose(XmlNode n, XmlNodeList args)
		{
			this.Dispose();
		}

		/// <summary>
		/// Finds the pluginit whose type attribute equals the runtime type's full name, then its
		/// param with the given name; any exception along the way returns def.
		/// </summary>
		protected string getConfigParam(string name, string def)
		{
			try {
				XmlNode cfgNode = XMLUtils.selectAttrNode(BWSubsys.Default.DocElement, @"type", this.GetType().ToString(), "pluginits", "pluginit");
                cfgNode = XMLUtils.selectAttrNode(cfgNode, "name", name, "param");
				return XMLUtils.getAttrVal(cfgNode, "value", def);
			}
			catch( Exception ) {
				return def;
			}
		}

		/// <summary>
		/// Each entry is split on ';': "id;42" maps id to 42, and text after a second ';' is
		/// dropped. A duplicate key or an entry without ';' throws.
		/// </summary>
		private void initArgDict(string[] kvPairs)
		{
			_vDict.Clear();
			if (kvPairs != null)
			{
				foreach (string s in kvPairs)
				{
					string[] kv = s.Split(';');
					_vDict.Add(kv[0], kv[1]);
				}
			}
		}

		/// <summary>
		/// Returns false when no event has that name or no session is set; otherwise the event's
		/// Sync decides whether dispatch blocks.
		/// </summary>
		protected bool notify(string evtName, object vpSrc, params string[] kvPairs)
		{
			BWEvent e = BWEventCollection.getEvent(_events, evtName);
			if (e != null)
			{
				initArgDict(kvPairs);

				if (_session != null)
				{
					BWMethod mhi = BWMethod.parseExt(e.Method, _vDict, new object[] { vpSrc });

					_session.EventProcessor.processMethod(BWEventSerializer.Default, mhi, e.Sync == EventSync.blocking, null);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Allows several source objects and appends extraData as extra arguments; unlike the
		/// overload above, _session is not checked.
		/// </summary>
		protected bool notify(string evtName, object[] vpSrc, string[] kvPairs, object[] extraData)
		{
			BWEvent e = BWEventCollection.getEvent(_events, evtName);
			
			if (e != null)
			{
				initArgDict(kvPairs);
				
				BWMethod mhi = BWMethod.parseExt(e.Method, _vDict, vpSrc);
				
				if( extraData != null )
					mhi.addArgs(extraData);
				
				_session.EventProcessor.processMethod(BWEventSerializer.Default, mhi, e.Sync == EventSync.blocking, null);

				return true;
			}

			return false;
		}

		/// <summary>
		/// dispose up
		/// </summary>
		public virtual void Dispose()
		{
			
		}

		public virtual bool shutdown() { return true; }
	}
}
