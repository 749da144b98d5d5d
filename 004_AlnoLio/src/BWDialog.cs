using System;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWDialog : BWCompound
	{
		[XmlIgnore] public XmlNode _dom;
		[XmlIgnore] public int _prcRefCount;
		[XmlIgnore] public WeakReference _updateDeferredFocus;
		[XmlIgnore] public WeakReference _focusRequest;
		[XmlIgnore] public bool modal;

		public void activate() { throw new NotImplementedException(); }
		public void close() { throw new NotImplementedException(); }
		public BWElement lookupElement(string id) { throw new NotImplementedException(); }
	}
}
