using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Timers;

namespace AlnoLio
{
	/// <summary>
	/// Provide a control which contains additional controls
	/// </summary>
	[Designer("AlnoLio.Design.BWCompoundDesigner, AlnoLio.Design")]
	public class BWCompoundCtrl : Panel
	{
		/// <summary>
		/// One-shot scroll position used by the next ScrollToControl call, which then clears it
		/// back to empty.
		/// </summary>
		internal Point IOffset;

		/// <summary>
		/// Return the back color
		/// Although for compounds it makes little sense to have them transparent,
		/// derogatorily the back color must be ARGB! Incorrect alpha produces arbitrary results
		/// in presentation.
		/// </summary>
		public override Color BackColor
		{
			// Returns the cached colour, which is the opaque host colour, the class default or the
			// first parent colour with nonzero alpha found by applyParentBackground.
			get { return _cbSet; }
			set { _cbSet = value; _cbOwn = value;	}
		}
		
		protected override Size DefaultSize
		{
			get { return base.DefaultSize; }
		}

		public BWCompoundCtrl()
		{
			IOffset = Point.Empty;
			ResizeRedraw = true;

			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			// Double buffering with UserPaint and AllPaintingInWmPaint makes all background
			// drawing go through OnPaintBackground during WM_PAINT.
			if (BWSubsys.DOUBLE_BUFFERED)
			{
				SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
				DoubleBuffered = true;
			}
		}

		internal int _scrollPol = 0;
		private int _syMargin = 0;
		private Color _cbSet = BWSubsys.CompoundBackgroundColor;
		private Color _cbOwn = Color.Empty;

		/// <summary>
		/// Maps the policy to _scrollPol: horizontal 1, vertical 2, both 3. The value "none" and
		/// unknown values leave _scrollPol as it was. syMargin is stored either way and later
		/// applied as the vertical auto-scroll margin while tabbing.
		/// </summary>
		internal void setScrollPolicy(string pol, int syMargin)
		{
			if (BWSysUtils.equalsIgnoreCase(pol, "none"))
			{
				AutoScroll = false;
				HorizontalScroll.Enabled = false;
				VerticalScroll.Enabled = false;
			}
			else if (BWSysUtils.equalsIgnoreCase(pol, "horizontal"))
			{
				_scrollPol = 1;
				AutoScroll = true;
				VerticalScroll.Enabled = false;
			}
			else if (BWSysUtils.equalsIgnoreCase(pol, "vertical"))
			{
				_scrollPol = 2;
				HorizontalScroll.Enabled = false;
				AutoScroll = true;
			}
			else if (BWSysUtils.equalsIgnoreCase(pol, "both"))
			{
				_scrollPol = 3;
				AutoScroll = true;
			}

			_syMargin = syMargin;
		}

		public void handleAdjust()
		{
			if (_scrollPol > 0)
			{
			}
		}

		protected override void WndProc(ref Message m)
		{
			// BWCtrl.preProcessMsg may consume the message; the base handler then never sees it.
			if (!BWCtrl.preProcessMsg(this, ref m))
				base.WndProc(ref m);
		}

		/// <summary>
		/// Decides where the panel scrolls when a child gets focus. A pending IOffset wins, and it
		/// is used only once. Outside keyboard tabbing the view stays where it is, so mouse focus
		/// never jumps the scroll position.
		/// </summary>
		protected override Point ScrollToControl(Control activeControl)
		{
			Point inOffset;

			if (!IOffset.IsEmpty)
			{
				inOffset = IOffset;
				IOffset = Point.Empty;
				return inOffset;
			}

			if (!Win32.IsTabbing)
				return DisplayRectangle.Location;

			if (Win32.IsTabbing)
			{
				// On the last tab stop, the margin is dropped so the end of the content can be
				// reached. Otherwise _syMargin keeps some space below the focused control.
				if (BWSysUtils.getNextTab(this, activeControl) == null)
				{
					BWSysUtils.handleScrolled(this, 2);
					if (AutoScrollMargin.Height > 0)
						SetAutoScrollMargin(0, 0);
				}
				else
				{
					if (AutoScrollMargin.Height != _syMargin)
						SetAutoScrollMargin(0, _syMargin);
				}
			}

			// Any ancestor BWCtrl that has ScrollToFocus turned off keeps the current scroll
			// position for every control nested inside it.
			for (Control p = activeControl; p != null; p = p.Parent)
				if (p.Tag != null && p.Tag is BWCtrl)
				{
					BWCtrl b = (BWCtrl)p.Tag;
					if (!b.ScrollToFocus)
					{
						return AutoScrollPosition;
					}
				}

			inOffset = base.ScrollToControl(activeControl);
			return inOffset;
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			// A plain click on the panel itself takes no focus, so a focus change is signalled
			// explicitly.
			BWSysUtils.pretendFocusChange(this);
		}

		protected override void OnScroll(ScrollEventArgs se)
		{
			base.OnScroll(se);
			BWSysUtils.handleScrollChange(this, se);
		}

