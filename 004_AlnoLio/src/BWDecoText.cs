using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	public abstract class BWDecoText : BWDeco
	{
		[XmlIgnore] public string _text;
		[XmlIgnore] public XmlElement _content;
		[XmlIgnore] public Font _fnt;
		[XmlIgnore] public Brush _brush;
		[XmlIgnore] public StringFormat _fmt;
		[XmlIgnore] public Control _ctrlTarget;
	}
}
