/*
 * Lays out and draws inline-formatted text word by word inside the given rectangle, wrapping lines
 * itself. paint re-reads the XML content on every call and splits it into words and tag names. As
 * it meets bold, italic and underline tags it switches them on or off in the current font. Each
 * word goes after the previous one or at the start of a new line, in gray when this item or its
 * control is disabled. A focus rectangle is drawn last when the target control has focus.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWFormatDecoText : BWDecoText
	{
		[XmlAttribute( "ws", DataType = "int" )]
		public int _wordSpace = 0;
		[XmlAttribute("ls", DataType = "int" )]
        public int _lineSpace = 0;

        public override void paint( Graphics g, Rectangle r )
		{
            Font renderFont = _fnt;

            int x0 = r.X;
            int y0 = r.Y;

			RectangleF textArea = new RectangleF( x0, y0, 0, 0 );

            _text = XMLUtils.renormalizeXMLText( _content.InnerXml.Trim() );

            // Splitting on angle brackets makes each tag a word of its own, so "<b>" yields "b",
            // and "<br />" yields "br" and "/", with the "/" skipped below.
            string[] words = _text.Split( new char[] { '<', '>', '\n','\t',' ' }, StringSplitOptions.RemoveEmptyEntries );
			foreach( string word in words )
			{
				// The tags of markup in the dialog's namespace carry its declaration, which is no word.
				if( word.StartsWith( "xmlns=" ) )
					continue;
				if( word.Equals( "b" ) )
				{
					renderFont = new Font( renderFont, renderFont.Style | FontStyle.Bold );
					continue;
				}
				if( word.Equals( "/b" ) )
				{
					renderFont = new Font( renderFont, renderFont.Style & ~FontStyle.Bold );
					continue;
				}
				if( word.Equals( "i" ) )
				{
					renderFont = new Font( renderFont, renderFont.Style | FontStyle.Italic );
					continue;
				}
				if( word.Equals( "/i" ) )
				{
					renderFont = new Font( renderFont, renderFont.Style & ~FontStyle.Italic );
					continue;
				}
				if( word.Equals( "u" ) )
				{
					renderFont = new Font( renderFont, renderFont.Style | FontStyle.Underline );
					continue;
				}
				if( word.Equals( "/u" ) )
				{
                    renderFont = new Font( renderFont, renderFont.Style & ~FontStyle.Underline );
					continue;
				}
                if( word.Equals( "br" ) )
                {
                    // Putting the cursor at the right edge makes the next word fail the fit test
                    // below, which forces a new line.
                    textArea.X = r.Right;
                    continue;
				}
				if( word.Equals( "/" ) )
				{
					continue;
				}
				SizeF strSize = g.MeasureString( word, renderFont );
				// A word that would pass the right edge starts a new line at x0. Otherwise it
				// follows the previous word: with _wordSpace 4, a 20 wide word at X 10 puts the
				// next word at X 34.
				if( textArea.Right + strSize.Width > r.Right )
				{
					textArea.X = x0;
					textArea.Y += strSize.Height + _lineSpace;
					textArea.Size = strSize;
				}
				else
				{
                    int space = ( textArea.Width > 0 ) ? _wordSpace : 0;
					textArea.X = textArea.Right + space;
					textArea.Size = strSize;
				}

				if( _enabled && _ctrl.Enabled )
					g.DrawString( word, renderFont, _brush, textArea, _fmt );
				else
				{
					g.DrawString( word, renderFont, SystemBrushes.GrayText, textArea, _fmt );
				}
            }
            if( _ctrlTarget != null )
            {
                if( BWSubsys.USE_LABEL_FOCUS && _ctrlTarget.Focused )
					ControlPaint.DrawFocusRectangle( g, r );
			}
		}
	}
}
