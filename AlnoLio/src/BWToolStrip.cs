/*
 * Builds Windows Forms tool strip items from XML-deserialized toolbar elements and connects their
 * events to the session command queue. For each element class, createItem builds the matching
 * ToolStripItem, reading image, text, alignment and scaling from an img node through the session
 * image cache. getEventHandler maps a markup event name to a delegate and a system event name; the
 * delegate parses a BWMethod and posts it or hands it to handleMethod. Check buttons find the
 * other members of their radio group through the Tag of the items in their strip.
 * BWToolStripElement's static helpers walk a strip's items to enable, lock or remove them by lock
 * level and context. The strip controls rewrite mouse activation so that the click which activates
 * the window also reaches the strip.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlnoLio
{
	// =========================================================================
	[XmlRoot("tbmbutton", Namespace = CBWXLayout.BW_EHTML_NS, IsNullable = false)]
	[XmlType(TypeName = "tbmbutton", Namespace = CBWXLayout.BW_EHTML_NS)]
	public class BWToolbarMenuButton : BWToolbarValElement
	{
		/// <summary>
		/// Kept as raw XML so createItem can look the image up in the session cache and read its
		/// align and scale attributes.
		/// </summary>
		[XmlAnyElement("img", Namespace = CBWXLayout.BW_EHTML_NS)]
		public System.Xml.XmlNode img;

		/// <summary>
		/// Optional drop-down content; when present, createItem builds the button's DropDown from
		/// it.
		/// </summary>
		[XmlElement("tbmenu")]
		public BWToolbarMenu menu;

		// =====================================
		public override Type getCtrlType() { return typeof(ToolStripDropDownButton); }
		// =====================================
		public override ToolStripItem createItem()
		{
			// The display style follows what is available. Both a cached image and _val give image
			// and text, and an image without _val gives image only. A missing or unresolved image
			// with _val gives text only. With neither, the button keeps its defaults.
			ToolStripDropDownButton btn = new ToolStripDropDownButton();
			if (img != null)
			{
				// Without a session no image can be resolved, so the button falls back to text.
				Image image = (_session != null) ? _session.ImageCache.get(img) : null;
				if (image != null)
				{
					if (_val != null)
					{
						btn.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
						btn.Text = _val;

						// The img align attribute is parsed as a TextImageRelation, with
						// ImageBeforeText as the default passed to the parser.
						btn.TextImageRelation = XMLUtils.parseEnumAttr<TextImageRelation>(
							img, "align", TextImageRelation.ImageBeforeText);

						btn.Padding = new Padding(2, 0, 2, 0);
					}
					else
					{
						btn.DisplayStyle = ToolStripItemDisplayStyle.Image;
					}

					// scale set to true stretches the image to the item size; otherwise it is
					// drawn at its own size.
					if (XMLUtils.getAttrBool(img, "scale", false)) btn.ImageScaling = ToolStripItemImageScaling.SizeToFit;
					else btn.ImageScaling = ToolStripItemImageScaling.None;
					btn.Image = image;
				}
				else if (_val != null)
				{
					btn.DisplayStyle = ToolStripItemDisplayStyle.Text;
					btn.Text = _val;
				}
			}
			else if (_val != null)
			{
				btn.DisplayStyle = ToolStripItemDisplayStyle.Text;
				btn.Text = _val;
			}

			if (tooltip != null)
			{
				// When the tooltip implementation accepts the button, the automatic text tooltip
				// is turned off so the two do not both show; otherwise the plain text becomes the
				// standard tooltip.
				if (tooltip.applyTo(btn)) btn.AutoToolTip = false;
				else btn.ToolTipText = tooltip._text;
			}

			// applyTo builds a fresh drop-down and hooks the menu events on it, so the menu only
			// becomes active once this line runs.
			if (menu != null) btn.DropDown = menu.applyTo(this);

			return btn;
		}
	} // BWToolbarMenuButton

	[XmlRoot("tbmenu", Namespace = CBWXLayout.BW_EHTML_NS, IsNullable = false)]
	[XmlType(TypeName = "tbmenu", Namespace = CBWXLayout.BW_EHTML_NS)]
	public class BWToolbarMenu : BWElement, BWEventHandlerIfc
	{
		[XmlElement("menu", Namespace = CBWXLayout.BW_EHTML_NS)]
		public BWMenu _menu;

		[XmlArray(ElementName = "events")]
		[XmlArrayItem("event", typeof(BWEvent))]
		public System.Collections.ArrayList _events = new System.Collections.ArrayList();

		/// <summary>
		/// Set by applyTo and null before it; it is the event target and is also passed to
		/// evt.parse with the clicked item.
		/// </summary>
		private ToolStripDropDown dd;

		// =====================================
		public ToolStripDropDown applyTo(BWToolbarMenuButton btn)
		{
			// Each call replaces dd, so events hooked by an earlier call remain on the previous
			// drop-down.
			dd = new ToolStripDropDownMenu();
			dd.DefaultDropDownDirection = ToolStripDropDownDirection.BelowRight;
			dd.TextDirection = ToolStripTextDirection.Horizontal;
			dd.DropShadowEnabled = true;
			dd.RenderMode = ToolStripRenderMode.System;

			if(_menu != null)
			{
				// The menu receives the button's session before createElements fills the
				// drop-down.
				_menu._session = btn.Session;
				_menu.createElements(dd);
			}
			// The drop-down is the target of the menu's events (getEventTarget), so they are hooked
			// once it exists; they are sent through the button's session.
			_session = btn.Session;
			BWEvent.initEvents(this);
			return dd;
		}

		// =====================================
		public bool getEventHandler(BWEvent evt, ref Delegate d, ref String sysName)
		{

			// Only the menu-select event is handled. Index 0 of a TBEVT pair is compared with the
			// markup event name, and index 1 becomes the system event it binds to.
			if (BWSysUtils.equalsIgnoreCase(evt.Name, CBWToolbar.TBEVT_MENU_SELECT[0]))
			{
				sysName = CBWToolbar.TBEVT_MENU_SELECT[1];
				d = new ToolStripItemClickedEventHandler((object o, ToolStripItemClickedEventArgs e) =>
				{
					// The clicked item and the drop-down are handed to parse, so the posted
					// command can refer to the chosen entry.
					BWMethod m = evt.parse(e.ClickedItem, dd, this);
					BWCmdQueue.post(Session, BWCmdEntry.createUserCmd(this, m));
				});
				return true;
			}
			// False tells the caller that no handler exists for this event name.
			return false;
		}
		// =====================================
		public Object getEventTarget()
		{
			return dd;
		}
		// =====================================
		public BWEvent[] getEvents()
		{
			// Copies the serialized ArrayList into a typed array; an entry that is not a BWEvent
			// makes ToArray throw InvalidCastException.
			return (BWEvent[])_events.ToArray(typeof(BWEvent));
		}
	} // BWToolbarMenu

	// =========================================================================
	[XmlRoot("tbchoice", Namespace = CBWXLayout.BW_EHTML_NS, IsNullable = false)]
	[XmlType(TypeName = "tbchoice", Namespace = CBWXLayout.BW_EHTML_NS)]
	public class BWToolbarChoice : BWToolbarElement, BWDefaultActionIfc
	{
		/// <summary>
		/// When true, pressing Return adds the typed text as a new entry if it is not listed yet.
		/// </summary>
		[XmlAttribute("learn", DataType = "boolean"), DefaultValue(false)]
		public bool _learn = false;

		/// <summary>
		/// Initial selected index; -1, or any index outside the item list, leaves nothing selected.
		/// </summary>
		[XmlAttribute("select", DataType = "int"), DefaultValue(-1)]
		public int _select = -1;

		/// <summary>
		/// When false, handleDefaultAction never claims the default action.
		/// </summary>
		[XmlAttribute("sysaction", DataType = "boolean"), DefaultValue(true)]
		public bool _sysaction = true;

		/// <summary>
		/// Container of item children whose trimmed text becomes the combo box entries.
		/// </summary>
		[XmlAnyElement("items", Namespace = CBWXLayout.BW_EHTML_NS)]
		public System.Xml.XmlNode items;

		/// <summary>
		/// Claims the default action by posting the first event named validate (case ignored) and
		/// returning true. It returns false when sysaction is off, when there are no events, or
		/// when none is named validate, leaving the action to the caller.
		/// </summary>
		public bool handleDefaultAction(BWDefaultActionType t)
		{
			if (_sysaction)
			{
				if (events != null)
				{
					foreach (BWEvent evt in events.events)
					{
						if (BWSysUtils.equalsIgnoreCase("validate", evt.Name))
						{
							BWMethod m = BWMethod.parse(evt.Method, this, item);
							BWCmdQueue.post(Session, BWCmdEntry.createUserCmd(this, m));
							return true;
						}
					}
				}
			}
			return false;
		}
		public override Type getCtrlType() { return typeof(ToolStripComboBox); }
		// =====================================
		public override ToolStripItem createItem()
		{
			ToolStripComboBox box = new ToolStripComboBox();
			if (items != null)
			{
				foreach (System.Xml.XmlNode n in XMLUtils.selectNodes(items, "item"))
				{
					// Entries keep document order, and duplicates are added as they appear.
					box.Items.Add(n.InnerText.Trim());
				}
			}
			// The learning handler is attached only when learn is set, while the key-down handler
			// below is always attached.
			if(_learn) box.KeyUp += new KeyEventHandler(box_KeyUp); 
			box.KeyDown += new KeyEventHandler(box_KeyDown);

			// Example: with three items, select=2 picks the third entry and select=3 is ignored.
			if (_select > -1 && _select < box.Items.Count) box.SelectedIndex = _select;

			// The hosted control's Tag points back to this element, so code holding only the
			// control can reach it.
			box.Control.Tag = this;
			return box;
		}
		// =====================================
		private void box_KeyDown(object sender, KeyEventArgs e)
		{
			BWSysUtils.suppressKeyEnterBing(e);
		}
		// =====================================
		private void box_KeyUp(object sender, KeyEventArgs e)
		{
			// Uses item rather than sender, so it relies on item being the box that createItem
			// returned.
			ToolStripComboBox box = item as ToolStripComboBox;
			if (e.KeyCode == Keys.Return)
			{
				 // Items.Contains compares strings case-sensitively, so typing Abc adds a new
				 // entry even when abc is already listed.
				 if(!box.Items.Contains(box.Text)) box.Items.Add(box.Text);
			}			
		}
		// =====================================
		public override bool getEventHandler(BWEvent evt, ref Delegate d, ref String sysName)
		{

			// Three markup events are mapped here; any other name falls through to the base class.
			if (evt.hasBWName(CBWToolbar.TBEVT_FOCUS_LOST[0]))
			{
				sysName = CBWToolbar.TBEVT_FOCUS_LOST[1];
				d = new EventHandler((object o, EventArgs e) => 
				{
					BWMethod m = evt.parse(this, item);
					// These handlers go through handleMethod rather than posting straight to
					// BWCmdQueue as the menu and check buttons do.
					handleMethod(m);
				});
				return true;
			}
			else if (evt.hasBWName(CBWToolbar.TBEVT_CHOICE_SELECT[0]))
			{
				sysName = CBWToolbar.TBEVT_CHOICE_SELECT[1];
				d = new EventHandler((object o, EventArgs e) =>
				{
					BWMethod m = evt.parse(this, item);
					handleMethod(m);
				});
				return true;


			}
			else if (evt.hasBWName(CBWToolbar.TBEVT_VALIDATE[0]))
			{
				sysName = CBWToolbar.TBEVT_VALIDATE[1];
				// Validate is bound to a key event and produces a command only for Return; other
				// keys do nothing.
				d = new KeyEventHandler((object o, KeyEventArgs e) =>
				{
					if (e.KeyCode == Keys.Return)
					{
						BWMethod m = evt.parse(this, item);
						handleMethod(m);
					}
				});
				return true;
			}
			return base.getEventHandler(evt, ref d, ref sysName);
		}
	} // BWToolbarChoice

	// =========================================================================
	[XmlRoot("tbcbutton", Namespace = CBWXLayout.BW_EHTML_NS, IsNullable = false)]
	[XmlType(TypeName = "tbcbutton", Namespace = CBWXLayout.BW_EHTML_NS)]
	public class BWToolbarCheckButton : BWToolbarButton
	{
		/// <summary>
		/// Image shown while checked; the image set by the base button becomes the unchecked image.
		/// </summary>
		[XmlAnyElement("imgcheck")]
		public System.Xml.XmlNode _imgCheck;

		[XmlAttribute("checked")]
		public Boolean aChecked;

		/// <summary>
		/// Buttons in the same strip whose group names match (case ignored) act as radio buttons.
		/// </summary>
		[XmlAttribute("radiogroup")]
		public String _radioGroup;

		private Image _iCheck;
		private Image _iUncheck;

		// =====================================
		public override ToolStripItem createItem()
		{
			// Builds the plain button first, so image, text and tooltip come from BWToolbarButton
			// and only check behaviour is added here.
			ToolStripButton btn = (ToolStripButton)base.createItem();
			if (_imgCheck != null)
			{
				// The unchecked image is whatever the base set, which is null when img is missing
				// or the cache returned nothing.
				_iUncheck = btn.Image;
				_iCheck = (_session != null) ? _session.ImageCache.get(_imgCheck) : null;
			}
			// The handler is needed only to swap images or to enforce the radio group.
			if (_iCheck != null || _radioGroup != null) btn.CheckedChanged += new EventHandler(btn_CheckedChanged);

			// Checked is set after the handler is attached, so an initially checked button
			// already shows its checked image; it sits in no strip yet, so no group member is
			// unchecked.
			btn.CheckOnClick = true;
			btn.Checked = aChecked;

			return btn;
		}
		// =====================================
		private void btn_CheckedChanged(object sender, EventArgs e)
		{
			ToolStripButton btn = sender as ToolStripButton;
			// Images swap only when both are known; when either is missing, the image stays the
			// same in both states.
			if (_iCheck != null && _iUncheck != null) btn.Image = btn.Checked ? _iCheck : _iUncheck;
			ToolStrip parent = btn.GetCurrentParent();
			// Only a change to checked clears the others, so unchecking a member never checks
			// another one, and a group can end with nothing checked.
			if (btn.Checked && _radioGroup != null && parent != null) 
			{
				foreach (ToolStripItem it in parent.Items)
				{
					// Group members are found through each item's Tag; items not tagged with a
					// BWToolbarCheckButton are skipped.
					BWToolbarCheckButton other = it.Tag as BWToolbarCheckButton;
					if (other != null && other != this)
					{
						if (BWSysUtils.equalsIgnoreCase(_radioGroup, other._radioGroup)) 
						{
							// to prevent recursion temporarily set Action to null
							String action = other.Action;
							other.Action = null;
							((ToolStripButton)other.item).Checked = false;
							other.Action = action;
						}
					}
				}
			}
		}
		// =====================================
		public override bool getEventHandler(BWEvent evt, ref Delegate d, ref String sysName)
		{
			// Change posts on every toggle; checked and unchecked are hooked the same way but post
			// only when the new state matches.
			if (BWSysUtils.equalsIgnoreCase(evt.Name, CBWToolbar.TBEVT_CHECK_CHANGE[0]))
			{
				sysName = CBWToolbar.TBEVT_CHECK_CHANGE[1];
				d = new EventHandler((object o, EventArgs e) =>
				{
					BWMethod m = evt.parse(this, item);
					BWCmdQueue.post(Session, BWCmdEntry.createUserCmd(this, m));
				});
				return true;
			}
			else if (BWSysUtils.equalsIgnoreCase(evt.Name, CBWToolbar.TBEVT_CHECK_CHECKED[0]))
			{
				sysName = CBWToolbar.TBEVT_CHECK_CHECKED[1];
				d = new EventHandler((object o, EventArgs e) =>
				{
					if (((ToolStripButton)item).Checked)
					{
						BWMethod m = evt.parse(this, item);
						BWCmdQueue.post(Session, BWCmdEntry.createUserCmd(this, m));
					}
				});
				return true;
			}
			else if (BWSysUtils.equalsIgnoreCase(evt.Name, CBWToolbar.TBEVT_CHECK_UNCHECKED[0]))
			{
				sysName = CBWToolbar.TBEVT_CHECK_UNCHECKED[1];
				d = new EventHandler((object o, EventArgs e) =>
				{
					if (!((ToolStripButton)item).Checked)
					{
						BWMethod m = evt.parse(this, item);
						BWCmdQueue.post(Session, BWCmdEntry.createUserCmd(this, m));
					}
				});
				return true;
			}
			return base.getEventHandler(evt, ref d, ref sysName);
		}
		// =====================================
		public override void dispose()
		{
			// Unhooks the check handler; the image fields are cleared only when a checked image
			// was configured, and then the base disposal runs.
			if (_imgCheck != null) 
			{
				((ToolStripButton)item).CheckedChanged -= new EventHandler(btn_CheckedChanged);
				_imgCheck = null;
				_iCheck = null;
				_iUncheck = null;
			}
			else if(_radioGroup != null) 
			{
				((ToolStripButton)item).CheckedChanged -= new EventHandler(btn_CheckedChanged);
			}
			base.dispose();
		}
	} // BWToolbarCheckButton

	// =========================================================================
	[XmlRoot("tbbutton", Namespace = CBWXLayout.BW_EHTML_NS, IsNullable = false)]
	[XmlType(TypeName = "tbbutton", Namespace = CBWXLayout.BW_EHTML_NS)]
	public class BWToolbarButton : BWToolbarValElement
	{
		[XmlAnyElement("img", Namespace = CBWXLayout.BW_EHTML_NS)]
		public System.Xml.XmlNode img;

		/// <summary>
		/// Optional element whose trimmed text, when present, replaces the base alt text.
		/// </summary>
		[XmlAnyElement("altText", Namespace = CBWXLayout.BW_EHTML_NS)]
		public System.Xml.XmlNode _altText;

		public override Type getCtrlType() { return typeof(BWToolStripButtonCtrl); }

		// =====================================
		public override String getImgSrc()
		{
			// Returns the src attribute, else "@" followed by the res attribute. Example:
			// res="save" with no src gives "@save"; with neither attribute the result is "@".
			// Without img the result is empty.
			String src = (img != null) ? XMLUtils.getAttrVal(img, "src", String.Empty) : String.Empty;
			if (String.IsNullOrEmpty(src)) src = (img != null) ? "@" + XMLUtils.getAttrVal(img, "res", String.Empty) : String.Empty;
			return src;
		}
		// =====================================
		public override String getAltText()
		{
			if (_altText != null) return _altText.InnerText.Trim();
			else return base.getAltText();
		}
		// =====================================
		public override ToolStripItem createItem()
		{
			// Applies the same display rules as the menu button, but on the cursor-aware control
			// and without a drop-down.
			ToolStripButton btn = new BWToolStripButtonCtrl();
			if (img != null)
			{
				Image image = (_session != null) ? _session.ImageCache.get(img) : null;
				if (image != null)
				{
					if (_val != null)
					{
						btn.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
						btn.Text = _val;

						btn.TextImageRelation = XMLUtils.parseEnumAttr<TextImageRelation>(
							img, "align", TextImageRelation.ImageBeforeText);

						btn.Padding = new Padding(2, 0, 2, 0);
					}
					else
					{
						btn.DisplayStyle = ToolStripItemDisplayStyle.Image;
					}

					if (XMLUtils.getAttrBool(img, "scale", false)) btn.ImageScaling = ToolStripItemImageScaling.SizeToFit;
					else btn.ImageScaling = ToolStripItemImageScaling.None;
					btn.Image = image;
				}
				else if (_val != null)
				{
					btn.DisplayStyle = ToolStripItemDisplayStyle.Text;
					btn.Text = _val;
				}
			}
			else if (_val != null)
			{
				btn.DisplayStyle = ToolStripItemDisplayStyle.Text;
				btn.Text = _val;
			}

			if (tooltip != null)
			{
				if (tooltip.applyTo(btn)) btn.AutoToolTip = false;
				else btn.ToolTipText = tooltip._text;
			}

			return btn;
		}
		// =====================================
		public override void dispose()
		{
			img = null;
			base.dispose();
		}
	} // BWToolbarButton

	// =====================================
	internal class BWToolStripButtonCtrl : ToolStripButton
	{
		// =====================================
		protected override void OnMouseEnter(EventArgs e)
		{
			// When the owning strip's Tag is a BWConfigFrag, its cursor value (Default if unset)
			// is applied to the whole strip on hover instead of the base handling.
			if (this.Owner != null && this.Owner.Tag is BWConfigFrag)
				this.Owner.Cursor = (this.Owner.Tag as BWConfigFrag).getValue<System.Windows.Forms.Cursor>(Cursors.Default, "cursor");
			else base.OnMouseEnter(e);
		}
		// =====================================
		protected override void OnMouseLeave(EventArgs e)
		{
			// Leaving always restores the default cursor on the strip, whether or not entering
			// changed it; the base handler runs only when there is no owner.
			if (this.Owner != null) this.Owner.Cursor = Cursors.Default;
			else base.OnMouseLeave(e);
		}
	} // BWToolStripButtonCtrl

	// =========================================================================
	[XmlRoot("tbseparator", Namespace = CBWXLayout.BW_EHTML_NS, IsNullable = false)]
	[XmlType(TypeName = "tbseparator", Namespace = CBWXLayout.BW_EHTML_NS)]
	public class BWToolbarSeparator : BWToolbarElement
	{

		public override Type getCtrlType() { return typeof(ToolStripSeparator); }
		// =====================================
		public override ToolStripItem createItem()
		{
			return new ToolStripSeparator();
		}
	} // BWToolbarSeparator

	// =========================================================================
	abstract public class BWToolStrip : BWCtrl
	{
		/// <summary>
		/// Held here until preInitialize copies them onto the created ToolStrip.
		/// </summary>
		protected ToolStripRenderMode _renderMode = ToolStripRenderMode.Professional;
		protected ToolStripGripStyle _gripStyle = ToolStripGripStyle.Visible;

		private const ToolStripGripStyle DEFAULT_GRIP_STYLE = ToolStripGripStyle.Visible;
		private const ToolStripRenderMode DEFAULT_RENDER_MODE = ToolStripRenderMode.Professional;

		/// <summary>
		/// String form used by XML; parseEnum is given Professional as its fallback.
		/// </summary>
		[XmlAttribute("rendermode")]
		[Browsable(false)]
		public String XRenderMode
		{
			get => _renderMode.ToString();
			set => _renderMode = BWSysUtils.parseEnum<ToolStripRenderMode>(value, ToolStripRenderMode.Professional);
		}

		[XmlIgnore]
		[Description("RenderMode"), DefaultValue(ToolStripRenderMode.Professional)] 
		public ToolStripRenderMode RenderMode
		{
			get => _renderMode;
			set => _renderMode = value;
		}

		/// <summary>
		/// String form used by XML; parseEnum is given Visible as its fallback.
		/// </summary>
		[XmlAttribute("gripstyle")]
		[Browsable(false)]
		public String XGripStyle
		{
			get => _gripStyle.ToString();
			set => _gripStyle = BWSysUtils.parseEnum<ToolStripGripStyle>(value, ToolStripGripStyle.Visible);
		}

		[XmlIgnore]
		[Description("GripStyle"), DefaultValue(ToolStripGripStyle.Visible)] 
		public ToolStripGripStyle GripStyle
		{
			get => _gripStyle;
			set => _gripStyle = value;
		}

		/// <summary>
		/// Null when _ctrl is not a ToolStrip.
		/// </summary>
		private ToolStrip getCtrl() => (this._ctrl as ToolStrip);

		// =====================================
		public override void preInitialize(CreateContext ctx, System.Windows.Forms.Control c)
		{
			// Runs after the base initialisation. _ctrl must be a ToolStrip by then, or getCtrl
			// returns null and the next lines throw.
			base.preInitialize(ctx, c);
			getCtrl().RenderMode = _renderMode;
			getCtrl().GripStyle = _gripStyle;
		}

	} // BWToolStrip

	// =========================================================================
	public class BWBorderlessRenderer : ToolStripProfessionalRenderer
	{
		/// <summary>
		/// Empty overrides leave the border and background unpainted, so only the items themselves
		/// are drawn.
		/// </summary>
		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			// just do nothing to not paint the border
		}
		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			// just do nothing
		}
	} // BWBorderlessRenderer

	// =========================================================================
	public class BWToolStripCtrlHost : ToolStripControlHost
	{
		/// <summary>
		/// A value of -1 means no override for that dimension.
		/// </summary>
		private int _width = -1;
		private int _height = -1;
		// =====================================
		public BWToolStripCtrlHost(Control c, int width, int height) : base(c) 
		{ 			
			_width = width; _height = height;
			// Margin is cleared so the hosted control sits flush against the neighbouring items.
			Margin = Padding.Empty;
		}
		public override Size GetPreferredSize(Size constrainingSize)
		{
			// Example: a base size of 120x22 with width 80 and height -1 gives 80x22.
			Size s = base.GetPreferredSize(constrainingSize);
			if (_width > -1) s.Width = _width;
			if (_height > -1) s.Height = _height;
			return s;
		}
	} // BWToolStripCtrlHost

	// =========================================================================
	sealed class ClickThrough
	{
		/// <summary>
		/// Win32 message sent when an inactive window is clicked; the MA_ values are its return
		/// codes.
		/// </summary>
		internal const uint WM_MOUSEACTIVATE = 33u;

		internal const uint MA_NOACTIVATE = 3u;
		internal const uint MA_NOACTIVATEANDEAT = 4u;

		internal static nint MA_ACTIVATE = 1;
		internal static nint MA_ACTIVATEANDEAT = 2;

		//
		internal static void handle(ref Message m)
		{
			// Turns activate-and-eat into activate, so the click that activates the window is also
			// delivered to the strip instead of being discarded.
			if (m.Msg == WM_MOUSEACTIVATE && m.Result == MA_ACTIVATEANDEAT)
			{
				m.Result = MA_ACTIVATE;
			}
		}
	}

	// =========================================================================
	public class BWToolStripCtrl : ToolStrip, Blockable
	{
		protected override void WndProc(ref Message m)
		{
			// The base handles the message first, so its result can be rewritten before it returns
			// to Windows.
			base.WndProc(ref m);
			ClickThrough.handle(ref m);
		}
		public bool isMsgBusyGranted(Message m, BWSession s)
		{
			// Returns false for every message and session.
			return false;
		}
	} // BWToolStripCtrl

	// =========================================================================
	public class BWStatusStripCtrl : StatusStrip
	{
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			ClickThrough.handle(ref m);
		}
	} // BWStatusStripCtrl

	// =========================================================================
	abstract public class BWToolStripElement : BWElement
	{
		/// <summary>
		/// Groups items by the setting they belong to; checkContext treats all as matching any
		/// context.
		/// </summary>
		public enum Context { none = 0, process = 1, session = 2, all = 3 };
		// =====================================
		public enum LockLevel { none = 0, Enabled = 1, Checked = 2, remove = 4, sesremove = 8, all = 255 };

		protected Boolean _enabled = true;
		/// <summary>
		/// -1 means not set; getHPrc uses this only when the base returns -1.
		/// </summary>
		protected int _hprc = -1;

		protected Context _context = Context.all;
		/// <summary>
		/// A bit set of LockLevel values; processItems skips an item for any level it is locked
		/// for. Example: Enabled|remove (5) keeps the item from being disabled or removed, but
		/// Checked can still change.
		/// </summary>
		protected LockLevel _lock = LockLevel.none;

		[XmlAttribute("enabled", DataType = "boolean"), DefaultValue(true)]
		public bool Enabled { get => _enabled; set => _enabled = value; }

		[XmlAttribute("hprc", DataType = "int"), DefaultValue(-1)] 
		public int Hprc { get => _hprc; set => _hprc = value; }

		[XmlAttribute("context")]
		public String SIContext
		{
			get => _context.ToString();
			// Unknown names fall back to all, the default passed to parseEnum.
			set => _context = BWSysUtils.parseEnum<Context>(value, Context.all);
		}

		[XmlIgnore]
		public Context IContext { get => _context; set => _context = value; }

		[XmlAttribute("lock"), DefaultValue(LockLevel.none)]
		public LockLevel Lock { get => _lock; set => _lock = value; }

		// =====================================
		public override int getHPrc()
		{
			int hp = base.getHPrc();
			if (hp == -1) hp = _hprc;
			return hp;
		}
		// =====================================
		public bool hasLockLevel(LockLevel l)
		{
			// True when any bit of l is set in _lock; none (0) never matches, and all matches any
			// lock.
			return (_lock & l) > 0;
		}
		// =====================================
		public static void processKeys(ToolStrip strip, LockLevel ll, Boolean state, params String[] ids)
		{
			foreach (String id in ids)
			{
				// "*" applies to the top-level items only; any other id is searched by name
				// through nested drop-down items as well.
				if (id.Equals("*")) processItems(ll, state, strip.Items);
				else processItems(ll, state, strip.Items.Find(id, true));
			}
		}
		// =====================================
		public static void processItems(LockLevel ll, Boolean state, System.Collections.ICollection items)
		{
			System.Collections.Generic.List<BWToolStripElement> rmlst = new System.Collections.Generic.List<BWToolStripElement>(); // to avoid case of collection modified
			foreach (ToolStripItem ti in items)
			{
				BWToolStripElement b = ti.Tag as BWToolStripElement;
				if (b != null && !b.hasLockLevel(ll))
				{
					// remove takes every unlocked item, and sesremove only those whose context is
					// session. Any other level is used as a property name, such as Enabled or
					// Checked, and set to state through BWSysUtils.setProperty.
					switch (ll)
					{
						case LockLevel.remove: rmlst.Add(b); break;
						case LockLevel.sesremove:
							{
								if (b._context == Context.session)
								{
									rmlst.Add(b);
								}
								break;
							}
						default: BWSysUtils.setProperty(ll.ToString(), state, ti, b); break;
					}
				}
			}
			foreach (BWToolStripElement b in rmlst)
			{
				b.dispose();
			}
		}
		// =====================================
		public static Boolean checkContext(ToolStripItem ti, Context context)
		{
			// A request for all matches every item. Otherwise an item is excluded only when its
			// own context is neither all nor the requested one, e.g. process against session gives
			// false. Items without an element tag always match.
			if (context == Context.all) return true;
			else
			{
				if (ti.Tag is BWToolStripElement)
				{
					Context tic = (ti.Tag as BWToolStripElement)._context;
					if (tic != Context.all && tic != context) return false;
				}
			}
			return true;
		}
		// =====================================
		public static void enableItems(ToolStripItemCollection ic, Context context, Boolean enable)
		{
			// With enable true, every matching item is enabled. With false, only items whose
			// element has Enabled false are disabled, and the rest keep their state. An item
			// filtered out by context is skipped together with its drop-down children.
			foreach (ToolStripItem ti in ic)
			{
				if (checkContext(ti, context) == false) continue;
				if (!enable) // disable all others
				{
					if (ti.Tag is BWToolStripElement)
					{
						Boolean enabled = (ti.Tag as BWToolStripElement).Enabled;
						if (!enabled) ti.Enabled = false;
					}
				}
				else
				{
					ti.Enabled = true; // enable all others
				}
				if (ti is ToolStripDropDownItem) enableItems(((ToolStripDropDownItem)ti).DropDownItems, context, enable);
			}
		}
		/// <summary>
		/// processItems calls this for every item it removes.
		/// </summary>
		public abstract void dispose();
	} // BWToolStripElement
}
