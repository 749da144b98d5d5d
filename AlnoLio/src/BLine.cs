/*
 * Holds one line of attributed strings, measures it from each string's rectangle and draws it.
 * render picks one horizontal offset from the alignment and the summed width, gives that offset
 * and the caller's vertical offset to every string, then has each string draw itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace AlnoLio
{
    internal class BLine
    {
        internal List<BAttribString> _strings;

        internal BLine()
        {
            _strings = new List<BAttribString>();
        }

        /// <summary>
        /// Sums the rectangle widths of all strings, so an empty line measures 0.
        /// </summary>
        internal float totalWidth()
        {
            float w = 0;
            foreach (BAttribString s in _strings)
                w += s._rect.Size.Width;
            return w;
        }

        internal float maxHeight()
        {
            float h = 0;
            foreach (BAttribString s in _strings)
                h = Math.Max(h, s._rect.Size.Height);
            return h;
        }

        internal void render(Graphics g, ContentAlignment a, int left, int width, float yOffset)
        {
            float xOffset = 0;

            switch (a)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    // Centred lines get half the spare width, e.g. width 200 and total 150 give
                    // 25; a line wider than the area gets a negative offset. Left alignments keep
                    // 0.
                    xOffset = (width - totalWidth()) / 2;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    xOffset = (width - totalWidth());
                    break;
            }

            foreach (BAttribString s in _strings)
            {
                s._renderOffset = new PointF(xOffset, yOffset);

                s.render(g);
            }
        }
    }
}
