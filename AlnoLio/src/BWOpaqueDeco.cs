/*
 * Base for outlined, optionally filled shapes. It turns the fill and width attributes and the
 * style's background and foreground colours into the brush and pen that subclasses paint with. A
 * null brush means no fill, and the pen defaults to one-pixel black.
 */
using System.Drawing;
using System.Xml.Serialization;
using System.ComponentModel;

namespace AlnoLio
{
	public class BWOpaqueDeco : BWDeco
	{
		protected Pen _pen = Pens.Black;
		protected Brush _brush = null;

        [XmlAttribute( "fill", DataType = "boolean" )]
        [DefaultValue( false )]
        public bool Fill
        {
            get => _fill;
            set => _fill = value;
        }

        [XmlAttribute( "width", DataType = "int" )]
        [DefaultValue( 1 )]
        public int Width
        {
            get => _width;
            set => _width = value;
        }

        [XmlIgnore]
		public Color BackColor
		{
			get => _clrBack;
			set
			{
				_clrBack = value;
				_brush = new SolidBrush( value );
				refresh();
			}
		}

		[XmlIgnore]
		public Color ForeColor
		{
			get => _clrFore;
			set
			{
				_clrFore = value;
				// A run-time foreground colour gives a one-pixel pen whatever Width says.
				_pen = new Pen( value, 1 );
				refresh();
			}
		}
		private bool _fill = false;
		private int _width = 1;

		private Color _clrBack = Color.Empty;
		private Color _clrFore = Color.Empty;

		public override void initFrom(CreateContext ctx)
		{
			base.initFrom( ctx );
            if( _fill )
            {
                // A brush is made only when fill is on and the style names a background colour.
                Color c = StyleUtils.getProperty( _style, "backgroundcolor", Color.Empty );
                if( c != Color.Empty )
                {
                    _brush = new SolidBrush( c );
                }
            }

            Color dc = StyleUtils.getProperty( _style, "color", Color.Empty );
			if( dc != Color.Empty )
			{
				_pen = new Pen( dc );
				_pen.Width = _width;
			}
			else if( _width > 1 )
			{
				// With no style colour, a custom pen is needed only for widths above one;
				// otherwise the shared black pen stays.
				_pen = new Pen( Color.Black);
                _pen.Width = _width;
            }
            if( _tmpStyle )
                _style = null;
        }
        public override void dispose(bool full)
        {
            if( _ctrl != null )
            {
                _pen = null;
                _brush = null;

                base.dispose( full );
            }
        }
	}
}
