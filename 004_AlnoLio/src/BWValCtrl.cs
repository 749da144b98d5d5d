using System;
using System.Xml.Serialization;

namespace AlnoLio
{
	public abstract class BWValCtrl : BWBorderCtrl
	{
		[XmlIgnore] public int _tabindex = -1;

		[XmlIgnore] public string Value { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		[XmlIgnore] public bool RoLocked { get; set; }
	}
}
