namespace AlnoLio {
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Windows.Forms;

/**
	<component name="BWChoice">
	  <desc>This component holds a collection of items, displaying one of them at any given time purposely. It is
		best to be used in case of space constraints when there are items that are selected at some times,
		but not others, so that their presence is not needed continuously. The data can be initialized by
		some XML content, which effectively hopefuls to elaborate diffent details about the individual
		entries, like images, tooltips or the even styling-dependent visual layout of each entry
		individually. A refinement for the pluggable component is the <c>BWCombo</c> which implements
		what Windows calls a combo box, which consists of a traditional <i>choice</i> and an additional
		edit field integrated directly into it.
	  </desc>
	  <properties>
		<xsd:attribute name="edit" type="xsd:boolean" default="true">
		  <xsd:annotation>
			<xsd:documentation>Defines the appearence of the control, similar to the <c>BWCombo</c>. Default state is
			editable in terms of being able to write text that may or may not match the choice's inherent list
			of values.</xsd:documentation>
		  </xsd:annotation>
		</xsd:attribute>
		<xsd:attribute name="valselect" type="xsd:boolean" default="true">
		  <xsd:annotation>
			<xsd:documentation>When set true explicitly switches the control into the mode to trigger validation if a new
			selection is made in its list.</xsd:documentation>
		  </xsd:annotation>
		</xsd:attribute>
		<xsd:attribute name="sorted" type="xsd:boolean" default="false">
		  <xsd:annotation>
			<xsd:documentation>When true causes the entries of the list to be sorted, will not actively change
			to an eventual post-initialization state later on.</xsd:documentation>
		  </xsd:annotation>
		</xsd:attribute>
		<xsd:attribute name="select" type="xsd:int" default="-1">
		  <xsd:annotation>
			<xsd:documentation>Applies an initial selection of the given index of this control.</xsd:documentation>
		  </xsd:annotation>
		</xsd:attribute>
		<xsd:attribute name="maxvis" type="xsd:int" default="10">
		  <xsd:annotation>
			<xsd:documentation>Defines the number of simultaneously visible entries out of the current list.</xsd:documentation>
		  </xsd:annotation>
		</xsd:attribute>
		<xsd:attribute name="maxlen" type="xsd:int" default="32767">
		  <xsd:annotation>
			<xsd:documentation>Defines the maximum number of text characters that this choice can contain. Although
			this is set to 32767 by default, it is strongly advised to actually scale this value down to the
			most logical limit because the user will never have a good means to check the boundariness of
			input otherwise and losing apprehension of the content causes severe damage in a GUI.</xsd:documentation>
		  </xsd:annotation>
		</xsd:attribute>
		<xsd:attribute name="hint" type="xsd:string">
		  <xsd:annotation>
			<xsd:documentation>When this optional value is set this content hint will be displayed until something
			else has been entered explicitly. This is the most common means to hint the user what to do.</xsd:documentation>
		  </xsd:annotation>
		</xsd:attribute>
		<xsd:attribute name="filter" type="xsd:string">
		  <xsd:annotation>
			<xsd:documentation>Holds a regular expression that is used to refine input for this choice by verifying each
			accepted non-navigational keyboard input against a statement. Entries that violate this statement
			will effectively be rejected / ignored by the underlying control.</xsd:documentation>
		  </xsd:annotation>
		</xsd:attribute>
	  </properties>
	  <events>
		<xsd:element name="selected">
		  <xsd:annotation>
			<xsd:documentation>Triggers whenever a new selection state has been established.</xsd:documentation>
		  </xsd:annotation>
		</xsd:element>
		<xsd:element name="rangerequest">
		  <xsd:annotation>
			<xsd:documentation>Triggers an event for the context framework to reference services required for
			implementing any kind of content known by its character range.</xsd:documentation>
		  </xsd:annotation>
		</xsd:element>
		<xsd:element name="validate">
		  <xsd:annotation>
			<xsd:documentation>This event requests a validation cycle to pass. Be aware that this event might happen too
			often when the combo behaves raw.</xsd:documentation>
		  </xsd:annotation>
		</xsd:element>
		<xsd:element name="pselectionchanged">
		  <xsd:annotation>
			<xsd:documentation>Provocable-event of a choice that sets a new selection state.</xsd:documentation>
		  </xsd:annotation>
		</xsd:element>
	  </events>
	  <commands type="object">
		<xsd:attribute name="addItems">
		  <xsd:annotation>
			<xsd:documentation>No attribute content.</xsd:documentation>
		  </xsd:annotation>
		  <xsd:complexType>
			<xsd:sequence>
			  <xsd:element name="items" type="object-State">
				<xsd:annotation>
				  <xsd:documentation>Holds a list of items to add.</xsd:documentation>
				</xsd:annotation>
			  </xsd:element>
			</xsd:sequence>
		  </xsd:complexType>
		</xsd:attribute>
		<xsd:attribute name="removeItems">
		  <xsd:annotation>
			<xsd:documentation>No attribute content.</xsd:documentation>
		  </xsd:annotation>
		  <xsd:complexType>
			<xsd:sequence>
			  <xsd:element name="items" type="object-item-List">
				<xsd:annotation>
				  <xsd:documentation>Holds a list of item references which can be references by ID or INDEX.</xsd:documentation>
				</xsd:annotation>
			  </xsd:element>
			</xsd:sequence>
		  </xsd:complexType>
		</xsd:attribute>
		<xsd:attribute name="insertItems">
		  <xsd:annotation>
			<xsd:documentation>No attribute content.</xsd:documentation>
		  </xsd:annotation>
		  <xsd:complexType>
			<xsd:sequence>
			  <xsd:element name="items" type="object-State">
				<xsd:annotation>
				  <xsd:documentation>Holds items that are going to be inserted.</xsd:documentation>
				</xsd:annotation>
			  </xsd:element>
			  <xsd:element name="id" type="object-item-ID" minOccurs="0">
				<xsd:annotation>
				  <xsd:documentation>Optional reference to an existing ID above the items are going to be
				  added. Effectively adds items to the end of the list if omitted.</xsd:documentation>
				</xsd:annotation>
			  </xsd:element>
			</xsd:sequence>
		  </xsd:complexType>
		</xsd:attribute>
		<xsd:attribute name="selectItem">
		  <xsd:annotation>
			<xsd:documentation>No attribute content.</xsd:documentation>
		  </xsd:annotation>
		  <xsd:complexType>
			<xsd:sequence>
			  <xsd:element name="id" type="object-item-ID" minOccurs="0">
				<xsd:annotation>
				  <xsd:documentation>Optional reference to an existing ID above the items are going to be
				  added. Effectively adds items to the end of the list if omitted.</xsd:documentation>
				</xsd:annotation>
			  </xsd:element>
			  <xsd:element name="idx" type="object-item-Index" minOccurs="0">
				<xsd:annotation>
				  <xsd:documentation>Sets the selection state respective to the given zero-based index.</xsd:documentation>
				</xsd:annotation>
			  </xsd:element>
			</xsd:sequence>
		  </xsd:complexType>
		</xsd:attribute>
		<xsd:attribute name="setTooltips">
		  <xsd:annotation>
			<xsd:documentation>Applies new tooltips to given choice items given by content.</xsd:documentation>
		  </xsd:annotation>
		  <xsd:complexType>
			<xsd:sequence>
			  <xsd:element name="items" type="object-State">
				<xsd:annotation>
				  <xsd:documentation>A text block that contains a list of tooltips each having "#" as a
				  token of separation to split tooltips by.</xsd:documentation>
				</xsd:annotation>
			  </xsd:element>
			</xsd:sequence>
		  </xsd:complexType>
		</xsd:attribute>
		<xsd:attribute name="setHint">
		  <xsd:annotation>
			<xsd:documentation>Sets the ContentHint of this control to the given String value.</xsd:documentation>
		  </xsd:annotation>
		  <xsd:complexType>
			<xsd:sequence>
			  <xsd:element name="hint" type="object-State">
				<xsd:annotation>
				  <xsd:documentation>Any plain String value.</xsd:documentation>
				</xsd:annotation>
			  </xsd:element>
			</xsd:sequence>
		  </xsd:complexType>
		</xsd:attribute>
		<xsd:attribute name="setText">
		  <xsd:annotation>
			<xsd:documentation>Sets the textual content of the BWChoice component.</xsd:documentation>
		  </xsd:annotation>
		  <xsd:complexType>
			<xsd:sequence>
			  <xsd:element name="text" type="object-State">
				<xsd:annotation>
				  <xsd:documentation>Holds the text to set on the control.</xsd:documentation>
				</xsd:annotation>
			  </xsd:element>
			</xsd:sequence>
		  </xsd:complexType>
		</xsd:attribute>
		<xsd:attribute name="setSelectOnly">
		  <xsd:annotation>
			<xsd:documentation>Implements a vendor-specific command that archieves a similar appearance like
			<c>readOnly</c> but retains the ability to trigger a selection list.</xsd:documentation>
		  </xsd:annotation>
		  <xsd:complexType>
			<xsd:sequence>
			  <xsd:element name="selectonly" type="object-State">
				<xsd:annotation>
				  <xsd:documentation>Choice whether select-only should be applied (TRUE, default) or removed (FALSE).</xsd:documentation>
				</xsd:annotation>
			  </xsd:element>
			</xsd:sequence>
		  </xsd:complexType>
		</xsd:attribute>
	  </commands>
	</component>
*/
	/**
	 * <summary>BWChoice is a IBWTypeExecutor implementation to share the implementation of
	 * a BWCombo box (combo box with text field) and a pure selection box without user input.</summary>
	 */
	public class BWChoice : BWBorderCtrl, Validating, BWCmdEntrySniffer {
		/**
		 * <summary>Defines the appearence of the control, similar to the <c>BWCombo</c>. Default state is
		 * editable in terms of being able to write text that may or may not match the choice's inherent list
		 * of values.</summary>
		 **/
		[Description("Editable style"), Category("Misc"), XmlAttribute("edit", DataType = "boolean"), DefaultValue(true)]
		public bool Editable {
			get {
				return _edit == ComboBoxStyle.DropDown;
			}
			set {
				// Editable maps to DropDown, which allows free text, and non-editable maps to
				// DropDownList, which allows choosing from the list only.
				_edit = value ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;

				if (_ctrl != null) {
					getCtrl().DropDownStyle = _edit;
				}
			}
		}
		
