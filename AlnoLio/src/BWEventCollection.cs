using System;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// The &lt;events&gt; of a widget or plug-in.
	/// </summary>
	[XmlRoot("events", Namespace = BWXmlNamespace.EXTENDED_HTML)]
	[XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML)]
	public class BWEventCollection
	{
		[XmlElement("event", Namespace = BWXmlNamespace.EXTENDED_HTML)]
		public BWEvent[] events;

		public BWEvent getEvent(string name) { return getEvent(this, name); }

		public static BWEvent getEvent(BWEventCollection col, string name)
		{
			if (col == null || col.events == null) return null;
			return Array.Find(col.events, e => e != null && e.hasBWName(name));
		}

		/// <summary>
		/// Detaches the WinForms handlers of the events hooked to the given system events ("*" for
		/// all) until resumeSysEvents attaches them again.
		/// </summary>
		public void deferSysEvents(BWCtrl bc, string[] sysEvtNames) { defer(sysEvtNames, true); }

		public void resumeSysEvents(BWCtrl bc, string[] sysEvtNames) { defer(sysEvtNames, false); }

		private void defer(string[] names, bool on)
		{
			if (events == null) return;
			foreach (BWEvent e in events)
			{
				if (e != null && (names == null || Array.Exists(names, n => n == "*" || BWSysUtils.equalsIgnoreCase(n, e._sysName))))
					e.defer(on);
			}
		}

		public void dispose()
		{
			if (events == null) return;
			foreach (BWEvent e in events)
			{
				if (e != null) e.dispose();
			}
		}
	}
}
