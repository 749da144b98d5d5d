/*
 * Draws an image inside its rectangle in one of five layouts, and lets commands swap the image or
 * the layout at run time. loadImage takes the picture from the session's image cache when a
 * session exists, otherwise straight from the file path. For animated images it registers a frame
 * callback that repaints while the control is alive. initFrom loads the initial source after base
 * initialisation, adjustSize can size the decoration from the image, and paint picks a drawing
 * routine by mode, using a grayed variant when disabled.
 */
using System.Xml;
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace AlnoLio
{
	[XmlType( Namespace = BWXmlNamespace.EXTENDED_HTML )]
	public class BWImage : BWDeco
	{
        public enum PaintMode
        {
            unscaled,
            scaled,
            centered,
            cropped,
            aligned
        }

        [XmlAttribute( "src" )]
		public string _src;
        [XmlAttribute( "key" )]
        public string _key;

        private PaintMode _mode = PaintMode.centered;

        [XmlAttribute( "mode" )]
		public string Mode
        {
            get => _mode.ToString();
            // Text is handed to parseEnum with centered as the fallback.
            set => _mode = BWSysUtils.parseEnum( value, PaintMode.centered );
        }

        protected ContentAlignment _align = ContentAlignment.MiddleCenter;

        [Browsable( false )]
        [XmlAttribute( "align" )]
        public string Align
        {
            // Returning null for the default MiddleCenter leaves the attribute out when
            // serialised.
            get => _align == ContentAlignment.MiddleCenter ? null : _align.ToString();
            set => _align = BWSysUtils.parseEnum( value, ContentAlignment.MiddleCenter );
        }

        private Image _img;
		/// <summary>
		/// Size captured at load time; paint uses it for positions and draw sizes.
		/// </summary>
		private Size _imgSize;

		private bool loadImage( string key, string src )
		{
			// Key and source are stored before loading, so they change even when no image comes
			// back.
			_key = key;
			_src = src;

			_img = ( Session != null ) ? Session.ImageCache.get( _key, _src, true ) : Image.FromFile( _src );
            if( _img != null )
			{
				_imgSize = _img.Size;
				if( BWImageAnimator.canAnimate( _img ) )
				{
					BWImageAnimator.animate( _img, null, delegate( Image ic, int currentFrame, object tag )
					{
						// The callback answers true while the control exists and is not disposed,
						// and false once it is gone.
						if( _ctrl != null && !_ctrl.IsDisposed )
						{
							refresh();
							return true;
						}
						return false;
					} );
				}
			}
			return ( _img != null );
		}
		
		public override void initFrom( CreateContext ctx )
		{
			base.initFrom( ctx );

            if( _src != null )
            {
                loadImage(_key, _src );
            }
			if( _tmpStyle )
				_style = null;
		}

		public override bool adjustSize( ref Rectangle r )
		{
			if( _img != null)
			{
				// Only missing dimensions (zero or negative) are filled from the image, and a set
				// width or height is kept. False means there was no image to size from.
				if( r.Height <= 0)
					r.Height = _img.Height;
				if( r.Width <= 0)
					r.Width = _img.Width;
				return true;
			}
			return false;
		}

		public override void paint( Graphics g, Rectangle r )
		{
			if( _img != null)
			{
				switch( _mode )
				{
					case PaintMode.scaled:
						if( _enabled )
							g.DrawImage( _img, r );
						else
							BWRenderUtils.drawImage( g, _img, r, Rectangle.Empty, BWRenderUtils.DEF_DISABLED_TRANS_ATTRS );
						break;

					case PaintMode.unscaled:
						if( _enabled )
							g.DrawImage( _img, r.X, r.Y, _imgSize.Width, _imgSize.Height );
						else
							BWRenderUtils.drawImage( g, _img, r.Location, Rectangle.Empty, BWRenderUtils.DEF_DISABLED_TRANS_ATTRS );
						break;

					case PaintMode.centered:
						// Offsets can be negative: a 100 wide rectangle at X 0 with a 40 wide
						// image gives X 30, while a 140 wide image gives X -20, overhanging both
						// sides equally.
						Point pc = new Point( r.X + ( r.Width - _imgSize.Width ) / 2, r.Y + ( r.Height - _imgSize.Height ) / 2 );
						if( _enabled )
							g.DrawImage( _img, pc.X, pc.Y, _imgSize.Width, _imgSize.Height );
						else
							BWRenderUtils.drawImage( g, _img, pc, Rectangle.Empty, BWRenderUtils.DEF_DISABLED_TRANS_ATTRS );
						break;

					case PaintMode.cropped:
						// Draws at the rectangle's corner in natural size, clipped to it; the
						// disabled path takes the same top-left region of the image.
						if( _enabled )
							g.DrawImageUnscaledAndClipped( _img, r );
						else
							BWRenderUtils.drawImage( g, _img, r, new Rectangle( 0, 0, r.Width, r.Height ), BWRenderUtils.DEF_DISABLED_TRANS_ATTRS );
						break;

                    case PaintMode.aligned:
                        paintAligned( g, r );
                        break;

                }
            }
            // Base painting runs after the image, and also when there is no image.
            base.paint( g, r );
		}

        private void paintAligned( Graphics g, Rectangle r )
        {
            Point p = r.Location;

            int dx = 0, dy = 0;

            // The horizontal offset is 0 for Left, half the spare width for Center and all of it
            // for Right, and the same holds vertically. For example, BottomRight in a 100x50
            // rectangle with a 30x20 image gives (70, 30).
            switch( _align )
            {
                case ContentAlignment.BottomCenter:
                    dx = ( r.Width - _imgSize.Width ) / 2;
                    dy = r.Height - _imgSize.Height;
                    break;
                case ContentAlignment.BottomLeft:
                    dy = r.Height - _imgSize.Height;
                    break;
                case ContentAlignment.BottomRight:
                    dx = r.Width - _imgSize.Width;
                    dy = r.Height - _imgSize.Height;
                    break;
                case ContentAlignment.MiddleCenter:
                    dx = ( r.Width - _imgSize.Width ) / 2;
                    dy = ( r.Height - _imgSize.Height ) / 2;
                    break;
                case ContentAlignment.MiddleLeft:
                    dy = ( r.Height - _imgSize.Height ) / 2;
                    break;
                case ContentAlignment.MiddleRight:
                    dx = r.Width - _imgSize.Width;
                    dy = ( r.Height - _imgSize.Height ) / 2;
                    break;
                case ContentAlignment.TopCenter:
                    dx = ( r.Width - _imgSize.Width ) / 2;
                    break;
                case ContentAlignment.TopLeft:
                    break;
                case ContentAlignment.TopRight:
                    dx = r.Width - _imgSize.Width;
                    break;
            }

            p.X += dx;
            p.Y += dy;

            if( _enabled )
                g.DrawImage( _img, p.X, p.Y );
            else
                BWRenderUtils.drawImage( g, _img, p, Rectangle.Empty, BWRenderUtils.DEF_DISABLED_TRANS_ATTRS );

        }

        public override void dispose( bool full )
        {
            // Resources are dropped only when a control was attached.
            if( _ctrl != null )
            {
                _img = null;

                base.dispose( full );
            }
        }

		public void cmd_setSrc( XmlNode cmd, XmlNodeList cmdArgs )
		{
            string key = XMLUtils.getNodeValue( XMLUtils.selectNode( cmd, "key" ) ); 
			string src = XMLUtils.getNodeValue( XMLUtils.selectNode( cmd, "src" ) ); 

            // Repaints only when loading produced an image.
            if( loadImage( key, src ) )
                refresh();
        }

        public void cmd_setMode( XmlNode cmd, XmlNodeList cmdArgs )
        {
			Mode = XMLUtils.getNodeValue( XMLUtils.selectNode( cmd, "mode" ) ); 
            refresh();
        }
    }
}