		/**
		 * <summary>When set true explicitly switches the control into the mode to trigger validation if a new
		 * selection is made in its list.</summary>
		 **/
		[Description("validate on item selection"), Category("Misc"), XmlAttribute("valselect", DataType = "boolean"), DefaultValue(true)]
		public bool ValidateSelect {
			get { return _validateSelect; }
			set { _validateSelect = value; }
		}

		/**
		 * <summary>When true causes the entries of the list to be sorted, will not actively change
		 * to an eventual post-initialization state later on.</summary>
		 **/
		[Description("sorted"), Category("Misc"), XmlAttribute("sorted", DataType = "boolean"), DefaultValue(false)]
		public bool Sorted {
			get { return _sorted; }
			set {
				_sorted = value;

				if (_ctrl != null) {
					getCtrl().Sorted = _sorted;
				}
			}
		}

		/**
		 * <summary>Applies an initial selection of the given index of this control.</summary>
		 **/
		[Description("Selection index"), Category("Misc"), XmlAttribute("select", DataType = "int"), DefaultValue(-1)]
		public int SelIdx {
			get {
				return _select;
			}
			set {
				_select = value;

				// A negative index is stored but selects nothing. An index past the end is stored
				// and logged, but not applied.
				if (_ctrl != null && _select > -1) {
					BWChoiceCtrl oChoice = getCtrl();

					// Before the items are loaded, the count is 0 and any index logs this warning.
					// applyContent sets the index again once the list is filled.
					if (_select >= oChoice.Items.Count) {
						BWLog.warning(String.Format("Invalid choice selection: {0} {1}>={2}", Id, _select, oChoice.Items.Count), null);
					} else
						selectIndex(_select, false);
				}
			}
		}

