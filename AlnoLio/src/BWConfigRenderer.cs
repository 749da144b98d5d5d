/*
 * Draws ToolStrip backgrounds and item text from settings read through a BWConfigFrag under one
 * root tag. Each paint first checks the tag's "system" flag and, when it is set, defers to the
 * stock system renderer.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;

namespace AlnoLio {
	//---------------------------------------------------------------------------
	public class BWConfigRenderer : ToolStripSystemRenderer {
		private BWConfigFrag _frg;
		private string _rootTag;
		#region Def'n
		public BWConfigRenderer(BWConfigFrag cf) : this(cf, "renderer") { }
		public BWConfigRenderer(BWConfigFrag cf, string rootTag) {
			_frg = cf;
			_rootTag = rootTag;
		}
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e) {
			// The leading true here and at 29 is the fallback value, so a missing "system" entry
			// keeps the system look.
			if(_frg.getValue(true, _rootTag, "system")) // OS setting
				base.OnRenderToolStripBackground(e);
			else {
				// An angle of 90 makes a gradient run top to bottom over the whole strip. The
				// brush is disposed after each paint.
				using(Brush bkr = createBackgroundBrush(e.ToolStrip.Width, e.ToolStrip.Height, 90)) {
					e.Graphics.FillRectangle(bkr, e.Graphics.ClipBounds);
				}
			}
		}

		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e) {
			if(!_frg.getValue(true, _rootTag, "system")) {
				// Link labels keep their own link colors. Base rendering still runs for every
				// item.
				if(!(e.Item is ToolStripLabel) || !(e.Item as ToolStripLabel).IsLink) {
					e.TextColor = _frg.getColor(Color.Black, _rootTag, "foreground", "color");
					e.TextFont = _frg.getFont(e.TextFont, _rootTag, "font");
				}
			}
			base.OnRenderItemText(e);
		}
		public Brush createBackgroundBrush(int width, int height, int angle) {
			Color c0 = _frg.getColor(Color.Transparent, _rootTag, "background", "brush", "c0"),
			c1 = _frg.getColor(Color.Transparent, _rootTag, "background", "brush", "c1");

			// A gradient needs both c0 and c1 to be set. Otherwise a solid "background/color" is
			// used, which defaults to the menu bar color. The caller owns the returned brush.
			if(c0 != Color.Transparent && c1 != Color.Transparent) {
				// This is how we can handle gradients
				return new System.Drawing.Drawing2D.LinearGradientBrush(
						new Rectangle(0, 0, width, height),
						c0, c1, angle);
			}
			else {
				c0 = _frg.getColor(SystemColors.MenuBar, _rootTag, "background", "color");
				return new SolidBrush(c0);
			}
		}
		#endregion
	}
}
