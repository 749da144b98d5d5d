/*
 * BWPictureBox is the XML-bound model of a clickable picture: it gets its image from the session
 * image cache, keeps a grayed copy for the disabled state, and copies image, label, size mode,
 * cursor and hover image into a BWPictureBoxCtrl during preInitialize. The control shows the image
 * as its background image, switches to the hover image while the mouse is over it, and paints the
 * label centred on top together with a focus rectangle. When the control's Enabled state changes
 * it calls back into the model, which picks the normal or the disabled image again. Commands can
 * replace the image at runtime by cache key or by base64 data.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;

namespace AlnoLio
{
	/**
	 * img, src attribute is modelled as an XML sub-element, so it can be subject to XSLT processing before being processed by .NET.
	 */
	public class BWPictureBox : BWBorderCtrl
	{
		public BWPictureBox() : base() {}

		/// <summary>
		/// Raw img element; preInitialize reads the cache key, the image and the "mover" attribute,
		/// which names the hover image, from it.
		/// </summary>
		[XmlAnyElement("img", Namespace = BWXmlNamespace.EXTENDED_HTML)]
            public XmlNode img;
		[XmlAnyElement("dimg", Namespace = BWXmlNamespace.EXTENDED_HTML)]
            public XmlNode dimg;

		private System.Drawing.Image _stdImage;
		/// <summary>
		/// Owned here: created by CreateDisabledImage, disposed when it is replaced and in dispose;
		/// _stdImage comes from the cache and is not disposed here.
		/// </summary>
		private System.Drawing.Image _disImage;
		private string _imgKey;
		private string _label;

		private EventHandler _enabledHandler = null;
		private PictureBoxSizeMode _sizeMode = PictureBoxSizeMode.CenterImage;
		private Cursor _cursor = Cursors.Hand;

		[XmlIgnore, Browsable(false)]
		protected override BorderStyle DefaultBorderStyle { get { return BorderStyle.None; } }

		[Category("Misc"), Description("image size mode"), XmlAttribute("sizemode"), DefaultValue(PictureBoxSizeMode.CenterImage)]
		public PictureBoxSizeMode SizeMode
		{
			get { return _sizeMode; }
			set { _sizeMode = value; }
		}

		[XmlAttribute("label")]
		public string Label
		{
			get { return _label; }
			// Before the control exists the value is only stored, and preInitialize copies it over
			// later; after that it is pushed to the control and repainted at once.
			set { _label = value; if( _ctrl != null ) { (_ctrl as BWPictureBoxCtrl)._label = _label; _ctrl.Refresh(); } }
		}

		[XmlIgnore]
		public string ImgSrc
		{
			get { return _imgKey; }
			set
			{
				// When the cache returns null, updateImage does nothing, so the getter keeps
				// returning the last key that produced an image.
				updateImage(value, Session.ImageCache.get(value));
			}
		}

		public override Type getCtrlType(ClientMode mode) { return typeof(BWPictureBoxCtrl); }

		private BWPictureBoxCtrl getCtrl() {  return (BWPictureBoxCtrl) _ctrl; }

		public override bool supportsVisualState(BWStateStyles.State state)
		{
			return true;
		}

		/// <summary>
		/// A null image leaves everything unchanged. The reference check skips rebuilding the
		/// disabled copy when the same image comes back, as it does on every Enabled change. _ctrl
		/// must already exist here.
		/// </summary>
		private void updateImage(string key, Image image)
		{
			if( image != null )
			{
				if( !Object.ReferenceEquals(image, _stdImage) )
				{
					_stdImage = image;
					if ( _disImage != null )
						_disImage.Dispose();
					_disImage = ToolStripRenderer.CreateDisabledImage(image);
				}

				getCtrl().Image =  _ctrl.Enabled ? _stdImage : _disImage;
				_imgKey = key;
			}
		}

		/// <summary>
		/// Passes the current image back in so the reference check holds and only the shown image
		/// switches between normal and disabled.
		/// </summary>
		private void box_EnabledChanged(object sender, EventArgs e)
		{
			updateImage(_imgKey, _stdImage);
		}

		protected override void addInternalHandlers()
		{
			base.addInternalHandlers();

			// Prevents a second subscription on repeated calls; the stored delegate is what
			// removeInternalHandlers detaches.
			if( _enabledHandler == null )
			{

				_enabledHandler = new EventHandler(box_EnabledChanged);
				getCtrl().EnabledChanged += _enabledHandler;
			}
		}

		protected override void removeInternalHandlers()
		{
			base.removeInternalHandlers();

			if( _enabledHandler != null )
			{
				getCtrl().EnabledChanged -= _enabledHandler;
				_enabledHandler = null;
			}
		}

		public override void preInitialize(CreateContext ctx, Control c)
		{
			base.preInitialize(ctx, c);

			BWPictureBoxCtrl bc = getCtrl();

			bc.SizeMode = _sizeMode;
			bc.Cursor = _cursor;

			// An empty label is not copied, so an earlier control value stays.
			if (!String.IsNullOrEmpty(_label))
			{
				bc._label = _label;
			}

			if( img != null )
			{
				// The key taken from the element becomes _imgKey, so ImgSrc returns it afterwards.
				string key = Session.ImageCache.getKey(img);
				updateImage(key, Session.ImageCache.get(img));

				// add mover
				string hov = XMLUtils.getAttrVal(img, "mover", null);

				// Without a mover attribute no hover image is set, and OnMouseEnter keeps the
				// standard image.
				if( !String.IsNullOrEmpty(hov))
				{
					bc._hoverImg = Session.ImageCache.get(hov);
				}
			}
		}

		public override void dispose(bool full)
		{
			// Drops the XML node and the owned disabled copy before the base class cleans up.
			img = null;

			if( _disImage != null )
			{
				_disImage.Dispose(); _disImage = null;
			}

			base.dispose(full);
		}

		internal enum EventsSpec
		{
			none = 0,
			validate = 1,
			/**
			 * When clicked
			 */
			clicked = 2
		}

		public override bool initEvent(BWEvent evt)
		{
			bool consumed = base.initEvent(evt);

			// Unknown names map to none and leave the base result; validate and clicked both bind
			// a blocking handler to the Click event.
			EventsSpec ev = BWSysUtils.parseEnum<EventsSpec>(evt.Name, EventsSpec.none);

			switch( ev )
			{
				case EventsSpec.validate:
				case EventsSpec.clicked: // click
					return evt.addHandler(this, @"Click", EventSync.blocking,
	                                      new EventHandler( delegate(object o, EventArgs e)
		                                                   	{ processEvent(evt, null); }
		                                                   ));
			}

			return consumed;
		}

        public void cmd_setSrc(XmlNode cmd, XmlNodeList args)
        {
            XmlNode srcNode = XMLUtils.selectNode(cmd, "src");
            if (srcNode != null)
            {
                string key = srcNode.InnerText.Trim();
                // needsCache reads the src node to decide whether the loaded image is kept in the
                // cache; a missing image leaves the current one shown.
                bool cache = BWImageCache.needsCache(srcNode);
                System.Drawing.Image img = Session.ImageCache.get(key, cache);
                if (img != null)
                    updateImage(key, img);
            }
        }

        public void cmd_setImgData(XmlNode cmd, XmlNodeList args)
        {
            XmlNode imgNode = XMLUtils.selectNode(cmd, "imgdata");
            if (imgNode != null)
            {
                // This sets the control image directly, not through updateImage, so _stdImage,
                // _disImage and _imgKey keep the earlier image and an Enabled change shows that
                // one again.
                byte[] imgDataBytes = Convert.FromBase64String(imgNode.InnerText.Trim());
                // The stream stays open with the image, which GDI+ reads from it later.
                getCtrl().Image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(imgDataBytes));
            }
        }

		public override void setRawContent(XmlNode nCont)
		{
			// The element's trimmed text content becomes the label, which is drawn over the image.
			Label = XMLUtils.renormalizeXMLText(nCont.InnerText.Trim());
		}
	}

	internal class BWSimplePictureBoxCtrl : PictureBox
	{
		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				// While _transparent is set and the box is disabled, any assigned colour is
				// replaced by Transparent.
				base.BackColor = (_transparent && !this.Enabled) ? System.Drawing.Color.Transparent : value;
			}
		}

		internal bool _transparent = true;

		public bool CanFocus { get { return true; } }

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			// The focus rectangle sits 3 pixels inside each edge: a 100x40 box gives (3, 3, 94,
			// 34).
			int inset = 3;

			base.OnPaint(pe);

			if( Focused )
				ControlPaint.DrawFocusRectangle(pe.Graphics, new System.Drawing.Rectangle(inset, inset, Width - 2 * inset, Height - 2 * inset));
		}

		protected override void Dispose(bool disposing)
		{
			// Event handler storage is released before the base disposal.
			this.Events.Dispose();
			base.Dispose(disposing);
		}
	}

	internal class BWPictureBoxCtrl : UserControl
	{

		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				base.BackColor = BWSysUtils.hasTransparentState(this, _transparent) ? System.Drawing.Color.Transparent : value;
			}
		}

		internal bool _transparent = true;

		public bool CanFocus { get { return true; } }

		/// <summary>
		/// Write-only mapping onto BackgroundImageLayout: CenterImage becomes Center, StretchImage
		/// becomes Stretch, every other mode becomes Zoom.
		/// </summary>
		public PictureBoxSizeMode SizeMode
		{
			set
			{
				switch( value )
				{
					case PictureBoxSizeMode.CenterImage:
						this.BackgroundImageLayout = ImageLayout.Center;
						break;
					case PictureBoxSizeMode.StretchImage:
						this.BackgroundImageLayout = ImageLayout.Stretch;
						break;
					default:
						this.BackgroundImageLayout = ImageLayout.Zoom;
						break;
				}
			}
		}

		internal string _label;

		internal System.Drawing.Image _stdImg;
		internal System.Drawing.Image _hoverImg;

		/// <summary>
		/// The hover code only swaps BackgroundImage, so _stdImg stays the image to return to on
		/// mouse leave.
		/// </summary>
		public System.Drawing.Image Image
		{
			get { return _stdImg; }
			set
			{
				_stdImg = value;
				this.BackgroundImage = _stdImg;
			}
		}

		protected override void WndProc(ref Message m)
		{
			// When preProcessMsg returns true the message counts as handled and the base WndProc
			// is skipped.
			if( !BWCtrl.preProcessMsg(this, ref m) )
				base.WndProc(ref m);
		}

		protected override void OnMouseEnter(System.EventArgs e)
		{
			base.OnMouseEnter(e);
			if( this.Enabled && _hoverImg != null )
			{
				this.BackgroundImage = _hoverImg;
				this.Refresh();
			}
		}

		protected override void OnMouseLeave(System.EventArgs e)
		{
			base.OnMouseLeave(e);

			// Also requires _stdImg, so leaving never clears the background to null.
			if( this.Enabled && _hoverImg != null && _stdImg != null)
			{
				this.BackgroundImage = _stdImg;
				this.Refresh();
			}
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			// Repaints so OnPaint adds or drops the focus rectangle.
			this.Refresh();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			this.Refresh();
		}


		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Takes focus on click so the focus rectangle appears and the box receives keys.
			this.Focus();
			base.OnMouseDown(e);
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);

			// focus rect +  text
			System.Drawing.RectangleF rc = new System.Drawing.RectangleF(0, 0, Width, Height);

			// In the designer a wheat fill and a placeholder text replace the label.
			if( Site != null && Site.DesignMode )
			{
				System.Drawing.Brush designBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Wheat);
				pe.Graphics.FillRectangle(designBrush, pe.ClipRectangle);

				pe.Graphics.DrawString("[Picture]", System.Drawing.SystemFonts.DefaultFont, System.Drawing.Brushes.Brown, rc, System.Drawing.StringFormat.GenericDefault);
			}
			else if( !String.IsNullOrEmpty(_label) )
			{
				StringFormat fmt = new StringFormat();

				fmt.Alignment = System.Drawing.StringAlignment.Center;
				fmt.LineAlignment = System.Drawing.StringAlignment.Center;
				fmt.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
				fmt.FormatFlags = System.Drawing.StringFormatFlags.NoWrap| System.Drawing.StringFormatFlags.LineLimit;

				// The style comes from the BWPictureBox held in Tag; without one the default font
				// and black are used.
				BWStyle style = this.Tag != null ? (this.Tag as BWPictureBox).Style : null;

				Color clr = style != null ? style.Foreground : System.Drawing.Color.Empty;
				Font fnt = style != null ? style.Font : null;

				pe.Graphics.DrawString(_label, fnt == null ? SystemFonts.DefaultFont : fnt, clr == Color.Empty ? Brushes.Black : new SolidBrush(clr), rc, fmt);
			}

			if( Focused )
			{
				// Shrinks by 3 pixels per side before rounding: 100x40 becomes (3, 3, 94, 34).
				rc.Inflate(-3, -3);
				ControlPaint.DrawFocusRectangle(pe.Graphics, System.Drawing.Rectangle.Round(rc));
			}

		}

		protected override void Dispose(bool disposing)
		{
			this.Events.Dispose();
			base.Dispose(disposing);
		}
	}
}
