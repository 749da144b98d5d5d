/*
 * Draws an ellipse inscribed in the paint rectangle, filling it only when a brush is set.
 */
using System.Xml.Serialization;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
	[XmlType( Namespace = BWXmlNamespace.EXTENDED_HTML )]
	public class BWCircle : BWOpaqueDeco
	{
		public override void paint( Graphics g, Rectangle r )
		{
			if( _brush != null )
				g.FillEllipse( _brush, r );
			g.DrawEllipse( _pen, r );
			// The base painting runs after the ellipse, so it draws on top.
			base.paint( g, r );
		}
	}
}
