/*
 * Wraps a Windows Forms combo box so that it tracks whether its text or its selection changed
 * since they were last checked, blocks editing while read-only, and reports which drop-down item
 * the cursor is over. The text and selection change overrides set the TextModified and SelModified
 * flags, and checkTextModified and checkSelModified read and clear them. Hover detection runs from
 * WndProc when the list box asks for its colours: the cursor position and the list's vertical
 * scroll position are mapped to an item index, and OnHover fires when that index changes. When
 * BWSubsys.NATIVE_SIZE_PATCH is on, SetBoundsCore derives an item height and applySizePatch sends
 * it to the native control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AlnoLio
{
	public class ChoiceHoverEventArgs : EventArgs
	{
		public int ItemIndex
		{
			get { return _itemIndex; }
			set { _itemIndex = value; }
		}
		/// <summary>
		/// Holds the cursor's X and the top edge of the hovered item, both in the combo box's
		/// client coordinates.
		/// </summary>
		public Point ItemOffset
		{
			get { return _itemOffset; }
			set { _itemOffset = value; }
		}

		private int _itemIndex = 0;
		private Point _itemOffset = Point.Empty;
}

	[Designer("AlnoLio.Design.BWCtrlDesigner, AlnoLio.Design")]
	internal class BWChoiceCtrl : System.Windows.Forms.ComboBox, IfcTextInputWidget
	{   
		const int EC_LEFTMARGIN = 0x1;
		const int EC_RIGHTMARGIN = 0x2;
		const int EM_SETMARGINS = 211;
		const int WM_PAINT = 0x000F;
		const int WM_COMMAND = 0x0111;
		const int WM_CTLCOLORLISTBOX = 0x0134;
		bool _textmodified;
		bool _selmodified;
		bool _readOnly;
		/// <summary>
		/// Set in SetBoundsCore. While it is -1, applySizePatch sends nothing.
		/// </summary>
		private int _fixedHeight = -1;
		/// <summary>
		/// Cached native combo info. Its hwndCombo stays zero until getComboHandle first fills it
		/// during painting.
		/// </summary>
		private Win32.COMBOBOXINFO _cbi = new Win32.COMBOBOXINFO();
		internal BWTextInputFilter _fc = null;
        /// <summary>
        /// _hscrollPos holds the list's scroll position from the previous hover check, so a change
        /// can be detected. _hxFactor is the horizontal cursor nudge, and its sign flips after each
        /// use.
        /// </summary>
        private int _hscrollPos = 0, _hxFactor = 0;

		#region Hover events
		public event HoverEventHandler OnHover;
		public delegate void HoverEventHandler(object sender, ChoiceHoverEventArgs e);
        #endregion

		#region IfcTextInputWidget
		public BWTextInputFilter Filter
		{
			get { return this._fc; }
			set { this._fc = value; }
		}

        string IfcTextInputWidget.SelectedText
        { 
            get { return base.SelectedText; }
            set { base.SelectedText = value; }
        }
        int IfcTextInputWidget.SelectionStart
        {
            get { return base.SelectionStart; }
            set { base.SelectionStart = value; }
        }
        int IfcTextInputWidget.SelectionLength
        {
            get { return base.SelectionLength; }
            set { base.SelectionLength = value; }
        }

        public bool TextModified
		{
			get { return this._textmodified; }
			set { this._textmodified = value; }
		}

		public bool ReadOnly
		{
			get { return this._readOnly; }
			set 
			{ 
				_readOnly = value;
				// Clearing ReadOnly leaves the background colour as it is.
				if (this._readOnly) BackColor = SystemColors.Control;
			}
		}

		public bool SelModified
		{
			get { return this._selmodified; }
			set { this._selmodified = value; }
		}
		#endregion

		public override String Text
		{
			get 
			{ 
				// Reading base.Text can throw. The error is logged and an empty string is
				// returned.
				try
				{
					return base.Text;
				}
				catch(Exception x)
				{
					BWLog.error("Choice text exception", x);

					return string.Empty;
				} 
			}
			set 
			{ 
				base.Text = value;
			}
		}
       
        protected override CreateParams CreateParams
        {
            get
            {
                return base.CreateParams;
            }
        }

        public BorderStyle BorderStyle
        {
            set
            {
                if(value == BorderStyle.None) FlatStyle = FlatStyle.Flat;
            }
        }

        public override Color BackColor
        {
            get { return base.BackColor; }
            set 
            {
                // Height is read before the colour change and written back if the change altered
                // it, so the control keeps its size.
                int h = Height;
                base.BackColor = value;
                if (h != Height) Height = h;

            }
        }

		public int TextLength
		{
			get{ return Text.Length; }
		}

		public BWChoiceCtrl()
		{
			_cbi = new Win32.COMBOBOXINFO();
			// GetComboBoxInfo requires cbSize to hold the structure's size before it fills the
			// rest.
			_cbi.cbSize = Marshal.SizeOf(_cbi);
            if(BWSubsys.DOUBLE_BUFFERED)
            {
                this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
                this.DoubleBuffered = true;
            }
        }


		private void buttonLeft()
		{
			int exstyle = Win32.GetWindowLong(base.Handle,Win32.GWL_EXSTYLE);
			exstyle |= 0x1000;
			Win32.SetWindowLong(base.Handle,Win32.GWL_EXSTYLE,exstyle);
		}


		protected void OnHoverChanged(ChoiceHoverEventArgs e)
		{
			OnHover(this,e);
		}

		#region IfcTextInputWidget
		public bool checkTextModified()
		{
			// Read-and-reset: it returns true once per change, and a second call with no new
			// change returns false.
			if(TextModified){TextModified = false; return true;}
			else return false;
		}

		public bool checkSelModified()
		{
			if(SelModified){SelModified = false; return true;}
			else return false;
		}

        internal void applySizePatch()
        {
           if (BWSubsys.NATIVE_SIZE_PATCH && _fixedHeight > -1)
           {
               // With a wParam of -1, CB_SETITEMHEIGHT sets the height of the selection field
               // rather than of the list items.
               Win32.SendMessage(base.Handle, Win32.CB_SETITEMHEIGHT, new IntPtr(-1), new IntPtr(_fixedHeight));
           }
       }

		#endregion
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			base.SetBoundsCore(x, y, width, height, specified);

			if((specified & BoundsSpecified.Height) > 0)
			{
                if(BWSubsys.NATIVE_SIZE_PATCH)
                {
                    // Example: with height 24, Margin.Vertical 6 and Border3DSize.Height 2, the
                    // borders are 4 and the fixed height is 14. An extended border of width 1
                    // gives borders of 2 and a fixed height of 16. The result is never below 0.
                    int borders = 2 * SystemInformation.Border3DSize.Height;
                    BWExtBorder b;
                    if(BWExtBorder.getExt(this, out b))
                    {
                        borders = 2 * b._width;
                    }

                    _fixedHeight = Math.Max(height - base.Margin.Vertical - borders, 0);
                    applySizePatch();
                }
            }
		}

        int _hIdx = -1;
        protected override void OnDropDown(EventArgs e)
        {
            // Resetting this makes the first hover after the list opens always raise OnHover, even
            // over the item reported last time.
            _hIdx = -1;
            base.OnDropDown(e);
        }

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);

            try
            {
                BWDialog d = Tag != null ? ((Tag as BWCtrl).Dialog) : null;
                if(d != null)
                {
                    // When this control is the dialog's deferred focus target, the caret moves to
                    // the end of the text with no selection.
                    if(BWReference.getTarget<Control>(d._updateDeferredFocus) == this)
                    {
                        Select(TextLength, 0);
                    }
                }
            }
            catch(ArgumentException)
            {
                //to be ignored
            }
		}


        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            //emulating grayed text in TextBox
            if (!Focused && Enabled && String.IsNullOrEmpty(Text))
            {
                // The control is repainted only when it is unfocused, enabled and empty, and its
                // owning BWChoice has a hint.
                if (Tag != null && !String.IsNullOrEmpty((Tag as BWChoice).Hint))
                {
                    Refresh();
                }
            }
        }

		protected override void OnSelectedValueChanged(EventArgs e)
		{
			// Changes made while the owning BWCtrl is inside its event filter leave both flags
			// untouched. Otherwise a selection marks the selection as changed and clears the text
			// flag.
			if(Tag is BWCtrl && !(Tag as BWCtrl)._inEvtFilter) 
			{	//NOTE: exclude text changed triggered by BWEventHandler.setUIAttribute
				TextModified = false;
				SelModified = true;
			}

			base.OnSelectedValueChanged(e);
        }

		protected override void OnTextChanged(EventArgs e)
		{
			if(Tag is BWCtrl && !(Tag as BWCtrl)._inEvtFilter) 
			{	//NOTE: exclude text changed triggered by BWEventHandler.setUIAttribute
				TextModified = true;
			}
			base.OnTextChanged(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// In read-only mode Delete is swallowed here, and other keys go on to base.
			if(_readOnly) {if(e.KeyData == Keys.Delete){e.Handled = true; return;}}
			BWSysUtils.suppressKeyEnterBing(e);
			base.OnKeyDown(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// In read-only mode every press is swallowed unless Control is held and the character
			// is 0x03. The else belongs to the inner if.
			if(_readOnly) 
				if(Control.ModifierKeys != Keys.Control){e.Handled = true; return;}
				else if(e.KeyChar != 0x03){e.Handled = true; return;}
			// The input filter sees each key before the carriage return check and the base combo
			// box.
			if(_fc != null) _fc.checkMatch(this, e);
			// A carriage return is marked handled and never reaches the base combo box.
			if(e.KeyChar == '\r') e.Handled = true; 
			else base.OnKeyPress(e);
		}


		protected override void Dispose(bool disposing)
		{
			// Event handlers and items are released before base disposal.
			Events.Dispose();
			Items.Clear();

            base.Dispose(disposing);
		}

		IntPtr getComboHandle()
		{
			// The native info is fetched only once, and later calls return the cached handle.
			if(_cbi.hwndCombo == IntPtr.Zero) 
			{
				Win32.GetComboBoxInfo(this.Handle, ref _cbi);
			}

			return _cbi.hwndCombo;
			
		}

		private int getItemYOffset(int idx)
		{
            // Example: with Height 21 and items 15 px high, idx 2 gives 21 + 15 + 15 = 51, the top
            // of item 2 measured from the control's top.
            int iY = this.Height;
			for(int i = 0; i < idx; i++) iY += GetItemHeight(i);
            return iY;
		}

		private bool handleHoverEvent(Message m)
		{
            if (OnHover == null) return false;

            Point p = PointToClient(Cursor.Position);
            int x = p.X;
            // y becomes the cursor's offset from the top of the dropped list. A negative value
            // means the cursor is above the list, and no hover is reported.
            int y = p.Y - this.Size.Height - 1; // accounting 1px border ?
            if (y < 0) return false;
            int idx = 0;
            int iY = 0;
            // Example: with Height 21 and cursor y 50, y is 28. With 15 px items, item 0 covers
            // 0–14 and item 1 covers 15–29, so idx is 1 and p.Y becomes 15 + 21 = 36.
            while (idx < Items.Count)
            {
                int h = GetItemHeight(idx);
                if (iY + h > y)
                {
                    p.Y = iY + this.Height;
                    break;
                }
                iY += h;
                idx++;
            }

            // map to scroll pos
            Win32.ScrollInfoStruct sI = new Win32.ScrollInfoStruct();
            sI.fMask = Win32.SIF_POS | Win32.SIF_TRACKPOS | Win32.SIF_RANGE | 0x2;
            sI.cbSize = Marshal.SizeOf(sI);
            int gotScroll = 0;
            gotScroll = Win32.GetScrollInfo(m.LParam, Win32.SB_VERT, ref sI);
            if (gotScroll > 0)
            {
                // Adding the track position makes the index count from the first item instead of
                // the first visible row. For example, row 1 with track position 3 gives item 4.
                idx += sI.nTrackPos;
            }

            // With the cursor below the last item the loop leaves idx at Items.Count, and this
            // clamps it to the last item.
            int hIdx = Math.Min(Items.Count - 1, idx);
            // Only the item the list currently marks as selected is reported. For any other
            // position the method returns false and nothing fires.
            if (hIdx != this.SelectedIndex) return false;

            if (hIdx != _hIdx)
            {
                _hIdx = hIdx;
                ChoiceHoverEventArgs choiceHoverEventArgs = new ChoiceHoverEventArgs();
                choiceHoverEventArgs.ItemIndex = _hIdx;
                choiceHoverEventArgs.ItemOffset = p;
                OnHoverChanged(choiceHoverEventArgs);
            }

            // circumvent missing arrow-key based selection events
            if (_hscrollPos != sI.nPos)
            {
                Cursor.Position = new Point(Cursor.Position.X + _hxFactor, Cursor.Position.Y);
                _hxFactor = -_hxFactor;
            }
            _hscrollPos = sI.nPos;

            return true;
        }

        
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                // For this message LParam is the drop-down list box's handle, which
                // handleHoverEvent passes to GetScrollInfo. The message still continues to normal
                // processing.
                case WM_CTLCOLORLISTBOX:
                    handleHoverEvent(m);
                    break;

                case WM_PAINT:
                    // Each paint caches the combo handle and collapses any selection to a caret at
                    // its start.
                    getComboHandle();
                    int selStart = SelectionStart >= 0 ? SelectionStart : 0;
            
                    Select(selStart, 0);
                    break;

                case WM_COMMAND:
                    // In read-only mode WM_COMMAND is answered with zero and never reaches the
                    // base combo box.
                    if (_readOnly)
                    {
                        m.Result = IntPtr.Zero;
                        return;
                    }
                    break;

            }

            // base.WndProc runs only when preProcessMsg returns false. The handle passed in stays
            // zero until the first paint has cached it.
            if (!BWCtrl.preProcessMsg(_cbi.hwndCombo, this, ref m)) 
                base.WndProc(ref m);
        }
	}
}
