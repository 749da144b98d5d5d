/*
 * Static WinForms helpers for measuring controls and capturing them to bitmaps, drawing images
 * through alpha or grayscale color matrices, snapping rectangles to monitors, swapping child order
 * and finding inherited back colors. showDlgOpaque is the main flow. It lays a borderless tinted
 * overlay form over an owner or the primary screen and ramps its opacity with fadeOut's timer. It
 * then shows the dialog on top, and when the dialog closes it ramps the overlay down with fadeIn
 * and closes it. Blending settings are read from BWSubsys.Default under "system/popupblending".
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Reflection;
using System.Windows.Forms;

namespace AlnoLio {
	public class BWRenderUtils {
		public enum OpaqueMode {
			Owner,
			Screen
		}

		#region Private
		// size measurement --------------------------------------------
		public static Size measureDisplayStringSize(Control c, Size sz) {
			// Empty text measures as Size.Empty. Otherwise the float size is truncated, so 40.8
			// becomes 40.
			if(string.IsNullOrEmpty(c.Text))
				return Size.Empty;
			using(Graphics g = c.CreateGraphics()) {
				SizeF measured = g.MeasureString(c.Text, c.Font, sz);

				g.Dispose();
				return new Size((int)measured.Width, (int)measured.Height);
			}
		}

		// Dialog fader ------------------------------------------------
		private static void fadeIn(Form f) {
			lock(f) { // not sure this is a good idea
				// Without a "fadein" element the overlay closes at once. With one, a UI-thread
				// timer lowers opacity step/100 per tick until it reaches "begin" percent, then
				// closes the form. For example, step 5 and delay 30 take an overlay from 0.6 to 0
				// in 12 ticks, about 360 ms.
				if(BWSubsys.Default.hasElement("system", "popupblending", "opacity", "fadein")) {
					// default: opaque
					int eopc = BWSubsys.Default.getValue(0, "system", "popupblending", "opacity", "begin");
					double sopc = BWSubsys.Default.getValue(5.0, "system", "popupblending", "opacity", "fadein", "step") / 100.0;
					Timer t = new Timer();
					t.Interval = BWSubsys.Default.getValue(30, "system", "popupblending", "opacity", "fadein", "delay");
					t.Tick += (o, e) => {
						try {
							if(!f.IsDisposed) {
								// Opacity is 0..1 while eopc is a percentage, hence the factor of
								// 100.
								if(f.Opacity * 100.0 > eopc)
									f.Opacity -= sopc;
								else {
									t.Stop();
									f.Close();
								}
							}
							else {
								t.Stop();
							}
						}
						catch(Exception) {
							t.Stop();
						}
					};
					t.Start();
				}
				else {
					if(!f.IsDisposed)
						f.Close();
				}
			}
		}

		/// <summary>
		/// Raises opacity by step/100 per tick until it reaches "end" percent, then stops without
		/// closing. If "end" is missing it defaults to 0, so the first tick stops the timer.
		/// </summary>
		private static void fadeOut(Form f) {
			lock(f) {
				if(BWSubsys.Default.hasElement("system", "popupblending", "opacity", "fadeout")) {
					int eopc = BWSubsys.Default.getValue(0, "system", "popupblending", "opacity", "end");
					double sopc = BWSubsys.Default.getValue(5.0, "system", "popupblending", "opacity", "fadeout", "step") / 100.0;
					Timer t = new Timer();
					t.Interval = BWSubsys.Default.getValue(30, "system", "popupblending", "opacity", "fadeout", "delay");
					t.Tick += (o, e) => {
						try {
							if(!f.IsDisposed) {
								if(f.Opacity * 100.0 < eopc)
									f.Opacity += sopc;
								else
									t.Stop();
							}
							else {
								t.Stop();
							}
						}
						catch(Exception) {
							t.Stop();
						}
					};
					t.Start();
				}
			}
		}
		#endregion

		/// <summary>
		/// Returns false when blending is off, on any exception, and when owner is null in Owner
		/// mode. In the null-owner case the dialog has already been shown without an overlay, so
		/// false does not always mean "not shown".
		/// </summary>
		public static bool showDlgOpaque(Form dlg, Control owner, OpaqueMode m, bool modal) {
			if(!BWSubsys.UsePopupBlending)
				return false;
			try {
				Form f = new Form();

				f.StartPosition = FormStartPosition.Manual;
				f.FormBorderStyle = FormBorderStyle.None;
				f.BackColor = BWSubsys.Default.getColor(Color.Black, "system", "popupblending", "background", "color");
				// Clamped to at least 0.01 so the overlay starts nearly invisible instead of at 0.
				f.Opacity = Math.Max(0.01, BWSubsys.Default.getValue(0.0, "system", "popupblending", "opacity", "begin") / 100.0);
				// The non-null Tag is a one-shot flag. The first FormClosing clears it, so later
				// closing events do not start a second fade timer.
				f.Tag = new object(); // place holder for value not null
				dlg.FormClosing += (o, e) => {
					if(f.Tag != null) {
						f.Tag = null; // ensure fade-in only happens once on way out
						fadeIn(f);
					}
				};
				fadeOut(f);

				switch(m) {
				case OpaqueMode.Owner:
					if(owner != null) {
						bool isClientOnly = BWSubsys.Default.getValue(false, "system", "popupblending", "clientonly");
						if(!isClientOnly) {
							// A form or parentless control already has screen bounds, while a
							// child's bounds are converted through its parent.
							Rectangle r = (owner is Form || owner.Parent == null) ? owner.Bounds : owner.Parent.RectangleToScreen(owner.Bounds);

							f.Bounds = r;
						}
						else { // follows client area
							// Half the outer-minus-client width is taken as one border, and the
							// caption height is added for the title bar. For example, width 816
							// with client 800 gives bw 8, and with a 23-pixel caption the overlay
							// starts at (x+8, y+31).
							int bw = (owner.Width - owner.ClientSize.Width) / 2;
							int tbh = SystemInformation.CaptionHeight;
							Point p0 = (owner is Form || owner.Parent == null) ? owner.Location : owner.Parent.PointToScreen(owner.Location);

							f.Bounds = new Rectangle(p0.X + bw, p0.Y + bw + tbh, owner.ClientSize.Width, owner.ClientSize.Height);
							// These handlers keep the overlay on the owner's client area as it
							// moves or resizes, reusing the bw and tbh measured here.
							owner.Move += (o, e) => {
								p0 = (owner is Form || owner.Parent == null) ? owner.Location : owner.Parent.PointToScreen(owner.Location);
								f.Location = new Point(p0.X + bw, p0.Y + bw + tbh);
							};
							owner.SizeChanged += (o, e) => {
								p0 = (owner is Form || owner.Parent == null) ? owner.Location : owner.Parent.PointToScreen(owner.Location);
								f.Bounds = new Rectangle(p0.X + bw, p0.Y + bw + tbh, owner.ClientSize.Width, owner.ClientSize.Height);
							};
						}
						f.Show(owner);
					}
					else {
						if(modal)
							dlg.ShowDialog();
						else
							dlg.Show();
						return false;
					}
					break;
				case OpaqueMode.Screen:
					// Covers only the primary monitor.
					f.Bounds = Screen.PrimaryScreen.Bounds;
					f.TopLevel = true;
					f.Show();
					break;
				}
				if(modal) {
					dlg.StartPosition = FormStartPosition.CenterParent;
					// Blocks until the dialog closes, centered on the overlay.
					dlg.ShowDialog(f);
				}
				else {
					dlg.StartPosition = FormStartPosition.Manual;
					// Centers manually for the modeless case. An overlay of 1000x800 at (0,0) and
					// a dialog of 400x300 give a position of (300,250).
					Rectangle r = new Rectangle(f.Bounds.X + (f.Bounds.Width - dlg.Width) / 2, f.Bounds.Y + (f.Bounds.Height - dlg.Height) / 2, 0, 0);
					r.Size = dlg.Size;
					dlg.Bounds = r;
					dlg.Show(f);
				}
				return true;
			}
			catch(Exception) {
				return false;
			}
		}

		public static void invoke(Control c, Delegate d) {
			// Runs d synchronously on the thread that owns c's handle.
			c.Invoke(d);
		}

        #region Bitmap conversions
        /// <summary>
        /// Hack to draw (multi-line) text to a bitmap. Not sure where exactly to place this as we need
        /// the graphics component.
        /// </summary>
        public static Bitmap drawToBitmap(string txt, Font fnt, Padding p) {
            // The measured text size is grown by the padding, so text of 100x20 with padding 5 on
            // each side gives a 110x30 bitmap with black text centered in it.
            Size sz = TextRenderer.MeasureText(txt, fnt);
            sz.Width += p.Left + p.Right;
            sz.Height += p.Top + p.Bottom;

            Bitmap bmp = new Bitmap(sz.Width, sz.Height);
            using(Graphics imageGraphics = Graphics.FromImage(bmp)) {
                imageGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                imageGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                imageGraphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;

                imageGraphics.DrawString(txt,  // string
                                        fnt,  // font
                                        Brushes.Black,  // brush
                                        new RectangleF(0, 0, bmp.Width, bmp.Height),  // bounding rect
                                        sf
                                        );
                imageGraphics.Flush();
            }
            return bmp;
        }
		public static Bitmap drawToBitmap(Control c) {
            // Uses the control's Bounds only for the size; the copy starts at the window DC's
            // origin.
            return drawToBitmap(c.Handle, c.Bounds);
		}
        public static Bitmap drawToBitmap(IntPtr hwnd, Rectangle rc) {
            Bitmap bmp = new Bitmap(rc.Width, rc.Height);
            Graphics g = Graphics.FromImage(bmp);
            IntPtr dcBmp = g.GetHdc();
            IntPtr dcOwner = Win32.GetWindowDC(hwnd);
            Win32.BitBlt(dcBmp, 0, 0, rc.Width, rc.Height, dcOwner, 0, 0, (uint)Win32.RasterOp.SRCCOPY);
            // Both device contexts are released before the Graphics is disposed.
            g.ReleaseHdc(dcBmp);
            Win32.ReleaseDC(hwnd, dcOwner);
            g.Dispose();
            return bmp;
        }
		public static Bitmap drawToBitmap(Control c, Padding p) {
			Rectangle rc = c.Bounds;
			
			// The capture shrinks by the padding and its source is offset by Left/Top. A 200x100
			// control with padding 4 on all sides copies 192x92 from (4,4). Padding larger than
			// the bounds gives a non-positive size, which the Bitmap constructor rejects with an
			// exception.
			Bitmap bmp = new Bitmap(rc.Width - p.Horizontal, rc.Height - p.Vertical);
			Graphics g = Graphics.FromImage(bmp);
			IntPtr dcBmp = g.GetHdc();
			IntPtr dcOwner = Win32.GetWindowDC(c.Handle);
			Win32.BitBlt(dcBmp, 0, 0, rc.Width - p.Horizontal, rc.Height - p.Vertical, dcOwner, p.Left, p.Top, (uint)Win32.RasterOp.SRCCOPY);
			g.ReleaseHdc(dcBmp);
			Win32.ReleaseDC(c.Handle, dcOwner);
			g.Dispose();
			return bmp;
		}

		public static bool screenShot(Control c) {
			Bitmap bmp = drawToBitmap(c); // grab image; may need to resize

			if(bmp == null)
				return false;

			SaveFileDialog dlg = new SaveFileDialog();

			dlg.Filter = ".png|*.png|.jpg|*.jpg|.gif|*.gif|.bmp|*.bmp";
			dlg.DefaultExt = ".png";

			// Returns true only when the user confirms a file name.
			if(dlg.ShowDialog() == DialogResult.OK) {
				bmp.Save(dlg.FileName);
				return true;
			}
			return false;
		}
		public static Bitmap resizeBitmap(Image b, int nWidth, int nHeight) {
			// Stretches to exactly nWidth x nHeight, ignoring aspect ratio.
			Bitmap result = new Bitmap(nWidth, nHeight);
			using(Graphics g = Graphics.FromImage(result)) {
				g.DrawImage(b, 0, 0, nWidth, nHeight);
			}
			return result;
		}
		#endregion

		#region Screen snapping
		/// <summary>
		/// Snap's the rectangle r to the nearest screen (since the system can now have multiple monitors).
		/// Note that a rectangle can span multiple monitors, so we must check every monitor point
		/// </summary>
		public static bool snapToScreen(Rectangle rRef, ref Rectangle r) {
			// A rectangle fully inside any one monitor is left unchanged and reports true.
			foreach(Screen s in Screen.AllScreens) {
				if(s.Bounds.Contains(r))
					return true;
			} // screen not contained, try to move it
			// Only X is adjusted. The rectangle is moved to the left edge of the monitor holding
			// rRef's top-left corner, or shifted so its right edge meets the monitor holding
			// rRef's top-right corner. On a monitor spanning 0..1920, X 1800 with width 300
			// becomes 1620. False is returned whether or not anything moved.
			foreach(Screen s in Screen.AllScreens) {
				if(s.Bounds.Contains(rRef.Location)) {
					if(r.X < s.Bounds.X) {
						r.X = s.Bounds.Left;
						return false;
					}
				}
			}
			foreach(Screen s in Screen.AllScreens) {
				if(s.Bounds.Contains(new Point(rRef.Right, rRef.Top))) {
					if(r.Right > s.Bounds.Right) {
						r.X = s.Bounds.Right - r.Width;
						return false;
					}
				}
			}
			return false;
		}
		#endregion

		#region Bitmap drawing utilities

		public  static ImageAttributes getImgAttrs(float alpha) {
			ImageAttributes ia = new ImageAttributes();
			ia.SetColorMatrix(createAlphaMatrix(alpha), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			return ia;
		}
		/// <summary>
		/// Shared static instances, built once when the type first loads, are reused by every draw
		/// that passes them.
		/// </summary>
		public static ImageAttributes DEF_SYS_TRANS_ATTRS = getImgAttrs(BWPortletDeco.Default.DEF_SYS_TRANS_ALPHA);
		public static ImageAttributes DEF_DISABLED_TRANS_ATTRS = getImgAttrs(0.3f);
		public static ColorMatrix createGrayMatrix() {
			// Each output R, G and B becomes .3R + .59G + .11B while alpha is kept, so pure red
			// (255,0,0) turns gray at about 76.
			return new ColorMatrix(new float[][] {
					new float[] { .3f, .3f, .3f, 0, 0 },
					new float[] { .59f, .59f, .59f, 0, 0 },
					new float[] { .11f, .11f, .11f, 0, 0 },
					new float[] { 0, 0, 0, 1, 0 },
					new float[] { 0, 0, 0, 0, 1 }
				});
		}
		//used to draw a transparent image
		// remember to release the imageattributes resource after drawing
		public static ColorMatrix createAlphaMatrix(float alpha) {
			// Only the alpha channel is scaled. With 0.3, an opaque pixel's alpha of 255 becomes
			// about 76.
			float[][] matrixItems = new float[][]{
				new float[] {1, 0, 0, 0, 0},
				new float[] {0, 1, 0, 0, 0},
				new float[] {0, 0, 1, 0, 0},
				new float[] {0, 0, 0, alpha, 0},
				new float[] {0, 0, 0, 0, 1}};
			return new ColorMatrix(matrixItems);
		}

		public static Image createGrayedImage(Image img) {
			int nWidth = img.Width;
			int nHeight = img.Height;
			ImageAttributes attribs = new ImageAttributes();
			attribs.SetColorMatrix(createGrayMatrix());

			Bitmap bmp = new Bitmap(nWidth, nHeight);
			Graphics g = Graphics.FromImage(bmp);

			// Draws through the gray matrix into a new bitmap of the same size.
			g.DrawImage(img,
				new Rectangle(0, 0, nWidth, nHeight),
				0, 0, img.Width, img.Height,
				GraphicsUnit.Pixel,
				attribs);

			g.Dispose();
			return bmp;
		}

		public static void drawSysTransImg(Graphics g, Image img, Rectangle r) {
			g.DrawImage(img, r, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, DEF_SYS_TRANS_ATTRS);
		}

		public static void drawImageCentered(Graphics g, Image img, Rectangle r, float alpha) {
			ImageAttributes ia = new ImageAttributes();
			ia.SetColorMatrix(createAlphaMatrix(alpha), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			drawImageCentered(g, img, r, ia);
		}
		public static void drawImageCentered(Graphics g, Image img, Rectangle r, ImageAttributes ia) {
			// The offsets add 1 after centering, so a 16-pixel image in a 20-pixel rectangle
			// starts 3 pixels in. An image larger than r gets negative offsets and spills outside
			// it.
			int ofx = (r.Width - img.Width) / 2 + 1;
			int ofy = (r.Height - img.Height) / 2 + 1;

			g.DrawImage(img,
					new Rectangle(r.X + ofx, r.Y + ofy, img.Width, img.Height),
					0, 0, img.Width, img.Height,
					GraphicsUnit.Pixel,
					ia);
		}
		/// <summary>
		/// Draw an image with transparency
		/// </summary>
		public static void drawImage(Graphics g, Image img, object dest, Rectangle rSrc, float alpha) {
			ImageAttributes ia = new ImageAttributes();

			ia.SetColorMatrix(createAlphaMatrix(alpha), ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
			drawImage(g, img, dest, rSrc, ia);
		}
		public static void drawImage(Graphics g, Image img, object dest, Rectangle rSrc, ImageAttributes ia) {
			Rectangle rDest;

			// A Rectangle is used as given and a Point draws at native size. Anything else,
			// including null, draws at the origin at native size.
			if(dest is Rectangle)
				rDest = (Rectangle)dest;
			else if(dest is Point)
				rDest = new Rectangle((Point)dest, img.Size);
			else
				rDest = new Rectangle(0, 0, img.Width, img.Height);

			// An empty source rectangle means the whole image.
			if(rSrc.IsEmpty) {
				g.DrawImage(img,
						rDest,
						0, 0, img.Width, img.Height,
						GraphicsUnit.Pixel,
						ia);
			}
			else {
				g.DrawImage(img,
						rDest,
						rSrc.X, rSrc.Y, rSrc.Width, rSrc.Height,
						GraphicsUnit.Pixel,
						ia);
			}
		}
		#endregion

		public static bool swapControls(Control c0, Control c1) {
			Control p = c0.Parent;
			
			// Both controls must share a non-null parent.
			if(p==null || p != c1.Parent)
				return false;

			p.SuspendLayout();
			int nC0 = p.Controls.IndexOf(c0);
			int nC1 = p.Controls.IndexOf(c1);
			// These two moves swap the controls and leave the others in place. For [A,B,C],
			// swapping A and C gives [B,C,A], then [C,B,A]. This changes z-order and docking
			// order.
			p.Controls.SetChildIndex(c0, nC1);
			p.Controls.SetChildIndex(c1, nC0);
			p.ResumeLayout(true);
			return true;
		}

		#region Color-related utilities

		/// <summary>
		/// This will iterate up the parent hierarchy until the backcolor is not the 'null' color (i.e. transparent).
		/// This is the most accurate way to deal with Panels (and their nonsensical backcolors)
		/// </summary>
		public static Color queryBackColor(Control c) {
			// Walks up while a parent exists, skipping Empty and Transparent. The topmost
			// control's own color is never checked, so a parentless control always yields
			// Color.Empty.
			while(c.Parent != null) {
				Color bk = c.BackColor;
				if(bk != Color.Empty && bk != Color.Transparent) {
					return bk;
				}
				c = c.Parent;
			}
			return Color.Empty;
		}
		/// <summary>
		/// Clears the graphics with the queried back color of the control (typically used in paint routines)
		/// </summary>
		public static void blank(Control c, Graphics g) {
			// Clears with Color.Empty when no ancestor supplies a color.
			g.Clear(queryBackColor(c));
		}

		#endregion

		/// <summary>
		/// Translates a ContentAlignment into the alignments of a StringFormat
		/// </summary>
		public static StringFormat initStringFormat(StringFormat f, ContentAlignment ca) {
			// Mutates and returns f. Values other than the nine single alignments leave f
			// unchanged.
			switch(ca) {
			case ContentAlignment.BottomLeft:
				f.Alignment = StringAlignment.Near;
				f.LineAlignment = StringAlignment.Far;
				break;
			case ContentAlignment.BottomCenter:
				f.Alignment = StringAlignment.Center;
				f.LineAlignment = StringAlignment.Far;
				break;
			case ContentAlignment.BottomRight:
				f.Alignment = StringAlignment.Far;
				f.LineAlignment = StringAlignment.Far;
				break;
			case ContentAlignment.MiddleLeft:
				f.Alignment = StringAlignment.Near;
				f.LineAlignment = StringAlignment.Center;
				break;
			case ContentAlignment.MiddleCenter:
				f.Alignment = StringAlignment.Center;
				f.LineAlignment = StringAlignment.Center;
				break;
			case ContentAlignment.MiddleRight:
				f.Alignment = StringAlignment.Far;
				f.LineAlignment = StringAlignment.Center;
				break;
			case ContentAlignment.TopLeft:
				f.Alignment = StringAlignment.Near;
				f.LineAlignment = StringAlignment.Near;
				break;
			case ContentAlignment.TopCenter:
				f.Alignment = StringAlignment.Center;
				f.LineAlignment = StringAlignment.Near;
				break;
			case ContentAlignment.TopRight:
				f.Alignment = StringAlignment.Far;
				f.LineAlignment = StringAlignment.Near;
				break;
			}
			return f;
		}
	}
}