		/**
		 * <summary>Defines the number of simultaneously visible entries out of the current list.</summary>
		 **/
		[Description("Number of visible dropdown items"), Category("Misc"), XmlAttribute("maxvis", DataType = "int"), DefaultValue(10)]
		public int MaxVis {
			get { return _maxvis; }
			set {
				_maxvis = value;
				if (_ctrl != null) {
					getCtrl().MaxDropDownItems = _maxvis;
				}
			}
		}



		/**
		 * <summary>Defines the maximum number of text characters that this choice can contain. Although
		 * this is set to 32767 by default, it is strongly advised to actually scale this value down to the
		 * most logical limit because the user will never have a good means to check the boundariness of
		 * input otherwise and losing apprehension of the content causes severe damage in a GUI.</summary>
		 **/
		[Description("Maximum number of characters"), Category("Misc"), PropertyOrder(1), XmlAttribute("maxlen", DataType = "int"), DefaultValue((short)32767)]
		public int MaxLen {
			get {
				return _maxLen;
			}
			set {
				_maxLen = value;
				if (_ctrl != null) {
					getCtrl().MaxLength = _maxLen;
				}
			}
		}

		[Browsable(false), XmlAttribute("align")]
		public string ITextAlign {
			// Returns null for the default Left alignment so that the attribute is left out when
			// serialized. The same rule applies to ACMode with Append.
			get { return _align != HorizontalAlignment.Left ? _align.ToString() : null; }
			set { TTextAlign = BWSysUtils.parseEnum(value, HorizontalAlignment.Left); }
		}

		/**
		 * <summary>The horizontal alignment of the contained ListItem.</summary>
		 **/
		[Description("text alignment"), DisplayName("TextAlign"), XmlIgnore]
		public HorizontalAlignment TTextAlign {
			get { return _align; }
			set { _align = value; }
		}

		[Description("Content hint"), Category("Misc"), PropertyOrder(2), XmlAttribute("hint")]
		public string Hint {
			get { return _hint; }
			set { _hint = value; }
		}

		#region filter
		[Description("RegEx filter"), Category("Misc"), PropertyOrder(3), XmlAttribute("filter")]
		public string Filter {
			get { return _filter != null ? _filter.Pattern : null; }
			set { _filter = new BWTextInputFilter(value); }
		}
		#endregion

		[Browsable(false), XmlAttribute("acmode")]
		public string ACMode {
			get { return _acMode != AutoCompleteMode.Append ? _acMode.ToString() : null; }
			set { _acMode = BWSysUtils.parseEnum(value, AutoCompleteMode.Append); }
		}

		private int _dataProducers = 0;

		protected ComboBoxStyle _edit = ComboBoxStyle.DropDownList;
		[XmlAttribute("value")]
		public string _initValue = null;
		[XmlAttribute("padding", DataType = "int")]
		public int _padding = 2;

		protected bool _validateSelect = false, _sorted = false;
		protected int _select = -1;
		protected int _maxvis = 10;

		private int _maxLen = 32767;
		protected HorizontalAlignment _align = HorizontalAlignment.Left;

		private string _hint = null;
		private BWTextInputFilter _filter = null;
		protected AutoCompleteMode _acMode = AutoCompleteMode.Append;
		private ToolTip _itemsTip = null;
		#region enumerations
		internal enum EventsSpec {
			none, selected, validate, rangerequest, pselectionchanged
		}
		#endregion

		public BWChoice() {
		}

		private BWChoiceCtrl getCtrl() {
			return (BWChoiceCtrl)_ctrl;
		}

		#region BWComponent implementation
		public override Type getCtrlType(ClientMode mode) {
			return typeof(BWChoiceCtrl);
		}
		
		public override void dispose(bool full) {
			base.dispose(full);
		}
		#endregion

