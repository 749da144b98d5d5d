/*
 * Holds one piece of styled text with its font, solid brush, layout rectangle and optional link;
 * render draws it, blank clears its area and contains hit-tests a point, all at _rect shifted by
 * _renderOffset.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace AlnoLio
{
	internal class BAttribString
	{
		internal string _string;
		internal Font _fnt;
		internal Brush _brush;
		internal RectangleF _rect;
		internal int _inset;
		internal bool _lbr;
		internal string _href;
		internal int _matchLen;
		internal PointF _renderOffset;
		
		internal BAttribString(string s, Font f, Color c, string href)
		{
			_string = s;
			_fnt = f;
			_brush = new SolidBrush(c);
			_inset = 0;
			_lbr = false;
			_href = href;
			_rect = RectangleF.Empty;
			_renderOffset = PointF.Empty;
			_matchLen = -1;
		}

		/// <summary>
		/// Copies style and layout from ats for a new string and shares its brush object; the link
		/// and match length are not copied.
		/// </summary>
		internal BAttribString(BAttribString ats, string s)
		{
			_string = s;
			_fnt = ats._fnt;
			_brush = ats._brush;
			_inset = ats._inset;
			_lbr = ats._lbr;
			_rect = ats._rect;
			_renderOffset = ats._renderOffset;
			_href = null;
			_matchLen = -1;
		}

		internal void render(Graphics g)
		{
			PointF loc = _rect.Location;
			loc.X += _renderOffset.X;
			loc.Y += _renderOffset.Y;
			// A _matchLen of -1 draws the whole string; 0 or more draws only that many leading
			// characters.
			string s = _matchLen > -1 ? _string.Substring(0, _matchLen) : _string;
			g.DrawString(s, _fnt, _brush, loc);
		}

		internal void blank(Graphics g, Color c)
		{
			PointF loc = _rect.Location;
			loc.X += _renderOffset.X;
			loc.Y += _renderOffset.Y;
			g.SetClip(new RectangleF(loc, _rect.Size));
			g.Clear(c);
		}

		internal bool contains(PointF location)
		{
			RectangleF rc = _rect;
			rc.Offset(_renderOffset);
			return rc.Contains(location);
		}
	}
}
