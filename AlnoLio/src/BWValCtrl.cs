/*
 * Until a control exists, the value is kept in _value. After that, Value reads and writes the
 * control's Text directly, and initElement copies a pending value and tab index into the new
 * control.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// A widget whose value is its text (button, editor, label, check box).
	/// </summary>
	public abstract class BWValCtrl : BWBorderCtrl
	{
		/// <summary>
		/// -1 means no tab index was given, so initElement leaves the control's own TabIndex.
		/// </summary>
		[XmlAttribute("tabindex", DataType = "int"), DefaultValue(-1)] public int _tabindex = -1;

		private string _value;

		[XmlAttribute("value")]
		public string Value
		{
			get { return _ctrl != null ? _ctrl.Text : _value; }
			set
			{
				_value = value;
				// A null value is shown as empty text, while _value stays null.
				if (_ctrl != null) _ctrl.Text = value ?? string.Empty;
			}
		}

		[XmlIgnore] public bool RoLocked { get; set; }

		public override void initElement(Control c)
		{
			if (_value != null) c.Text = _value;
			if (_tabindex > -1) c.TabIndex = _tabindex;
			base.initElement(c);
		}

		public override void setRawContent(XmlNode nCont)
		{
			Value = XMLUtils.renormalizeXMLText(nCont.InnerText.Trim());
		}
	}
}
