/*
 * Represents a drop-down item for BWChoice, holding display text, an id, an optional image and
 * tooltip, and drawing itself with its own font and brush. Either constructor splits its text at
 * the first TT_DELIM into item text and tooltip, and getValue joins them back until setTooltip
 * replaces the tooltip. applyStyle sets the font and the font height that preferredHeight and
 * drawIn rely on, and until it runs that height is 0.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;

namespace AlnoLio
{
	/// <summary>
	/// A wrapper for items in a BWChoice
	/// </summary>
	public class ItemWrapper
	{
		public object _item;
		public string _id;
		public Image  _img;
		protected HorizontalAlignment _halign;
		protected int _padding;
		public String _tooltip;
		/// <summary>
		/// Until applyStyle runs, items use the system menu font and menu text brush.
		/// </summary>
		Font _fnt = _defFnt;
		private Brush _brushFore = _defBrush;
        private static Font _defFnt = SystemFonts.MenuFont;
        private static Brush _defBrush = SystemBrushes.MenuText;
        bool _ttMerged = false;
        int _fntHeight = 0;
        internal static string TT_DELIM = "|";
        private static StringFormat RIGHT_ALIGNMENT_FORMAT;
        static ItemWrapper()
        {
            RIGHT_ALIGNMENT_FORMAT = new StringFormat();
            RIGHT_ALIGNMENT_FORMAT.Alignment = StringAlignment.Far;
            RIGHT_ALIGNMENT_FORMAT.LineAlignment = StringAlignment.Center;
        }


		public ItemWrapper(XmlNode n, int pos, HorizontalAlignment halign, int spc)
		{
            String t = n.InnerText.Trim();
            // Example: "Apple|Red fruit" gives item "Apple" and tooltip "Red fruit", marked
            // merged. Text without the delimiter has a null tooltip.
            int ttidx = t.IndexOf(TT_DELIM);

            // The id comes from the node's id attribute, or from the position when the attribute
            // is absent.
            _id = XMLUtils.getAttrVal(n, "id", pos.ToString());
            _item = ttidx > -1 ? t.Substring(0, ttidx) : t;
            _halign = halign;
            _padding = spc;
			_tooltip = ttidx > -1 ? t.Substring(ttidx + 1) : null;
            if(_tooltip != null) _ttMerged = true;
		}

        public ItemWrapper(string text, int pos, HorizontalAlignment halign, int spc)
        {
            int ttidx = text.IndexOf(TT_DELIM);

            _id = pos.ToString();
            _item = ttidx > -1 ? text.Substring(0, ttidx) : text;
            _halign = halign;
            _padding = spc;
            _tooltip = ttidx > -1 ? text.Substring(ttidx + 1) : null;
            if (_tooltip != null) _ttMerged = true;
        }

        public void applyStyle(BWStyle s, Control c, Brush defBrush)
        {
            if (s != null)
            {
                // With a style, font and colour come from it, falling back to the control's font
                // and defBrush. Without one, those fallbacks are used directly.
                StyleUtils.getFont(s, out _fnt, c.Font);
                StyleUtils.getBrush(s, "color", out _brushFore, defBrush);
            }
            else
            {
                _fnt = c.Font;
                _brushFore = defBrush;
            }

            _fntHeight = _fnt.Height;
        }

        internal object getValue()
        {
            // While merged, "Apple" with tooltip "Red fruit" returns "Apple|Red fruit", the same
            // form the constructor split.
            if(_ttMerged) return String.Format("{0}{1}{2}", _item, TT_DELIM, _tooltip);
            else          return _item;
        }

        internal void setTooltip(string tt)
        {
            // A tooltip set here is no longer part of the value returned by getValue.
            _ttMerged = false;
            _tooltip = tt;
        }


        public override String ToString()
        {
            return _item.ToString();
        }

        public int preferredWidth(System.Drawing.Graphics g)
        {
            String s = _item.ToString();
            int w = (int)g.MeasureString(s, _fnt).Width;
            // The width is the text measured in the item's font, plus the image width and padding
            // when an image is present.
            if (_img != null) w += _img.Width + _padding;

            return w;
        }

        public int preferredHeight(int def)
        {
            int imgHeight = _img != null ? _img.Height : 0;
            // Text height counts only for a non-default font. Example: def 16, font height 13 and
            // padding 2 give text 17 and no-image 4, so the result is 17.
            int textHeight = (_fnt != _defFnt ? _fntHeight : 0);
            imgHeight += 2 * _padding;
            textHeight += 2 * _padding;
            if (imgHeight > def) def = imgHeight;
            if (textHeight > def) def = textHeight;
            return def;
        }

        public void drawIn(DrawItemState state, Graphics g, Rectangle r, Font f, Color cf)
        {

            int x = r.X;
            // Vertical centring, for example a rectangle 20 high with font height 14 gives yOff 3.
            int yOff = (r.Height - _fntHeight) / 2;
            int y = r.Y + yOff;
            Brush brush = _brushFore;

            // A selected item is drawn in a new brush of the caller's colour and a disabled item
            // in gray text. Otherwise only a solid brush is replaced.
            if ((state & DrawItemState.Selected) > 0)
            { brush = new SolidBrush(cf); }
            else if ((state & DrawItemState.Disabled) > 0)
            { brush = SystemBrushes.GrayText; }
            else
            { 
                // A solid brush is replaced by a fresh brush in the caller's colour, leaving the
                // item's own brush untouched.
                if(brush is SolidBrush) brush = new SolidBrush(cf);
            }

            String s = this._item.ToString();
            switch (this._halign)
            {
                case HorizontalAlignment.Right:
                    // The text is far-aligned across the whole rectangle, and x is its measured
                    // left edge, so the image lands just left of the text.
                    x = r.X + r.Width - (int)g.MeasureString(s, _fnt).Width;
                    g.DrawString(s, _fnt, brush, r, RIGHT_ALIGNMENT_FORMAT);
                    if (_img != null)
                    {
                        x -= (_img.Width + _padding);
                        // The image is centred vertically within the rectangle.
                        g.DrawImageUnscaled(_img, x, r.Y + (r.Height - _img.Height) / 2);
                    }

                    break;
                case HorizontalAlignment.Center:
                    // The text is centred horizontally, and any image is placed to its left,
                    // outside the centred span.
                    x = r.X + ((r.Width - (int)g.MeasureString(s, _fnt).Width) / 2);
                    g.DrawString(s, _fnt, brush, x, y);
                    if (_img != null)
                    {
                        x -= (_img.Width + _padding);
                        g.DrawImageUnscaled(_img, x, r.Y + (r.Height - _img.Height) / 2);
                    }

                    break;
                default:
                    // Left or default alignment draws the image at the rectangle's left and shifts
                    // the text right by the image width plus padding.
                    if (_img != null)
                    {
                        g.DrawImageUnscaled(_img, x, r.Y + (r.Height - _img.Height) / 2);
                        x += _img.Width + _padding;
                    }

                    g.DrawString(s, _fnt, brush, x, y);
                    break;
            }
        }
    }
}