		#region BWCtrl implementation
		public override void preInitialize(CreateContext ctx, Control c) {
			base.preInitialize(ctx, c);

			BWChoiceCtrl oChoice = (BWChoiceCtrl)c;

			oChoice.MeasureItem += new MeasureItemEventHandler(choice_MeasureItem);

			// Variable owner drawing is required for the per-item heights from choice_MeasureItem
			// and for the custom drawing in choice_DrawItem.
			oChoice.DrawMode = DrawMode.OwnerDrawVariable;
			oChoice.DrawItem += new DrawItemEventHandler(choice_DrawItem);
			oChoice.DropDown += new EventHandler(choice_DropDown);
			oChoice.DropDownClosed += new EventHandler(choice_DropDownClosed);
			oChoice.Sorted = _sorted;

			oChoice.AutoCompleteSource = AutoCompleteSource.ListItems;
			oChoice.AutoCompleteMode = _acMode;
			oChoice.MaxDropDownItems = _maxvis;
			oChoice.Filter = _filter;
		}

		private void BWChoice_OnHover(object sender, ChoiceHoverEventArgs e) {
			if (_itemsTip != null)
				_itemsTip.Hide(sender as IWin32Window);

			var iw = getCtrl().Items[e.ItemIndex] as ItemWrapper;
			if (!String.IsNullOrEmpty(iw._tooltip)) {
				if (_itemsTip == null)
					_itemsTip = new ToolTip();
				_itemsTip.Show(iw._tooltip, sender as IWin32Window,
					e.ItemOffset.X + (Cursor.Current.Size.Width / 2), e.ItemOffset.Y, 5000);
			}
		}

		public override void initElement(Control c) {
			ComboBox oCombo = (ComboBox)c;

			base.initElement(c);

			// Writes the stored style and length back through the setters, so they reach the
			// control that now exists.
			Editable = _edit == ComboBoxStyle.DropDown;
			if (_maxLen > -1)
				MaxLen = _maxLen;
		}
		
		public override void onStateStyleChange(BWStateStyles.State sNew, BWStateStyles.State sOld) {
			// Only the readOnly state sets ReadOnly. Any other state clears it if it is set.
			if (sNew == BWStateStyles.State.readOnly)
				getCtrl().ReadOnly = true;
			else if (getCtrl().ReadOnly)
				getCtrl().ReadOnly = false;

			base.onStateStyleChange(sNew, sOld);
		}
		#endregion

		private int getTooltipCount() {
			int cnt = 0;

			foreach (Object o in getCtrl().Items) {
				ItemWrapper iw = o as ItemWrapper;

				if (!String.IsNullOrEmpty(iw._tooltip))
					++cnt;
			}

			return cnt;
		}

		#region duplicate item searching
		private bool findNamedItem(ComboBox.ObjectCollection col, string name, ref ItemWrapper match) {
			if (name == null)
				return false;

			foreach (Object o in col) {
				ItemWrapper iw = o as ItemWrapper;
				if (name.Equals(iw._id)) {
					match = iw;
					return true;
				}
			}

			return false;
		}
		#endregion
		
		#region itemdata loading
		/**
		 * <summary>Parse ItemWrapper information from li constists below given node.</summary>
		 * <param name="col">ItemWrapper instances are getting added to this <c>List<ItemWrapper></c> instance.</param>
		 * <param name="root">XmlNode to begin working base on.</param>
		 * <param name="elem">Element where context information will be organised from.</param>
		 **/
		public ItemWrapper[] loadItemData(List<ItemWrapper> col, XmlNode root, BWElement elem) {
			string key;
			BWImageMap imgMap = Session.ImageMap;
			Brush defaultBrush = new SolidBrush(elem._ctrl.ForeColor);

			foreach (XmlNode n in XMLUtils.selectNodes(root, "li")) {
				// The background job may outlive the element. Parsing stops once the control is
				// gone, and the items parsed so far are still returned.
				if (elem._ctrl == null) break; // since the job was created then element disposed, abort.
				ItemWrapper iw = new ItemWrapper(n, col.Count, _align, _padding);

				// instantiate image if existent
				if (imgMap.tryLoadImage(out key, n, elem.Session.DataLoader)) {
					iw._img = imgMap.imgLst.Images[key];
				}

				iw.applyStyle(
					XMLUtils.getNodeStyle(n, elem, false), elem._ctrl, defaultBrush);

				col.Add(iw);
			}
		
			// The returned array also contains any entries that were already in col before this
			// call.
			return col.ToArray();
		}

		/**
		 * <summary>Parse ItemWrapper information from a character separated string.</summary>
		 * <param name="col">ItemWrapper instances are getting added to this <c>List<ItemWrapper></c> instance.</param>
		 * <param name="sArray">splittable string.</param>
		 * <param name="split">separator characters.</param>
		 * <param name="elem">Element where context information will be organised from.</param>
		 **/
		public ItemWrapper[] loadItemData(List<ItemWrapper> col, string sArray, char[] split, BWElement elem) {
			Brush defaultBrush = new SolidBrush(elem._ctrl.ForeColor);

			string[] sVal = sArray.Split(split);

			// An empty string still splits into one empty entry, so one blank item is produced.
			for (int i=0; i<sVal.Length; i++) {
				if (elem._ctrl == null) break; // since the job was created then element disposed, abort.
				// The item index here is the position in the split string, not col.Count as in the
				// XML overload.
				ItemWrapper iw = new ItemWrapper(sVal[i], i, _align, _padding);
				iw.applyStyle(null, elem._ctrl, defaultBrush);
				col.Add(iw);
			}
		
			return col.ToArray();
		}
		#endregion

