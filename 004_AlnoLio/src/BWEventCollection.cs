using System;
using System.Xml.Serialization;

namespace AlnoLio
{
	[XmlRoot("events", Namespace = BWXmlNamespace.EXTENDED_HTML)]
	[XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML)]
	public class BWEventCollection
	{
		[XmlElement("event", Namespace = BWXmlNamespace.EXTENDED_HTML)]
		public BWEvent[] events;

		public BWEvent getEvent(string name) { throw new NotImplementedException(); }
		public static BWEvent getEvent(BWEventCollection col, string name) { throw new NotImplementedException(); }
		public void deferSysEvents(BWCtrl bc, string[] sysEvtNames) { throw new NotImplementedException(); }
		public void resumeSysEvents(BWCtrl bc, string[] sysEvtNames) { throw new NotImplementedException(); }
		public void dispose() { throw new NotImplementedException(); }
	}
}
