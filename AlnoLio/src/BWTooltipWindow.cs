using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
	/// <summary>
	/// The message filter is registered only in detail mode, where an outside click is what closes
	/// the window.
	/// </summary>
	internal class BWTooltipWindow : ShadowedForm, IMessageFilter
	{
		private ScrollBar _vScroll;
		private Label _textLabel;
		internal bool _detailMode;

		private const int RESIZE_HANDLE_SIZE = 16;

		internal BWTooltipWindow(string text)
		{
			AutoScaleMode = AutoScaleMode.None;
			AutoSize = false;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			BackColor = BWSubsys.BToolTipsBackground;

			_textLabel = new Label();
			_textLabel.Name = "Text";
			_textLabel.Font = BWSubsys.BToolTipsFont;
			_textLabel.Text = text;
			_textLabel.ForeColor = BWSubsys.BToolTipsForeground;
			_textLabel.BackColor = Color.Transparent;
			_textLabel.Dock = DockStyle.None;

			_vScroll = new VScrollBar();
			_vScroll.Scroll += _vScroll_Scroll;

			// A height of 0 leaves the height free, so the text wraps at BToolTipsPreferredWidth.
			Size preferredSize = _textLabel.GetPreferredSize(new Size(BWSubsys.BToolTipsPreferredWidth, 0));

			StartPosition = FormStartPosition.Manual;
			var p = Cursor.Position;
			FormBorderStyle = FormBorderStyle.None;
			MinimumSize = new Size(10, 10);

			// Placed 20 px below the cursor with 5 px extra on each side; a 200x40 label at cursor
			// (100,100) gives bounds (100,120,205,45).
			Rectangle bounds = new Rectangle(p.X, p.Y + 20, preferredSize.Width + 5, preferredSize.Height + 5);

			// Make tooltip visible on screen
			Screen containingScreen = Screen.FromPoint(p);
			Rectangle workingArea = containingScreen.WorkingArea;
			// Only the right and bottom edges are pulled back into the working area.
			if (workingArea.Right < bounds.Right)
				bounds.X = workingArea.Right - bounds.Width;
			if (workingArea.Bottom < bounds.Bottom)
				bounds.Y = workingArea.Bottom - bounds.Height;

			Controls.Add(_textLabel);
			Bounds = bounds;
			_detailMode = false;

		}

		/**
		 * fires when an attached vertical scrollbar is scrolled.
		 */
		private void _vScroll_Scroll(object sender, ScrollEventArgs e)
		{
			// A negative offset slides the label up; x stays at the same 3 px margin OnLayout
			// uses.
			_textLabel.Location = new Point(3, -e.NewValue);
		}

		/** switch to display a detail description that shows up upon mouse-down
		 */
		internal void setDetailMode(string txt, int width, int height)
		{
			_detailMode = true;
			_textLabel.Text = txt;

			// Size and scrollbar are set only on the first switch; later calls change only the
			// text.
			if (!Controls.Contains(_vScroll))
			{
				Width = width;
				Height = height;
				Controls.Add(_vScroll);
			}

			Application.RemoveMessageFilter(this);
			Application.AddMessageFilter(this);
		}

		/**
		 * resize and position controls
		 */
		protected override void OnLayout(LayoutEventArgs levent)
		{
			int vScrollWidth = RESIZE_HANDLE_SIZE;
			int textLabelWidthCorrection = 0;

			// Setting the label's bounds below raises layout for the label, and this return keeps
			// that from running again.
			if (levent.AffectedControl == _textLabel)
				return;

			if (_detailMode && _vScroll != null && Controls.Contains(_vScroll))
			{
				textLabelWidthCorrection = vScrollWidth;
				_vScroll.Bounds =
					new Rectangle(Width - vScrollWidth - 1, 1, vScrollWidth, Height - RESIZE_HANDLE_SIZE);
			}

			if (_textLabel != null)
			{
				Size preferredSize = _textLabel.GetPreferredSize(new Size(Width - textLabelWidthCorrection - 5, 0));

				_textLabel.Bounds = new Rectangle(3, 0, preferredSize.Width, Math.Max(Height, preferredSize.Height));
			}

			// after the text label has been resized to fit the new content, update the scrollbar
			if (textLabelWidthCorrection > 0)
			{
				_vScroll.Value = 0;
				// Overflow plus 8: a 300 px label in a 200 px window gives Maximum 108; every
				// layout resets the scroll position.
				_vScroll.Maximum = _textLabel.Height - Height + 8;
			}
		}

		/**
		 * in detail mode, this window must not be closed by mouse-over - so we ignore the Closing event
		 */
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			// PreFilterMessage clears the flag before closing, so closing goes ahead only from an
			// outside click.
			if (_detailMode)
				e.Cancel = true;
			else
				Application.RemoveMessageFilter(this);
		}

		/**
		 * paint the window border
		 * adjust the size grip to the new position
		 */
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (_detailMode)
				ControlPaint.DrawSizeGrip(e.Graphics, BackColor, Width - RESIZE_HANDLE_SIZE,
					Height - RESIZE_HANDLE_SIZE, RESIZE_HANDLE_SIZE, RESIZE_HANDLE_SIZE);
		}


		protected override void WndProc(ref Message m)
		{
			bool suppressEvent = false;

			switch (m.Msg)
			{
				case PInvoke.WM_SIZE:
					Invalidate(); // otherwise the resize handle will not move with the window
					break;
				case PInvoke.WM_NCHITTEST:
				case PInvoke.WM_MOUSEMOVE:
					var clientSize = Size;
					var winPos = new Point((int)m.LParam);
					var controlPos = PointToClient(winPos);
					var resizeClient = new Rectangle(clientSize.Width - RESIZE_HANDLE_SIZE,
						clientSize.Height - RESIZE_HANDLE_SIZE, RESIZE_HANDLE_SIZE, RESIZE_HANDLE_SIZE);
					if (resizeClient.Contains(controlPos))
					{
						// report that the point is in the resize corner
						m.Result = (IntPtr)PInvoke.HTBOTTOMRIGHT;
						// Skipping base keeps the HTBOTTOMRIGHT result, which lets Windows run the
						// resize drag.
						suppressEvent = true;
					}
					break;
			}

			if (!suppressEvent)
				base.WndProc(ref m);
		}

		protected override void DefWndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case PInvoke.WM_MOUSEACTIVATE:
					// Clicks never activate the window, so focus stays where it was.
					m.Result = (IntPtr)PInvoke.MA_NOACTIVATE;
					return;
			}
			base.DefWndProc(ref m);
		}

		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg == PInvoke.WM_LBUTTONDOWN)
			{
				var mousePos = PointToClient(Control.MousePosition);
				// Any click outside the scrollbar closes it, including one on the text; returning
				// false still delivers the click.
				if (!_vScroll.Bounds.Contains(mousePos))
				{
					_detailMode = false;
					Close();
				}
			}
			return false;
		}
	}

	public class ShadowedForm : Form
	{
		const int
		CS_DROPSHADOW = 0x00020000,
		   WS_CLIPSIBLINGS = 0x04000000;
		const int
		WS_EX_TOOLWINDOW = 0x00000080,
		   WS_EX_NOACTIVATE = 0x08000000;
		internal ShadowedForm()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ClassStyle |= CS_DROPSHADOW;   // Enable drop shadow effect on the parent window

				// This replaces, not extends, the style, so every style the base form set is
				// dropped.
				cp.Style = WS_CLIPSIBLINGS;
				cp.ExStyle |= WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW;

				return cp;
			}
		}

		/**
		 * paint black frame
		 */
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.DrawRectangle(new Pen(Color.Black, 1), new Rectangle(0, 0, Width - 1, Height - 1));
		}


		/**
		 * resize and position embedded label - it so as to fill the whole form area.
		 */
		protected override void OnLayout(LayoutEventArgs levent)
		{
			if (Controls.Count > 0)
			{
				Control label = Controls[0];
				// BWTooltipWindow overrides OnLayout without calling this one.
				label.Bounds = new Rectangle(3, 3, Width - 5, Height - 5);
			}
		}

		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}
	}

}