		#region public command implementations
		public override void cmd_setContent(XmlNode cmd, XmlNodeList cmdParams) {
			_initValue = null;
			// New content discards the initial value and the stored index, so applyContent does
			// not apply stale ones to the new items.
			_select = -1;

			base.cmd_setContent(cmd, cmdParams);
		}

		public void cmd_setHint(XmlNode cmd, XmlNodeList cmdParams) {
			XmlNode n = null;
			if (XMLUtils.tryFindNode(cmdParams, ref n, "hint")) {
				Hint = n.InnerText.Trim();
				if (_ctrl != null) _ctrl.Refresh();
			}
		}

		public void cmd_selectItem(XmlNode cmd, XmlNodeList cmdParams) {
			XmlNode nSel = null;

			if (XMLUtils.tryFindNode(cmdParams, ref nSel, "id")) {
				ItemWrapper iw = null;
				if (findNamedItem(getCtrl().Items, nSel.InnerText.Trim(), ref iw))
					selectItem(iw, false);
			}
			else if (XMLUtils.tryFindNode(cmdParams, ref nSel, "idx")) {
				int idx = Int32.Parse(nSel.InnerText.Trim());
				// While a background load is running, the index is kept for applyContent, because
				// the items it refers to do not exist yet. A negative index is not deferred and
				// clears the selection at once.
				if (_dataProducers > 0 && idx > -1)
					_select = idx;
				else
					selectIndex(idx, false);
			}

			// The internal selection-change notice is sent even when no item matched.
			notifyChanged("pselection");
		}
		
		public void cmd_addItems(XmlNode cmd, XmlNodeList cmdParams) {
			XmlNode nSel = null;

			if (XMLUtils.tryFindNode(cmdParams, ref nSel, "items")) {
				ItemWrapper[] arr = loadItemData(new List<ItemWrapper>(), nSel, this);

				getCtrl().Items.AddRange(arr);
			}
		}
		
		public void cmd_removeItems(XmlNode cmd, XmlNodeList cmdParams) {
			foreach (ItemWrapper iw in collectItems(cmd, cmdParams)) {
				// Items collected twice are removed once, and the second removal finds nothing to
				// remove.
				getCtrl().Items.Remove(iw);
			}
		}
		
		public void cmd_setTooltips(XmlNode cmd, XmlNodeList cmdParams) {
			String[] ttips;
			if (XMLUtils.trySelectNodeVals(cmd, out ttips, "tooltips", "tooltip")) {
				try {
					for (int i=0; i<ttips.Length; i++) {
						// Tooltips are matched to items by position. If there are more tooltips
						// than items, the extra index throws, the error is logged, and the
						// tooltips already assigned stay in place.
						ItemWrapper iw = getCtrl().Items[i] as ItemWrapper;
						iw._tooltip = ttips[i];
					}
				} catch (Exception e) {
					BWLog.error("Choice tooltip mismatch", e);
				}
			}
		}
		
		public void cmd_insertItems(XmlNode cmd, XmlNodeList cmdParams) {
			ComboBox cb = getCtrl();
			XmlNode[] idList = XMLUtils.findNodes(cmdParams, "items", "id");
			if (idList[0] != null) {
				ItemWrapper anchor = null;
				ItemWrapper[] arr = loadItemData(new List<ItemWrapper>(), idList[0], this);

				if (idList[1] != null && findNamedItem(cb.Items, idList[1].InnerText.Trim(), ref anchor)) {
					// Items are inserted in order starting at the anchor's position, so they end
					// up above the anchor with their order kept. If the id is missing or unknown,
					// they are added at the end.
					int pos = cb.Items.IndexOf(anchor);
					foreach (ItemWrapper iw in arr)
						getCtrl().Items.Insert(pos++, iw);
				} else {
					foreach (ItemWrapper iw in arr)
						getCtrl().Items.Add(iw);
				}
			}
		}

		public void cmd_setText(XmlNode cmd, XmlNodeList cmdParams) {
			XmlNode nText = XMLUtils.findNode(cmdParams, "text");
			if (nText != null) {
				BWSysEvtFilter.filter(
					true, this, () => {
						BWChoiceCtrl oChoice = getCtrl();
						string txt = nText.InnerText.Trim();

						rawSetText(txt);
						// Moves the caret to the end of the new text, and resetting TextModified
						// keeps the server's own text from counting as an edit.
						oChoice.Select(txt.Length, 0);
						oChoice.TextModified = false;
					}, new string[] { "*" }
					);
			}
		}

		public void cmd_setSelectOnly(XmlNode cmd, XmlNodeList cmdParams) {
			bool selectOnly = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams, "selectonly"), true);

