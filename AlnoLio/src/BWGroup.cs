/*
 * Draws a themed group box frame over the paint rectangle, with the title as its caption in the
 * style's font and color.
 */
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace AlnoLio
{
	[XmlType( Namespace = BWXmlNamespace.EXTENDED_HTML )]
	public class BWGroup : BWDeco
	{
		[XmlAttribute]
		public string title;

		public override void paint( Graphics g, Rectangle r )
		{
            // Font and color come from style, falling back to the host control's.
            Font fnt = StyleUtils.getProperty( _style, "font", _ctrl.Font );
            Color clr = StyleUtils.getProperty( _style, "color", _ctrl.ForeColor );
            // The box is always drawn in the normal state, so a disabled control does not grey it.
            GroupBoxRenderer.DrawGroupBox( g, r, title, fnt, clr, GroupBoxState.Normal );
		}

	}
}
