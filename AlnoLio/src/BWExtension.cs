using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace AlnoLio
{
	/// <summary>
	/// The session's target for &lt;extcmd name= [type=]&gt;: the update service's commands
	/// (BWUpdateServiceProxy.cmd_&lt;name&gt;(session, cmd, args)) and the extcmd_&lt;name&gt;(cmd, args) of
	/// the plug-ins. Plug-ins are the BWPluginBase classes that pluginits/pluginit[@type] of the
	/// Subsys config names, found in the assemblies of extensions/plugins.
	/// </summary>
	public class BWExtension
	{
		protected BWSession _session;
		private readonly List<BWPluginBase> _plugins = new List<BWPluginBase>();
		private bool _loaded;

		public BWExtension(BWSession s) { _session = s; }

		private void loadPlugins()
		{
			if (_loaded) return;
			_loaded = true;
			foreach (XmlNode n in XMLUtils.selectNodes(BWSubsys.Default.DocElement, "pluginits", "pluginit"))
			{
				string tn = XMLUtils.getAttrVal(n, "type", null);
				Type t = tn != null ? findType(tn) : null;
				if (t == null || !typeof(BWPluginBase).IsAssignableFrom(t))
				{
					BWLog.warning("plug-in not found: " + tn);
					continue;
				}
				BWPluginBase p = (BWPluginBase)Activator.CreateInstance(t);
				p._session = _session;
				_plugins.Add(p);
			}
		}

		private static Type findType(string name)
		{
			Type t = Type.GetType(name, false);
			if (t != null) return t;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				t = a.GetType(name, false);
				if (t != null) return t;
			}
			// The configured path has Windows separators; this folder must be found elsewhere too.
			string dir = BWCtrlTypeRegistry.getCallingPath(BWCtrlTypeRegistry.PLG_EXT);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir, "*.dll", SearchOption.AllDirectories))
			{
				try
				{
					t = Assembly.LoadFrom(f).GetType(name, false);
					if (t != null) return t;
				}
				catch (Exception x) { BWLog.warning("plug-in assembly not loaded: " + f, x); }
			}
			return null;
		}

		public void processCmd(XmlNode n)
		{
			string name = XMLUtils.getAttrVal(n, "name", null);
			string type = XMLUtils.getAttrVal(n, "type", null);
			if (string.IsNullOrEmpty(name)) return;
			if (type == null)
			{
				MethodInfo um = typeof(BWUpdateServiceProxy).GetMethod("cmd_" + name, new Type[] { typeof(BWSession), typeof(XmlNode), typeof(XmlNodeList) });
				if (um != null)
				{
					um.Invoke(BWUpdateServiceProxy.Default, new object[] { _session, n, n.ChildNodes });
					return;
				}
			}
			loadPlugins();
			bool handled = false;
			foreach (BWPluginBase p in _plugins.ToArray())
			{
				if (type != null && p.GetType().FullName != type) continue;
				MethodInfo m = p.GetType().GetMethod("extcmd_" + name, new Type[] { typeof(XmlNode), typeof(XmlNodeList) });
				if (m == null) continue;
				m.Invoke(p, new object[] { n, n.ChildNodes });
				handled = true;
			}
			if (!handled) BWLog.warning("no plug-in handles extcmd " + name);
		}

		/// <summary>
		/// Shuts the plug-ins down; false, with the name of the first that refuses, when one does.
		/// </summary>
		public bool shutDown(out string s)
		{
			s = null;
			foreach (BWPluginBase p in _plugins.ToArray())
			{
				if (!p.shutdown())
				{
					s = p.GetType().Name;
					return false;
				}
				p.Dispose();
				_plugins.Remove(p);
			}
			return true;
		}
	}
}
