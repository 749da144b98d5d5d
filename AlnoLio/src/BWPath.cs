/*
 * Shape that fills a GraphicsPath, when a brush exists, and then strokes it, using the pen and
 * brush set up by its base.
 */
using System.Xml.Serialization;
using System.Drawing;
using System.Xml;
using System.Windows.Forms;

namespace AlnoLio
{
	[XmlType( Namespace = BWXmlNamespace.EXTENDED_HTML )]
	public class BWPath : BWOpaqueDeco
	{
		[XmlAnyElement( "data" )]
		public XmlNode _data;

		private System.Drawing.Drawing2D.GraphicsPath _path;
		/// <summary>
		/// Requires initFrom to have run, since the path is created there.
		/// </summary>
		public override void paint( Graphics g, Rectangle r )
		{
			if( _brush != null )
				g.FillPath( _brush, _path );
			g.DrawPath( _pen, _path );
			base.paint( g, r );
		}

		public override void initFrom( CreateContext ctx )
		{
			base.initFrom( ctx );

			_path = new System.Drawing.Drawing2D.GraphicsPath();

			if( _tmpStyle )
				_style = null;
		}
		public override void dispose( bool full )
		{
			if( _ctrl != null )
			{
				_data = null;
				base.dispose( full );
			}
		}
	}
}
