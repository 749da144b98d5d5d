using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// A text decoration: its content XML is drawn with the style's font and colour, and "for" binds
	/// it to a control, as a label's target.
	/// </summary>
	public abstract class BWDecoText : BWDeco
	{
		[XmlIgnore] public string _text;
		[XmlAnyElement("content", Namespace = BWXmlNamespace.EXTENDED_HTML)] public XmlElement _content;
		[XmlAttribute("for")] public string _target;
		[XmlIgnore] public Font _fnt;
		[XmlIgnore] public Brush _brush;
		[XmlIgnore] public StringFormat _fmt;
		[XmlIgnore] public Control _ctrlTarget;

		public override void initFrom(CreateContext ctx)
		{
			base.initFrom(ctx);
			if (_content == null) _content = new XmlDocument().CreateElement("content");
			_fnt = StyleUtils.getProperty(_style, "font", _ctrl != null ? _ctrl.Font : Control.DefaultFont);
			_brush = new SolidBrush(StyleUtils.getProperty(_style, "color", _ctrl != null ? _ctrl.ForeColor : Color.Black));
			_fmt = new StringFormat(StringFormat.GenericTypographic);
			if (_target != null && _ctrl != null) _ctrlTarget = BWSysUtils.getRelativeControl(_ctrl, _target);
			if (_tmpStyle) _style = null;
		}

		public override void dispose(bool full)
		{
			_ctrlTarget = null;
			base.dispose(full);
		}
	}
}
