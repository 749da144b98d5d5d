using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace AlnoLio
{
	[XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML)]
	public class BWEvent
	{
		public const string VALIDATE = "validate";

		[XmlAttribute("name")] public string Name;
		[XmlAttribute("method")] public string Method;
		[XmlAttribute("sync"), DefaultValue(EventSync.queued)] public EventSync Sync = EventSync.queued;
		[XmlAttribute("timeout"), DefaultValue(-1)] public int Timeout = -1;
		[XmlIgnore] public string _sysName;

		public BWEvent() { }
		public BWEvent(string name) { Name = name; }
		public BWEvent(Enum name) : this(name.ToString()) { }
		public BWEvent(Enum name, string sysName) : this(name.ToString()) { _sysName = sysName; }
		public BWEvent(Enum name, string sysName, EventSync sync) : this(name, sysName) { Sync = sync; }

		[XmlIgnore] public string MethodName { get { throw new NotImplementedException(); } }

		public bool addHandler(object target, string sysName, Delegate h) { throw new NotImplementedException(); }
		public bool addHandler(object target, string sysName, EventSync sync, Delegate h) { throw new NotImplementedException(); }
		public bool hasBWName(string n) { throw new NotImplementedException(); }
		public BWMethod parse(params object[] srcs) { throw new NotImplementedException(); }
		public static void initEvents(BWEventHandlerIfc h) { throw new NotImplementedException(); }
	}
}