			BWSysEvtFilter.filter(
				true, this, () => {
					// Select-only switches the control to the non-editable drop-down list style,
					// and the size patch is applied again afterwards.
					Editable = !selectOnly;
					if (_ctrl != null) getCtrl().applySizePatch();
				}, new string[] { "*" }
				);
		}

		/**
		 * <summary>Set text value of the ComboBox context when parsing content.</summary>
		 * <param name="txt">Not null value to set.</param>
		 **/
		private void rawSetText(string txt) {
			BWChoiceCtrl oChoice = getCtrl();
			AutoCompleteMode orgMode = oChoice.AutoCompleteMode;

			// Note: otherwise this would copy the value immediately after assignment onto the combobox itself
			oChoice.AutoCompleteMode = AutoCompleteMode.None;
			setText(txt, false);

			// restore otherwise manipulated value
			oChoice.AutoCompleteMode = orgMode;
		}
		#endregion //public command implementations

		#region IBWSupport implementation
		public override void setRawContent(XmlNode nCont) {
			XmlNode nValue = null;
			BWChoiceCtrl oChoice = getCtrl();
			// Records focus before the items are cleared, including a focus that is only pending
			// in the deferred-focus request. If clearing the items takes focus away, a new focus
			// request is queued so that focus comes back to this control.
			bool hadFocus = oChoice.Focused
				|| Dialog._updateDeferredFocus.getTarget<Control>() == oChoice;

			oChoice.Items.Clear();
			if (hadFocus && !oChoice.Focused) Dialog._focusRequest = new WeakReference(this);

			// Clears the selection explicitly so the old selection does not survive the refill.
			oChoice.SelectedItem = null;

			if (XMLUtils.trySelectNode(nCont, ref nValue, "text")) {
				string txt = nValue.InnerText.Trim();
				rawSetText(txt);
			} else {
				// autoselect for suggestable combos is different
				if (_acMode == AutoCompleteMode.Suggest)
					oChoice.Select(oChoice.TextLength, 0);
				else
					rawSetText(null);
			}
			// The flags are reset after the text is written, so text that came from the server
			// does not count as a user edit in checkModified or in validation.
			oChoice.SelModified = false;
			oChoice.TextModified = false;

			if (XMLUtils.trySelectNode(nCont, ref nValue, "iarray")) {
				// A missing "count" attribute reads as 0, so that list is parsed inline. Only
				// lists with a declared count of at least DEFER_ITEM_SIZE are parsed in the
				// background.
				if (XMLUtils.getAttrNum(nValue, "count", 0) < CBWChoice.DEFER_ITEM_SIZE) {
					// The separator defaults to "#". Every character of the "split" attribute acts
					// as a separator on its own.
					char[] arrSep = XMLUtils.getAttrVal(nValue, "split", "#").ToCharArray();
					string iarr = nValue.InnerText.Trim();
					ItemWrapper[] arrItems = loadItemData(
						new List<ItemWrapper>(), iarr, arrSep, this);
					applyContent(arrItems);
				} else {

					// Each background load raises this counter before it starts and lowers it
					// after its apply step runs. While it is above zero, an index from
					// cmd_selectItem is only stored in _select, and applyContent applies it once
					// the items exist.
					_dataProducers++;
					BWTask.process(1,
						// parse data
						() => {
							char[] arrSep = XMLUtils.getAttrVal(nValue, "split", "#").ToCharArray();
							string iarr = nValue.InnerText.Trim();
							return loadItemData(
								new List<ItemWrapper>(), iarr, arrSep, this);
						},
						// apply data
						(o) => {
							if (_ctrl != null) { // promise of safety
								// Note: the condition about fills a gap when the laziness procedure is called multiple times
								//		 and the latest requested data is the only one to be actually applied.
								if (_dataProducers == 1)
									applyContent(o as ItemWrapper[]);
							}

							_dataProducers--;
						},
						_ctrl, String.Empty);
				}

			// try pick 'simple' content and ignore iteration over nodes
			} else if (XMLUtils.trySelectNode(nCont, ref nValue, "choicelist", "lbody")) {
				loadChoiceList(nValue);

			// hunt down choicelist to get filled BWChoice
			} else {
				string refid = XMLUtils.getAttrVal(nCont, "refid");

				// Walks up through the compound parents and loads the first data element whose id
				// matches refid, ignoring case. The search stops at that match even when it holds
				// no choicelist, so outer parents are never searched after it.
				if (refid != null) {
					// note: take only compounds to search for since the content tree is black-boxed usually
					for (BWCompound compound = this.getParentElement<BWCompound>(); compound != null; compound = compound.getParentElement<BWCompound>()) {
						if (compound._data != null) {
							foreach (XmlElement data in compound._data) {
								string dataId = XMLUtils.getAttrVal(data, "id");
								if (dataId != null && dataId.equalsIgnoreCase(refid)) {
									if (XMLUtils.trySelectNode(data, ref nValue, "choicelist", "lbody")) {
										loadChoiceList(nValue);
									}

									return; // that was the expectation
								}
							}
						}
					}
				}
			}
		}

		private void loadChoiceList(XmlNode nData) {
			if (nData.ChildNodes.Count < CBWChoice.DEFER_ITEM_SIZE) {
				ItemWrapper[] items =
					loadItemData(new List<ItemWrapper>(), nData, this);
				applyContent(items);
			} else {

				// Uses the same counter as the "iarray" path, so a choicelist load and a
				// split-string load that overlap also drop all but the last to finish.
				_dataProducers++;
				BWTask.process(1,
					// parse LI items
					() => {
						return loadItemData(
							new List<ItemWrapper>(), nData, this);
					},
					// apply LI items
					(o) => {
						if (_ctrl != null) { // promise of safety
							// Note: the condition about fills a gap when the laziness procedure is called multiple times
							//		 and the latest requested data is the only one to be actually applied.
							if (_dataProducers == 1)
								applyContent(o as ItemWrapper[]);
						}

						_dataProducers--;
					},
					_ctrl, String.Empty);
			}
		}

		private void applyContent(ItemWrapper[] items) {
			BWChoiceCtrl oCtrl = getCtrl();

			oCtrl.BeginUpdate();
			oCtrl.Items.AddRange(items);
			oCtrl.EndUpdate();

			// The stored index takes precedence over the initial value text. The initial value is
			// only written when the control is editable.
			if (_select > -1)
				SelIdx = _select;
			else if (Editable && _initValue != null)
				rawSetText(_initValue);

			// Leaves one extra row of height in the list. For example, with maxvis 10 and an item
			// height of 15 this gives (10 + 1) * 15 = 165 pixels.
			oCtrl.DropDownHeight = (_maxvis + 1) * oCtrl.ItemHeight; // leading entry fake space
			oCtrl.applySizePatch();
		}

		private List<ItemWrapper> collectItems(XmlNode cmd, XmlNodeList cmdParams) {
			List<ItemWrapper> itemsCol = new List<ItemWrapper>();

			XmlNode nItems = XMLUtils.findNode(cmdParams, "items");
			if (nItems != null) {
				foreach (XmlNode n in XMLUtils.selectNodes(nItems, "id")) {
					ItemWrapper iw = null;
					if (findNamedItem(getCtrl().Items, n.InnerText.Trim(), ref iw)) {
						itemsCol.Add(iw);
					}
				}
				foreach (XmlNode n in XMLUtils.selectNodes(nItems, "idx")) {
					int idx = Int32.Parse(n.InnerText.Trim());
					// An index is parsed and used directly, so text that is not a number or an
					// index out of range throws here. Unknown ids are skipped quietly.
					itemsCol.Add(getCtrl().Items[idx] as ItemWrapper);
				}
			}

			return itemsCol;
		}
		#endregion

		#region change awareness
		protected override bool passComBusy(BWEvent evt) {
			// The internal selection event is let through even while communication is busy.
			if (evt.Name.equalsIgnoreCase("pselectionchanged"))
				return true;
			return base.passComBusy(evt);
		}
		#endregion

		#region BWCmdEntrySniffer implementation
		public void watchCmdEntry(BWCmdEntry e) {
		}
		#endregion
	
		#region BWSupport<Ctrl> implementation
		public override void initEvents() {
			base.initEvents();

			supportedEvents.Add(
				new BWEvent(EventsSpec.selected,
					"SelectedIndexChanged", EventSync.blocking)
				);
			supportedEvents.Add(
				new BWEvent(EventsSpec.rangerequest,
					"KeyPress", EventSync.queued)
				);

			// internal synchonisation
			supportedEvents.Add(
				new BWEvent(EventsSpec.pselectionchanged, null)
				);
		}

		private void selectIndex(int idx, bool notify) {
			// Returns early without touching SelModified when the index is already the current
			// one.
			if (getCtrl().SelectedIndex == idx)
				return; // nothing to do

			// With notify false, all events are filtered while the index changes, so a
			// programmatic selection raises neither selected nor validate.
			BWSysEvtFilter.filter(
				!notify, this, () => {
					getCtrl().SelectedIndex = idx;
					getCtrl().SelModified = false;
				}, new string[] { "*" }
				);
		}

		private void selectItem(object item, bool notify) {
			if (getCtrl().SelectedItem == item)
				return; // nothing to do

			BWSysEvtFilter.filter(
				!notify, this, () => {
					getCtrl().SelectedItem = item;
					getCtrl().SelModified = false;
				}, new string[] { "*" }
				);
		}

		private void setText(string txt, bool notify) {
			BWSysEvtFilter.filter(
				!notify, this, () => {
					getCtrl().Text = txt;
					getCtrl().SelModified = false;
				}, new string[] { "*" }
				);
		}
	
		public bool checkModified() {
			// The selection only counts as an unvalidated change when valselect is off. With
			// valselect on, each selection has already been validated when it was made.
			bool selModif = !_validateSelect && getCtrl().checkSelModified();
			return getCtrl().checkTextModified() || selModif;
		}

		public override bool initEvent(BWEvent evt) {
			bool handled = base.initEvent(evt);

			switch (BWSysUtils.parseEnum(evt.Name, EventsSpec.none)) {
			case EventsSpec.selected:
				return evt.addHandler(this, evt._sysName, new EventHandler(
					(o, e) => { processEvent(evt, null); }
					));
			case EventsSpec.rangerequest:
				return evt.addHandler(this, "KeyPress", new KeyPressEventHandler(
					(o, e) => {
						int txtCharCnt = getCtrl().Text.Length;
						int selTxtCharCnt = getCtrl().SelectedText.Length;

						// check for unselected char
						if (txtCharCnt - selTxtCharCnt == 0)
							processEvent(evt, e);
					}
					));
			case EventsSpec.validate:
				// note: text change on enter (explicit mode)
				//		 or on miss of focus (fuzzy mode)
				evt.addHandler(this, "KeyUp", new KeyEventHandler(
					(o, e) => {
						// Pressing Return raises validation only in the editable style. A
						// selection change counts here only while valselect is off, because with
						// valselect on the selection path already validates.
						if (getCtrl().DropDownStyle == ComboBoxStyle.DropDown) {
							if (e.KeyCode == Keys.Return) {
								bool selMod = !_validateSelect && getCtrl().checkSelModified();
								if (getCtrl().checkTextModified() || selMod) {
									processEvent(evt, null);
								}
							}
						}
					}
					));

				evt.addHandler(this, "SelectedValueChanged", EventSync.blocking, new EventHandler(
					(o, e) => {
						// init: _validateSelect initial false + initially selected value true -> trigger validation
						// set: _validateSelect true -> trigger validation
						// set: (_validateSelect initial false + SelModified true + DropDownClosed false) -> trigger validation
						if (_validateSelect || !getCtrl().DroppedDown) {
							if (getCtrl().checkSelModified()) {
								processEvent(evt, null);
							}
						}
					}
					));
				evt.addHandler(this, "DropDownClosed", new EventHandler(
					(o, e) => {
						// init: _validateSelect initial false + initially selected value false -> trigger validation
						// explicit: _validateSelect false + SelModified true -> trigger validation
						if (!_validateSelect && getCtrl().checkSelModified()) {
							processEvent(evt, null);
						}
					}
					));

				return true;
			}

			return handled;
		}

		public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, object arg, ArrayList args) {
			ItemWrapper sel = ((ComboBox)ctrl._ctrl).SelectedItem as ItemWrapper;
			resolveEventParam(args, "@pos", getCtrl().SelectedIndex);
			// When nothing is selected, @val carries the typed text and @nid is empty.
			resolveEventParam(args, "@val", sel != null ? sel.getValue() : getCtrl().Text);
			resolveEventParam(args, "@nid", sel != null ? sel._id : String.Empty);

			return base.getEventParams(ctrl, evt, arg, args);
		}
		#endregion

		private Color getSelectionBackground() {
			var selClr = Color.Empty;
			if (_initStyle != null) {
				selClr = _initStyle.getAttributeValue("selectionBackColor", Color.Empty);
			}

			return selClr;
		}

		private void choice_DrawItem(object sender, DrawItemEventArgs e) {
			var clr = Color.Empty;
			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
				clr = getSelectionBackground();
			}
			
			// A configured selection colour replaces the system highlight only for selected
			// entries.
			if (clr != Color.Empty)
				e.Graphics.FillRectangle(new SolidBrush(clr), e.Bounds);
			else e.DrawBackground();

			// note: choice has no items at initialization
			if (e.Index >= 0) {
				ComboBox oChoice = sender as ComboBox;
				ItemWrapper iw = oChoice.Items[e.Index] as ItemWrapper;
				if (iw != null)
					iw.drawIn(e.State, e.Graphics, e.Bounds, e.Font, e.ForeColor);
			}

			e.DrawFocusRectangle();

			// very unlikely: requires user interaction
			// note: allow hints when the value has been cleared by user
			if (e.Index == -1 && !String.IsNullOrEmpty(_hint)) {
				BWChoiceCtrl ctrl = getCtrl();
				if (!ctrl.Focused && ctrl.Enabled
					&& ctrl.SelectedItem == null // not sufficient
					) // readOnly is allowed to get a hint since nonsense is unlikely
					e.Graphics.DrawString(_hint, ctrl.Font, BWContentHint.BRUSH_FORE,
						ctrl.ClientRectangle, BWContentHint.ALIGNMENT);
			}
		}
		
		private void choice_MeasureItem(object sender, MeasureItemEventArgs e) {
			if (e.Index >= 0) {
				ItemWrapper iw = ((ComboBox)sender).Items[e.Index] as ItemWrapper;

				// Entries that are not ItemWrapper get zero height, so they take no space in the
				// list.
				if (iw != null)
					e.ItemHeight = iw.preferredHeight(e.ItemHeight);
				else e.ItemHeight = 0;
			}
		}

		private void choice_DropDown(object sender, EventArgs e) {
			ComboBox cb = (ComboBox)sender;

			int iMaxDDW = cb.DropDownWidth;

			Graphics g = cb.CreateGraphics();

			// Note: combo.DropDownHeight sometimes leans to an insufficient height to cover the items
			int listHeight = 0;
			int listWidth = 0;
			foreach (Object o in cb.Items) {
				ItemWrapper iw = o as ItemWrapper;

				if (iw != null) {
					listHeight += iw.preferredHeight(0);
					listWidth = Math.Max(iw.preferredWidth(g), listWidth);
				}
			}

			g.Dispose();

			// if there will be a overlapping scroll bar, respect scrollbar width as well
			if (listHeight > cb.DropDownHeight)
				listWidth += SystemInformation.VerticalScrollBarWidth;

			// The drop-down width only grows and never shrinks below its current value.
			if (iMaxDDW < listWidth)
				iMaxDDW = listWidth;
			cb.DropDownWidth = iMaxDDW;

			// Hover tips are only attached while the list is open and at least one item has a
			// tooltip. The handler is detached again in choice_DropDownClosed.
			if (getTooltipCount() > 0)
				getCtrl().OnHover += new BWChoiceCtrl.HoverEventHandler(BWChoice_OnHover);
		}

		private void choice_DropDownClosed(object sender, EventArgs e) {
			// A newly built delegate with the same target and method is equal to the attached one,
			// so this removes the handler that was added on open.
			if (getTooltipCount() > 0)
				getCtrl().OnHover -= new BWChoiceCtrl.HoverEventHandler(BWChoice_OnHover);
			if (_itemsTip != null)
				_itemsTip.Hide(_ctrl);
		}
	}
}