		/*
		 Background color may get set by a stylesheet class or by the host. In addition transparency
		 (alpha < 1) may be specified in effect taking the color of a parent (or its parent) This
		 is done on demand and cached.
		 */
		private void applyParentBackground()
		{
			DateTime start, stamp;

			// A background set by a stylesheet takes priority, so the parent colour is not
			// inherited then.
			if (Tag is BWCtrl)
			{
				BWCtrl b = (BWCtrl)Tag;
				if (b.Style != null)
				{
					if (b.Style.Background != Color.Empty)
					{
						return;
					}
				}
			}
			
			// An opaque colour set by the host is kept as is.
			if (_cbOwn.A == 255)
				return;

			start = DateTime.Now;
			// Walks outward and takes the first ancestor colour with any alpha. If every ancestor
			// is fully transparent, _cbSet keeps its previous value.
			for (Control p = Parent; p != null; p = p.Parent)
			{
				if (p.BackColor.A > 0)
				{
					_cbSet = p.BackColor;
					break;
				}
			}
			stamp = DateTime.Now;
		}

		protected override void OnParentChanged(EventArgs e)
		{
			this.applyParentBackground();
			base.OnParentChanged(e);
		}

		protected override void OnParentBackColorChanged(EventArgs e)
		{
			this.applyParentBackground();
			base.OnParentBackColorChanged(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (Tag is BWCtrl)
			{
				BWCtrl b = (BWCtrl)Tag;
				if (b.Style != null)
				{
					// A null brush means the style has no fill, so painting falls back to the base
					// background.
					using (Brush brush = b.Style.createBrush(this.Width, this.Height))
					{
						if (brush != null)
						{
							e.Graphics.FillRectangle(brush, e.ClipRectangle);
							return;
						}
					}
				}
			}

			base.OnPaintBackground(e);
		}

		protected override void Dispose(bool disposing)
		{
			// Releases any event handlers still attached before the base teardown runs.
			Events.Dispose();

			base.Dispose(disposing);
		}
	}

	public class BWCompoundLayouter
	{
		/// <summary>
		/// Computes the bounds of one element relative to the previous one. It returns false,
		/// leaving bounds and prevBounds unchanged, when the element has no layout or is excluded.
		/// Only the first placed element gets the full scroll offset. Later ones keep it only on
		/// axes where they do not flow from their predecessor, because a flowing axis already
		/// inherits the shift through prevBounds.
		/// </summary>
		public static bool getBounds(BWElement be, Size css, ref Rectangle bounds, ref Rectangle prevBounds, ref bool first, int xo, int yo)
		{
			if (be.Layout == null)
				return false;

			if (be.Layout.isExcluded())
				return false;

			bounds = be.Layout.getRelBounds(css, prevBounds);

			if (xo != 0 || yo != 0)
			{
				if (first)
				{
					bounds.Offset(-xo, -yo);
					first = false;
				}
				else
				{
					bounds.Offset(be.Layout.isXFlow() ? 0 : -xo, be.Layout.isYFlow() ? 0 : -yo);
				}
			}

			prevBounds = bounds;
			return true;
		}

		public static Point boundsTraverse
		(
			ICollection<BWElement> col,
			Control parent,
			Size clientSize,
			bool useOffsets,
			BoundsTraverseDelegate bb
		)
		{
			Rectangle chainBounds = Rectangle.Empty;
			Rectangle lastBounds = Rectangle.Empty;
			bool isFirst = true;
			
			// Scroll values let the layout use visible coordinates; for example,
			// VerticalScroll.Value 40 moves a non-flowing element at y=100 to y=60.
			int xOffset = (parent != null && useOffsets) ? (parent is ScrollableControl ? ((ScrollableControl)parent).HorizontalScroll.Value : 0) : 0;
			int yOffset = (parent != null && useOffsets) ? (parent is ScrollableControl ? ((ScrollableControl)parent).VerticalScroll.Value : 0) : 0;

			if (col != null)
			{
				foreach (BWElement b in col)
				{
					if (getBounds(b, clientSize, ref chainBounds, ref lastBounds, ref isFirst, xOffset, yOffset))
					{
						// A true return from the callback stops traversal. On false, the callback
						// may have changed the bounds, and the changed value becomes the reference
						// for the next element.
						if (bb(b, ref chainBounds, xOffset, yOffset))
						{
							break;
						}
						else
						{
							lastBounds = chainBounds;
						}
					}
				}
			}

			return new Point(xOffset, yOffset);
		}
	
		/// <summary>
		/// Runs the same chain as boundsTraverse, with no callback, and appends newElem last. If
		/// newElem is excluded or has no layout, the result is the last placed element's bounds, or
		/// Rectangle.Empty when none was placed.
		/// </summary>
		public static Rectangle guessInitBounds
		(
			BWElement newElem,
			ICollection<BWElement> col,
			Control parent,
			Size clientSize,
			bool useOffsets
		)
		{
			Rectangle chainBounds = Rectangle.Empty;
			Rectangle lastBounds = Rectangle.Empty;
			bool isFirst = true;
			
			int xOffset = (parent != null && useOffsets) ? (parent is ScrollableControl ? ((ScrollableControl)parent).HorizontalScroll.Value : 0) : 0;
			int yOffset = (parent != null && useOffsets) ? (parent is ScrollableControl ? ((ScrollableControl)parent).VerticalScroll.Value : 0) : 0;

			if (col != null)
			{
				foreach (BWElement b in col)
				{
					getBounds(b, clientSize, ref chainBounds, ref lastBounds, ref isFirst, xOffset, yOffset);
				}
			}

			if (newElem != null)
			{
				getBounds(newElem, clientSize, ref chainBounds, ref lastBounds, ref isFirst, xOffset, yOffset);
			}

			return chainBounds;
		}
	}
}
