using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// An event of a widget as its XML gives it (&lt;event name= method= sync= timeout=&gt;), or as a
	/// widget supports it (its name and the WinForms event that raises it). The WinForms handlers
	/// that it attaches are kept, so that they can be deferred and removed.
	/// </summary>
	[XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML)]
	public class BWEvent
	{
		public const string VALIDATE = "validate";

		[XmlAttribute("name")] public string Name;
		[XmlAttribute("method")] public string Method;
		[XmlAttribute("timeout"), DefaultValue(-1)] public int Timeout = -1;
		[XmlIgnore] public string _sysName;

		private EventSync _sync = EventSync.queued;
		private bool _syncSet;

		private class Hook
		{
			public object target;
			public EventInfo info;
			public Delegate handler;
			public bool attached;
		}

		private List<Hook> _hooks = new List<Hook>();

		public BWEvent() { }
		public BWEvent(string name) { Name = name; }
		public BWEvent(Enum name) : this(name.ToString()) { }
		public BWEvent(Enum name, string sysName) : this(name.ToString()) { _sysName = sysName; }
		public BWEvent(Enum name, string sysName, EventSync sync) : this(name, sysName) { Sync = sync; }

		[XmlAttribute("sync"), DefaultValue(EventSync.queued)]
		public EventSync Sync { get { return _sync; } set { _sync = value; _syncSet = true; } }

		/// <summary>
		/// The method's name without scheme, host and arguments.
		/// </summary>
		[XmlIgnore] public string MethodName { get { return Method != null ? BWMethod.parse(Method).Name : null; } }

		/// <summary>
		/// A widget's default applies only where the XML set no sync of its own.
		/// </summary>
		internal void setDefaultSync(EventSync sync)
		{
			if (!_syncSet) _sync = sync;
		}

		public bool addHandler(object target, string sysName, Delegate h)
		{
			object t = target is BWElement ? ((BWElement)target)._ctrl : target;
			if (t == null || sysName == null || h == null) return false;
			EventInfo ei = t.GetType().GetEvent(sysName);
			if (ei == null)
			{
				BWLog.warning("unknown system event " + sysName + " on " + t.GetType().Name);
				return false;
			}
			Delegate d = h.GetType() == ei.EventHandlerType ? h : Delegate.CreateDelegate(ei.EventHandlerType, h.Target, h.Method);
			if (_sysName == null) _sysName = sysName;
			ei.AddEventHandler(t, d);
			_hooks.Add(new Hook { target = t, info = ei, handler = d, attached = true });
			return true;
		}

		public bool addHandler(object target, string sysName, EventSync sync, Delegate h)
		{
			setDefaultSync(sync);
			return addHandler(target, sysName, h);
		}

		public bool hasBWName(string n) { return BWSysUtils.equalsIgnoreCase(Name, n); }

		/// <summary>
		/// The event's method, its "@name" arguments taken from the sources' properties, and those
		/// still open from the values of the dialog's elements with that id.
		/// </summary>
		public BWMethod parse(params object[] srcs)
		{
			BWMethod m = BWMethod.parse(Method ?? string.Empty, srcs);
			if (m.Timeout < 0) m.Timeout = Timeout;
			BWElement src = Array.Find(srcs, s => s is BWElement) as BWElement;
			BWDialog dlg = src == null ? null : src as BWDialog ?? src.getParentElement<BWDialog>();
			if (dlg != null)
			{
				for (int i = 0; i < m.Args.Count; i++)
				{
					string a = m.Args[i] as string;
					if (a == null || a.Length < 2 || a[0] != '@') continue;
					BWElement e = dlg.lookupElement(a.Substring(1));
					if (e != null) m.Args[i] = valueOf(e);
				}
			}
			return m;
		}

		private static object valueOf(BWElement e)
		{
			PropertyInfo pi = e.GetType().GetProperty("Value", BindingFlags.Instance | BindingFlags.Public);
			object v = pi != null ? pi.GetValue(e, null) : null;
			return v ?? (e._ctrl != null ? e._ctrl.Text : string.Empty);
		}

		/// <summary>
		/// Hooks the events of a toolbar item or menu that supplies its own handlers.
		/// </summary>
		public static void initEvents(BWEventHandlerIfc h)
		{
			BWEvent[] evts = h.getEvents();
			if (evts == null) return;
			foreach (BWEvent e in evts)
			{
				Delegate d = null;
				string sysName = null;
				if (e != null && h.getEventHandler(e, ref d, ref sysName)) e.addHandler(h.getEventTarget(), sysName, d);
			}
		}

		internal void defer(bool on)
		{
			foreach (Hook k in _hooks)
			{
				if (on && k.attached) k.info.RemoveEventHandler(k.target, k.handler);
				else if (!on && !k.attached) k.info.AddEventHandler(k.target, k.handler);
				k.attached = !on;
			}
		}

		internal void dispose()
		{
			defer(true);
			_hooks.Clear();
		}
	}
}
