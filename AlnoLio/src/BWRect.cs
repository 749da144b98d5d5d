/*
 * Rectangle decoration: fills the bounds when a brush exists, then draws the outline so the border
 * lies on top of the fill.
 */
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.ComponentModel;

namespace AlnoLio
{
	[Editor( "AlnoLio.Design.BWRectUIEditor, AlnoLio.Design", typeof( System.Drawing.Design.UITypeEditor ) )]
	public class BWRect : BWOpaqueDeco
	{
		public override void paint( Graphics g, Rectangle r)
		{
			if( _brush != null )
				g.FillRectangle( _brush, r );
			g.DrawRectangle( _pen, r );
			base.paint( g, r );
		}
	}
}
