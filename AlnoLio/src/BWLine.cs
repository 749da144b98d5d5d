/*
 * Draws a line decoration: initFrom turns the style's color, width and linetype into a pen, paint
 * draws with it from the rectangle's top-left to its bottom-right corner (black when no pen was
 * made), and dispose frees the pen.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlnoLio {
  [XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML)]
  public class BWLine : BWDeco {
    private Pen _pen = null;

    public BWLine() {}

    public override void initFrom(CreateContext ctx) {
      base.initFrom(ctx);
      if (_style != null) {
        Color color        = StyleUtils.getProperty<Color>(_style, "color", Color.Black); 
        int width          = StyleUtils.getProperty<int>(_style, "width", 1); 
        DashStyle dashstyle = BWStyleAttr.valueOf<DashStyle>(_style.getAttribute("linetype"), DashStyle.Solid);
        _pen               = new Pen(color);
        _pen.Width         = width;
        _pen.DashStyle     = dashstyle;
        // Once the pen holds its values, a temporary style is dropped.
        if (_tmpStyle)
          _style = null;
      }
    }
    public override void paint(Graphics g, Rectangle r) {
      // A rectangle of height zero gives a horizontal line: (10,20,30,0) draws from (10,20) to
      // (40,20).
      g.DrawLine(_pen != null ? _pen : Pens.Black, r.X, r.Y, r.X + r.Width, r.Y + r.Height);
      base.paint(g, r);
    }

    public override void dispose(bool full) {
      if (_ctrl != null) {
        if (_pen != null) {
          _pen.Dispose();
          _pen = null;
        }
        base.dispose(full);
      }
    }
  }
}
