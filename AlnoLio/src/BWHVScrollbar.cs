/*
 * Two scrollbars with a fixed direction: each constructor sets the inherited direction field,
 * Direction is overridden to a constant, and SDirection returns null so the serializer writes no
 * direction attribute.
 */
using System.Windows.Forms;
using System.Windows.Automation;
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWHScrollbar : BWScrollbar
	{
		public BWHScrollbar()
			: base()
		{
			// This is set before any control exists, so getCtrlType picks the matching WinForms
			// bar.
			_sDir = ScrollDir.horizontal;
		}

		[XmlIgnore]
		[System.ComponentModel.Browsable(false)]
		public override string SDirection{get{return null;}}
		[XmlIgnore]
		[System.ComponentModel.Browsable(false)]
		public override ScrollDir Direction{get{return ScrollDir.horizontal;}}
	}

	public class BWVScrollbar : BWScrollbar
	{
		public BWVScrollbar()
			: base()
		{
			_sDir = ScrollDir.vertical;
		}

		[XmlIgnore]
		[System.ComponentModel.Browsable(false)]
		public override string SDirection{get{return null;}}
		[XmlIgnore]
		[System.ComponentModel.Browsable(false)]
		public override ScrollDir Direction{get{return ScrollDir.vertical;}}
	}

}
