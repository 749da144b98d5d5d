/*
 * Declares a push button in two layers. BWButton holds the XML-serialized settings: default
 * button, flat style and an optional image. Once its control exists it applies these to a
 * BWButtonCtrl and maps the validate and clicked events to Click. BWButtonCtrl is the WinForms
 * button. It turns '~' into mnemonic markers, moves focus to itself before clicking, and releases
 * the form's AcceptButton on dispose.
 */
using System;

using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWButton : BWValCtrl
	{
		internal enum EventsSpec { none, validate, clicked  }
		/// <summary>
		/// Values match TextImageRelation (Overlay, ImageAboveText, TextAboveImage,
		/// ImageBeforeText, TextBeforeImage), so they are cast straight across.
		/// </summary>
		public enum ImageAlign { overlay = 0, top = 1, bottom = 2, left = 4, right = 8 }

		private bool _isDefBtn = false;
		private bool _flat = false;
		protected FlatStyle _flatStyle = FlatStyle.System;

		[XmlAnyElement("img", Namespace = BWEhtml.NS_URI)]
		public XmlNode img;

		[Description("Default button")]
		[Category("Misc")]
		[XmlAttribute("def", DataType = BWWSSchema.XS_BOOLEAN)]
		[DefaultValue(false)]
		public bool Default
		{
			get
			{
				return _isDefBtn;
			}
			set
			{
				// setDefault does nothing until the control exists and sits on a form, which is
				// why postInitialize applies it again.
				_isDefBtn = value;
				setDefault( value );
			}
		}

		[Description("Flat style")]
		[Category("Misc")]
		[XmlAttribute("flat", DataType = BWWSSchema.XS_BOOLEAN)]
		[DefaultValue(false)]
		public bool Flat
		{
			get
			{
				return _flat;
			}
			set
			{
				_flat = value;
			}
		}

		[Browsable(false)]
		[XmlAttribute("flatstyle")]
		public string SFlatStyle
		{
			get
			{
				// Returning null for System leaves the attribute out of the serialized XML.
				return _flatStyle !=  FlatStyle.System  ?   _flatStyle.ToString() : null;
			}
			set
			{
				BFlatStyle  = BWSysUtils.parseEnum<FlatStyle>( value, FlatStyle.System );
			}
		}

		[XmlIgnore]
		[Description("flat style")]
		[DisplayName("FlatStyle")]
		public FlatStyle BFlatStyle
		{
			get
			{
				if ( _ctrl != null )
					return getCtrl().FlatStyle;
				else
					return _flatStyle;
			}
			set
			{
				_flatStyle = value;
				if ( _ctrl != null )
					getCtrl().FlatStyle = value;
			}
		}

		public BWButton()
			: base()
		{
		}

		public override Type getCtrlType(ClientMode mode)
		{
			return typeof(BWButtonCtrl);
		}

		private BWButtonCtrl getCtrl()
		{
			return (BWButtonCtrl)_ctrl;
		}

		private void setDefault(bool b)
		{
			var ctrl = getCtrl();
			if (ctrl != null)
			{
				Form form = ctrl.FindForm();
				if (form != null)
				{
					form.AcceptButton = (b ? ctrl  : null);
				}
			}
		}

		public override void preInitialize(CreateContext ctx, Control c)
		{
			base.preInitialize(ctx,c);

			Button btn = getCtrl();

			// Flat set to true overrides any flatstyle attribute.
			BFlatStyle = _flat ? FlatStyle.Flat : _flatStyle;
			btn.FlatAppearance.BorderSize = 0;
			btn.FlatAppearance.BorderColor = btn.BackColor;
			btn.AutoEllipsis = true;
			btn.UseVisualStyleBackColor = true;
			btn.UseCompatibleTextRendering = true;

			if ( img != null )
			{
				Image image = Session.ImageCache.get( img );
				if (image != null)
				{
					// A System-styled button does not draw an Image, so the style is lowered to
					// Standard.
					if (btn.FlatStyle == FlatStyle.System) btn.FlatStyle = FlatStyle.Standard;
					btn.ImageAlign = XMLUtils.parseEnumAttr<ContentAlignment>( img, "ialign", ContentAlignment.MiddleCenter );
					btn.TextImageRelation = (TextImageRelation)  XMLUtils.parseEnumAttr<ImageAlign>( img, "align", ImageAlign.overlay );
					btn.Image = image;
				}
			}

			// Applied after the image so a plain style does not reset FlatStyle while an image is
			// present.
			onStyleChange(_style);

			if (_flat) btn.Cursor = Cursors.Hand;
		}

		protected override Boolean preloadContent()
		{
			return true;
		}
		
		public override void postInitialize(CreateContext ctx)
		{
			base.postInitialize(ctx);
			if ( _isDefBtn ) setDefault( true );
		}

		public override bool filterVisualStateStyle( BWStateStyles.State state, ref BWStyle s  )
		{
			switch ( state )
			{
				case BWStateStyles.State.readOnly :
					// In the read-only state the button keeps its own background; returning true
					// reports the style as changed.
					s      = s.deepCopyWithout( BWConst.StyleType.backgroundcolor      );
					return true;
			}
			return false;
		}

		public override void onStyleChange(BWStyle style)
		{
			base.onStyleChange(style);

			var btn = getCtrl();
			if (btn != null)
			{
				// A custom background only shows with visual style back color disabled and a
				// non-System flat style.
				if ( style != null && style.Background != SystemColors.Control && style.Background != Color.Empty )
				{
					if (_flatStyle == FlatStyle.System) btn.FlatStyle = FlatStyle.Standard;
			        btn.UseVisualStyleBackColor = false ;
				}
				else
				{
					// With an image the Standard style set in preInitialize is kept.
					if ( img == null )
					{
						btn.FlatStyle = _flatStyle;
						btn.UseVisualStyleBackColor = true ;
					}
				}
			}
		}

		public override void dispose(bool full)
		{
			img        = null;
			base.dispose( full );
		}

		public override bool initEvent(  BWEvent evt )
		{
			Boolean retval = base.initEvent(evt);

			// Unknown event names parse to none and return the base result unchanged.
			switch( BWSysUtils.parseEnum<EventsSpec>( evt.Name, EventsSpec.none ) )
			{
				case EventsSpec.validate :
				case EventsSpec.clicked :
					return evt.addHandler( this,"Click",  EventSync.blocking, new EventHandler( (object o, EventArgs e) => { processEvent( evt, null ); } ) );
			}
			return retval;
		}

		public void cmd_setDefault(XmlNode cmd, XmlNodeList cmdParams)
		{
			Default     = true;
		}
	}

	// ------------------------------------------------------------------------
    class BWButtonCtrl : Button
	{
		private static Size DEF_SIZE = BWCtrlTypeRegistry.Instance.byBWType(typeof(BWButton)).getDefaultSize( Size.Empty );
		private static Font DEF_FONT = BWCtrlTypeRegistry.Instance.byBWType(typeof(BWButton)).getDefaultFont( BWFontFactory.get( Control.DefaultFont ) );

        protected override Size DefaultSize { get { return !DEF_SIZE.IsEmpty ? DEF_SIZE : base.DefaultSize; } }

		public override String Text     // Get rid of XML escape character ~
		{
			get { return base.Text;  }
			// For example "~Save" becomes "&Save", underlining S for Alt+S; null becomes an empty
			// string.
			set { base.Text = value != null ? value.Replace('~', '&') : String.Empty  ; }
		}

		public static Font DefaultFont { get { return DEF_FONT; } }

		public BWButtonCtrl()    : base() { this.Font = DEF_FONT;}

		protected override bool ProcessMnemonic(char charCode)
		{
			if (this.Enabled && Control.IsMnemonic(charCode, base.Text))
			{
				// Focusing first makes the previously focused control lose focus before the click
				// is handled.
				if (!this.Focused) this.Focus();
				base.PerformClick();
				return true;
			}
			return false;
		}

		protected override void OnClick(EventArgs e)
		{
			// A default button clicked without focus was triggered by Enter; the active control's
			// handler may consume it and cancel the click.
			if (this.Enabled && this.IsDefault && !this.Focused)
			{
				Control active = BWSysUtils.getActiveControl(this);
				if (active != null && active.Tag is BWDefaultActionIfc)
				{
					if ( ((BWDefaultActionIfc)active.Tag).handleDefaultAction( BWDefaultActionType.DEFAULT_BUTTON ) ) return;
				}
			}

			if (this.Enabled && !this.Focused) this.Focus();

			base.OnClick(e);
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);
			if ( this.Tag is BWButton )
			{
				BWButton button = (this.Tag as BWButton);
				BWController ctrl = button.Session != null ? button.Session.Controller : null;
				if (ctrl != null && ctrl.UIController != null && ctrl.UIController.needsButtonRenderPatch())
				{
					if (this.Focused)
					{
						// Focus rectangle inset by 3 pixels; a 75x23 button gets a rectangle at
						// (3,3) sized 68x16.
						var rect = new Rectangle(3, 3, ClientSize.Width - 7, ClientSize.Height - 7);
						ControlPaint.DrawFocusRectangle(pevent.Graphics, rect);
					}
				}
			}
		}

		protected override void WndProc(ref Message m)
		{
			// preProcessMsg returning true consumes the message before normal processing.
			if (!BWCtrl.preProcessMsg(this, ref m)) base.WndProc(ref m);
		}
		
		protected override void Dispose(bool disposing)
		{
			if (this.IsDefault)
			{
				// Clears AcceptButton on the first form holding this button so no form keeps a
				// reference to a disposed button.
				foreach (Form f in Application.OpenForms)
				{
					if (f.AcceptButton == ((IButtonControl)this))
					{
						f.AcceptButton = null;
						this.IsDefault = false;
						break;
					}
				}
			}
			this.Events.Dispose();
			base.Dispose(disposing);
		}
	}
}
