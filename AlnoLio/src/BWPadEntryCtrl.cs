/*
 * Bordered user control that hosts a borderless inner text box and forwards text, horizontal
 * alignment, colors and font to it. Layout passes, padding and font changes, and
 * vertical-alignment changes all rerun doLayoutContent. That method sizes the box to its preferred
 * height and places it at the top, center or bottom of the padded client area. A mouse capture
 * change moves focus to the inner box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio {
	public class BWPadEntryCtrl : UserControl {
		internal TextBox _tBox;

		#region Property Wrappers - Text
		[Browsable( true ), Category( "Mapping" ), 
		 Bindable( true ), EditorBrowsable( EditorBrowsableState.Always ), 
		 DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		public override string Text { get { return _tBox.Text; } set { _tBox.Text = value; } }
		[Browsable( true ), Category( "Mapping" ), Description( "Horizontal Text Alignment" )]
		public HorizontalAlignment TextAlign { get { return _tBox.TextAlign; } set { _tBox.TextAlign = value; } }
		BWVerticalAlignment _vAlign = BWVerticalAlignment.Center;
		[Browsable( true ), Category( "Mapping" ), Description( "Vertical Text Alignment" ), NotifyParentProperty( true ), RefreshProperties( RefreshProperties.All ) ]
		public BWVerticalAlignment VTextAlign { get { return _vAlign; } 
			set { _vAlign = value; doLayoutContent(); } }
		#endregion

		#region Property Overrides - BackColor, ForeColor
		public override System.Drawing.Color BackColor { get { return base.BackColor; } 
			set { 
				base.BackColor = value; _tBox.BackColor = value; 
				// On every set, writes the control name and the new color to the console, plus the
				// State of a BWCtrl when Tag holds one.
				Console.WriteLine( this.Name + " " + value + " " + ( this.Tag is BWCtrl ? ((BWCtrl)this.Tag).State : null ) ); } }
		public override System.Drawing.Color ForeColor { get { return base.ForeColor; } 
			set { base.ForeColor = value; _tBox.ForeColor = value; } }
       public override Font Font {  get { return base.Font; }
          set { base.Font = value; 
						_tBox.Font = value; 
						doLayoutContent();
      }
   }
   #endregion

		public BWPadEntryCtrl() {
			base.BorderStyle = BorderStyle.Fixed3D;
			base.Cursor = Cursors.IBeam;
			_tBox = new BWEntryCtrl();
			_tBox.BorderStyle = BorderStyle.None;
			// Sets the container's background through base to match the inner box, so the area
			// around it blends in without triggering the override's forwarding and console write.
			base.BackColor = _tBox.BackColor;
			base.Controls.Add( _tBox );
		}

		protected override void OnMouseCaptureChanged( EventArgs e ) {
			_tBox.Focus();
		}
		protected override void OnLayout( LayoutEventArgs levent ) {
			doLayoutContent();
		}
		protected override void OnPaddingChanged( EventArgs e ) {
			doLayoutContent();
			base.OnPaddingChanged( e );
		}

		protected override void OnLoad( EventArgs e ) {
			base.OnLoad( e );
		 // Once loaded, places the caret after the existing text with no selection.
		 _tBox.SelectionStart = Text.Length;
		 _tBox.DeselectAll();
		}

		private void doLayoutContent() {
			Size clSz = base.ClientSize;
			int iTxtY = base.Padding.Top;
		 switch ( _vAlign ) {
			 case BWVerticalAlignment.Top: break;
			 // Center ignores padding, e.g. client height 30 and preferred height 20 give y = 5.
			 case BWVerticalAlignment.Center: iTxtY = (clSz.Height - _tBox.PreferredHeight) / 2; break;
			 case BWVerticalAlignment.Bottom: iTxtY = clSz.Height - _tBox.PreferredHeight - base.Padding.Bottom; break;
			}
			// Width is the client width minus left and right padding; height is always the box's
			// preferred height, not the client height.
			_tBox.Bounds = new Rectangle( base.Padding.Left, iTxtY, clSz.Width - base.Padding.Left - base.Padding.Right, _tBox.PreferredHeight );
	  }
  }
}
