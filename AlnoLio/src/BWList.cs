/*
 * Drives a WinForms ListView from XML. setRawContent builds groups, columns and items from the
 * lgroups, lhead and lbody nodes, and the cmd_ methods take later commands that add, replace,
 * insert, remove, select, check, enable, style and sort items. Most item commands find their
 * targets through collectItems by id name or index. Several property setters write to the control
 * only once _ctrl exists, and preInitialize pushes the stored values when it is created. In
 * virtual mode items come from a buffer window starting at _virtualDataOffset, with a placeholder
 * elsewhere, and initEvent turns ListView events into named events whose @ placeholders
 * getEventParams fills.
 */
namespace AlnoLio
{
    using System;
    using System.Reactive;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Collections;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.ComponentModel;

    /// <summary>
    /// Impl BWList for MILELOR-List.
    /// </summary>
    public class BWList : BWScrollableCtrl, ColumnViewIfc
    {
        /// <summary>
        /// Source of a bitmap that postInitialize sets as the list's background image; null or
        /// empty means no image.
        /// </summary>
        string _backImgSrc = null;
        // state
        Size _sizeSnap = Size.Empty;
        /// <summary>
        /// Created once by applyColSorter together with the ColumnClick subscription; null means
        /// neither has happened yet.
        /// </summary>
        ListItemComparer _colSorter = null;
        BWColLayouter _colLayout = new BWColLayouter();
        /// <summary>
        /// Kept so the Virtual setter can unsubscribe the same delegate it subscribed; created in
        /// preInitialize.
        /// </summary>
        RetrieveVirtualItemEventHandler _rvHandler;

        [XmlIgnore]
        public string BackImgSrc
        {
            get { return _backImgSrc; }
            set { _backImgSrc = value; }
        }
        #region XML-Serializable properties
        /// <summary>
        /// List is editable.
        /// </summary>
        [XmlAttribute("editable", DataType = "boolean")]
        [Description("Enable edit mode"),
        Category("Misc"),
        DefaultValue(false)]
        public bool Editable
        {
            get { return _edit; }
            set
            {
                _edit = value;
                // Maps to ListView.LabelEdit once a control exists; before that the value is only
                // stored and preInitialize applies it.
                if (_ctrl != null) getCtrl().LabelEdit = _edit;
            }
        } bool _edit = false;

        /// <summary>
        /// Virtual content provioder.
        /// </summary>
        [XmlAttribute("virtual", DataType = "boolean")]
        [Description("Virtual data mode"),
        Category("Misc"),
        DefaultValue(false)]
        public bool Virtual
        {
            get { return _virtualDataMode; }
            set {
                // Acting only on a real change keeps the same delegate from being subscribed to
                // RetrieveVirtualItem twice.
                if (_virtualDataMode != value)
                {
                    _virtualDataMode = value;
                    if (_ctrl != null)
                    {
                        ListView lv = _ctrl as ListView;
                        lv.VirtualMode = value;
                        if (value) lv.RetrieveVirtualItem += _rvHandler;
                        else lv.RetrieveVirtualItem -= _rvHandler;
                    }
                }
            } 
        }
        bool _virtualDataMode = false;

        [XmlAttribute("multisel", DataType = "boolean")]
        [Description("Multiple selection mode"),
        Category("Misc"),
        DefaultValue(true)]
        public bool MultiSel
        { 
            get { return _multiSel; }
            set
            {
                _multiSel = value;
                if (_ctrl != null) getCtrl().MultiSelect = _multiSel;
            }
        } bool _multiSel = true;

        [XmlAttribute("sortable", DataType = "boolean")]
        [Description("Enable column sorting"),
        Category("Misc"),
        DefaultValue(true)]
        public bool Sortable
        {
            // Read only in preInitialize, so turning it on later does not attach column sorting,
            // though cmd_sort does.
            get { return _sortable; }
            set { _sortable = value; }
        } bool _sortable = true;

        [XmlAttribute("startidx", DataType = "int")]
        [Description("Start index"),
        Category("Misc"),
        DefaultValue(0)]
        public int StartIdx
        {
            get { return _istart; }
            set { _istart = value; }
        } int _istart = 0;

        [XmlAttribute("select", DataType = "int")]
        [Description("Selection index"),
        Category("Misc"),
        DefaultValue(-1)]
        public int SelIdx
        {
            // Index that postInitialize selects; -1, or an index past the last item, selects
            // nothing.
            get { return _isel; }
            set { _isel = value; }
        } int _isel = -1;

        [XmlAttribute("checkstyle", DataType = "boolean")]
        [DefaultValue(false)]
        public bool CheckStyle
        {
            // Applied as ListView.CheckBoxes in preInitialize only.
            get { return _checkStyle; } 
            set { _checkStyle = value; }
        } bool _checkStyle = false;

        #region list view modes
        /// <summary>
        /// While true, loading a header in setRawContent switches the view to Details.
        /// </summary>
        bool _autoViewMode = true;
        /// <summary>
        /// attr viewmode (or _viewMode) (private)
        /// </summary>
        [Browsable(false), XmlAttribute("viewmode", DataType = "string")]
        public string XViewMode 
        { 
            // Null for List so XmlSerializer leaves the attribute out; the setter parses with List
            // as the default argument and goes through ViewMode so the control follows.
            get { return _viewMode != View.List ? _viewMode.ToString() : null; }
            set { ViewMode = BWSysUtils.parseEnum<View>(value, View.List); } 
        }

        /// <summary>
        /// Public serializable property for viewmode.
        /// </summary>
        [Description("list view mode"),
        Category("Misc"),
        DefaultValue("None"),
        XmlIgnore]
        public View ViewMode
        {
            get { return _viewMode; }
            set { _viewMode = value;
                if (_ctrl != null) getCtrl().View = _viewMode;
            }
        } View _viewMode = View.List;

        #endregion
        #region event relay properties
        string _sids;
        /// <summary>
        /// Comma-joined item names in display order, filled by lst_ColumnClick just before the
        /// colsort command is built.
        /// </summary>
        [Browsable(false),
        XmlIgnore]
        public string SIds { get { return _sids; } set { _sids = value; } }
        #endregion
#endregion
        #region List view (Details) virtual mode


        /// <summary>
        /// Virtual-mode buffer: _virtualData holds the items for indexes starting at
        /// _virtualDataOffset, and _virtualDummyItem answers every index outside that window.
        /// </summary>
        private ListViewItem[] _virtualData = null;
        private int _virtualDataOffset = 0;
        private ListViewItem _virtualDummyItem = new ListViewItem("loading...");
        #endregion
        #region construction and initialization
        public BWList()
        { }
    
        /// <summary>
        /// Returns null while no control is bound, since a null reference casts to null.
        /// </summary>
        ListView getCtrl() { return (ListView)_ctrl; } 
        /// <summary>
        /// Return type of related WinForms-Ctrl implementation.
        /// </summary>
        /// <returns></returns>
        public override Type getCtrlType(ClientMode mode)
        {
            return typeof(BWListCtrl);
        }
        /// <summary>
        /// Fixed ListView options come first. Each property is then reassigned its own stored
        /// value, which runs its setter and copies the value onto the control when _ctrl is set.
        /// The header starts hidden, and adoptViewMode shows it later when a column has text.
        /// </summary>
        public override void preInitialize(CreateContext ctx, Control c)
        {
            base.preInitialize(ctx, c);
            ListView lv = c as ListView;
            lv.FullRowSelect = true;
            lv.AutoArrange = true;
            lv.HideSelection = false;
            lv.ShowItemToolTips = true;
            Editable = _edit;
            MultiSel = _multiSel;
            ViewMode = _viewMode;
            lv.HeaderStyle = ColumnHeaderStyle.None;
            lv.CheckBoxes = _checkStyle;
            if (Sortable) applyColSorter();
            _rvHandler = new RetrieveVirtualItemEventHandler(lst_doRetrieveVirtualItem);
            // The stored Virtual value is applied directly so the ListView gets VirtualMode and the
            // retrieve handler together.
            lv.VirtualMode = _virtualDataMode;
            if (_virtualDataMode) lv.RetrieveVirtualItem += _rvHandler;
        }

        /// <summary>
        /// Calls after the first do nothing, so ColumnClick is subscribed only once.
        /// </summary>
        void applyColSorter() 
        {
            if (_colSorter == null)
            {
                // The comparer becomes the list's sorter only once a column is chosen, so the items
                // keep the server's order until then.
                _colSorter = new ListItemComparer();
                getCtrl().ColumnClick += new ColumnClickEventHandler(lst_ColumnClick);
            }
        }

        public override void postInitialize(CreateContext ctx)
        {
            base.postInitialize(ctx);

            ListView lv = getCtrl();

            // selection
            if (SelIdx > -1 && lv.Items.Count > SelIdx)
            {
                selectItem(lv.Items[SelIdx],true,false);
            }

            // background
            if(!String.IsNullOrEmpty(_backImgSrc))
            {
                  //Load the bitmap
                  Bitmap bmp = Session.DataLoader.getImage(_backImgSrc, null, this.Session) as Bitmap;

                  //Create the LV Background image
                  Win32.LVBKIMAGE lvbkImage = new Win32.LVBKIMAGE();

                  //Assign the bitmap
                  lvbkImage.hbm = bmp.GetHbitmap();

                  //Windows will Free the allocated bitmap when it's changed or the Listview is deleted
                  lvbkImage.ulFlags = 0x11;

                  //Send the message to set the image on the ListView
                  Win32.SendMessage(_ctrl.Handle, 0x1044u, 0u, lvbkImage);

                  //Transparent text background
                  Win32.SendMessage(_ctrl.Handle, Win32.LVM_SETTEXTBKCOLOR, IntPtr.Zero, (IntPtr)0xFFFFFFFF);
            }
        }

        #endregion
        #region Win-Implementierung
        public override bool isMsgBusyGranted(Message m)
        {
            if (base.isMsgBusyGranted(m)) return true;
            // While busy, the only mouse message let through is a left double-click. Other mouse
            // messages are dropped, and non-mouse messages follow the base rule.
            if (Win32.isMouseMsg(m)) return m.Msg == (int)NativeMethods.WindowMessages.WM_LBUTTONDBLCLK;
            return false;
        }
        public int getColWidth(int idx)
        {
            ColumnHeader ch = getCtrl().Columns[idx];
            return (ch != null) ? ch.Width : 0;
        }

        public void setColWidth(int idx, int w)
        {
            ColumnHeader ch = getCtrl().Columns[idx];
            if (ch != null) ch.Width = w;
        }
        #region Columnview ifc impl.
        /// <summary>
        /// Cast.
        /// </summary>
        public Control getColView()
        {
            return _ctrl;
        }

        /// <summary>
        /// Change multiple column widths.
        /// </summary>
        public void updateColWidth(bool force)
        {
            // snapshot of last known viewer size
            Size s = _ctrl.Size;
            // _sizeSnap holds the control size at the last layout. An unforced call at an
            // unchanged size returns at once, so two resize notifications at the same size lay out
            // once. Forced calls always lay out and skip the BeginUpdate/EndUpdate pair.
            if (!force && _sizeSnap.Equals(s)) return;
            _sizeSnap = s;
            if (!force) getCtrl().BeginUpdate();
            // Widths are spread over the client width rather than the outer size.
            _colLayout.applyColWidths(_ctrl.ClientSize.Width);
            if (!force) getCtrl().EndUpdate();
        }
        #endregion
        #endregion
        #region event handling
        /// <summary>
        /// Win-ColSorter delegate.
        /// </summary>
        void lst_ColumnClick(object sender, ColumnClickEventArgs e) 
        {
            // Clicking the column already sorted on flips the order, and any other column starts
            // ascending. _colSorter is set here because only applyColSorter attaches this handler.
            if (_colSorter.isSelected(e.Column))
            {
                _colSorter.toggleOrder();
            }
            else
            {
                BWColSpec cspec = getCtrl().Columns[e.Column].Tag as BWColSpec;
                _colSorter.CSpec = cspec;
                _colSorter.Ascend = true;
            }
            getCtrl().ListViewItemSorter = _colSorter;
            getCtrl().Sort();
            // Names are gathered into SIds and a user command is posted to the session queue only
            // when a colsort event is configured.
            BWEvent evt = (_events != null) ? _events.getEvent("colsort") : null;
            if (evt != null)
            {
                ArrayList lst = new ArrayList();
                foreach (ListViewItem lvi in getCtrl().Items)
                {
                    lst.Add(lvi.Name);
                }
                SIds = String.Join(",",lst.ToArray(typeof(string)) as string[]);
                BWMethod mth = evt.parse(this);
                BWCmdQueue.post(Session, BWCmdEntry.createUserCmd(this, mth));
            }

        }

        /// <summary>
        /// A width change that arrives while the spec's _layout flag is set is not counted; any
        /// other change marks the column _modified. The flag is cleared after every change, so one
        /// setting covers exactly one width change.
        /// </summary>
        void lst_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e) 
        {

            ListView lview = sender as ListView;
            BWColSpec cspec = lview.Columns[e.ColumnIndex].Tag as BWColSpec;
            if (!cspec._layout) cspec._modified = true;
            cspec._layout = false;
        }
        #endregion
        #region MILELOR-lifecycle
        /// <summary>
        /// Release resources.
        /// </summary>
        /// <param name="full"></param>
        public override void dispose(bool full)
        {
            // The small image list comes from the session's image map, so it is detached here
            // rather than disposed; the column layouter is released before the base disposes the
            // rest.
            ListView lview = getCtrl();
            if (lview != null)
            {
                lview.SmallImageList = null;
                _colLayout.dispose();
            }
            base.dispose(full);
        }
        #endregion
        # region  commands
        #region sorting

        /// <summary>
        /// Reads idx (default 0) and ascend (default true) from the command node, then turns
        /// sorting on and attaches column clicks if needed. Unlike a header click, it does not flip
        /// the order or post colsort. An exception inside, such as from an idx past the last
        /// column, is caught and the sort is skipped.
        /// </summary>
        public void cmd_sort(XmlNode cmd, XmlNodeList cmdParams)
        {
            int idx = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "idx"), 0);
            bool ascend = XMLUtils.getBoolValue(XMLUtils.selectNode(cmd, "ascend"), true);
            _sortable = true;
            applyColSorter();
            try
            {
                BWColSpec cspec = getCtrl().Columns[idx].Tag as BWColSpec;
                _colSorter.CSpec = cspec;
                _colSorter.Ascend = ascend;
                getCtrl().ListViewItemSorter = _colSorter;
                getCtrl().Sort();
            }
            catch (Exception ) {};
        }
        #endregion
        /// <summary>
        /// void command clear-cmd
        /// </summary>
        public void cmd_clear(XmlNode cmd, XmlNodeList cmdParams)
        {
            // Removes items only; columns and groups stay.
            ListView lv = _ctrl as ListView;
            lv.Items.Clear();
        }

        /// <summary>
        /// Implement removeItems-cmd
        /// </summary>
        public void cmd_removeItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            // variant items/id
            List<ListViewItem.ListViewSubItem>  lstSub = null;
            // Only whole items are removed; ids that match a subitem end up in lstSub and are not
            // acted on.
            foreach (ListViewItem lvi in collectItems(cmd, cmdParams, out lstSub))
            {
                getCtrl().Items.Remove(lvi);
            }
        }

        public void cmd_setViewMode(XmlNode cmd, XmlNodeList cmdParams)
        { 
            // The text goes through XViewMode, so it is parsed with List as the default argument.
            XmlNode nvm = XMLUtils.findNode(cmdParams,"viewmode");
            if (nvm != null)
            {
                XViewMode = nvm.InnerText.Trim();
            }
        }
        /// <summary>
        /// Implement itemSelected-cmd
        /// </summary>
        public void cmd_setItemsSelected(XmlNode cmd, XmlNodeList cmdParams)
        {
            // selected defaults to true and notify to false, both read from the command node.
            // pselection is reported once after the loop, even when no item changed.
            bool state = XMLUtils.getBoolValue(XMLUtils.selectNode(cmd,"selected"),true);
            bool notify = XMLUtils.getBoolValue(XMLUtils.selectNode(cmd, "notify"), false);
            List<ListViewItem.ListViewSubItem> lstSub = null;
            foreach (ListViewItem lvi in collectItems(cmd, cmdParams, out lstSub))
            {
                selectItem(lvi, state,notify);
            }
            notifyChanged("pselection");
            
        }

        /// <summary>
        /// setItemEnabled-cmd
        /// </summary>
        public void cmd_setItemsEnabled(XmlNode cmd, XmlNodeList cmdParams)
        { 
            // enabled is read from the parameters, not the command node, and defaults to true.
            // Disabling twice keeps the look saved the first time, since a Tag already set is not
            // replaced. Enabling hands that saved style to the initial state before the Tag is
            // cleared.
            bool state        = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams,"enabled"),true);
            BWStateStyles.State st;
            List<ListViewItem.ListViewSubItem> lstSub = null;
            foreach (ListViewItem lvi in collectItems(cmd, cmdParams, out lstSub))
            {
                // A disabled item is marked in its Tag, so BWListCtrl refuses the user's checks and
                // selections of it; each cell keeps its own look in its Tag while it shows disabled.
                lvi.Tag = state ? null : (object)BWStateStyles.State.disabled;
                foreach (ListViewItem.ListViewSubItem lvis in lvi.SubItems)
                {
                    if (!state && lvis.Tag == null) lvis.Tag = BWStyle.create(null, lvis);
                    BWStateStyles.applyDefStyle(state ? "initial" : "disabled", lvis, null, lvis.Tag as BWStyle, out st);
                    if (state) lvis.Tag = null;
                }
            }
        }

        /// <summary>
        /// setItemChecked-cmd
        /// </summary>
        public void cmd_setItemsChecked(XmlNode cmd, XmlNodeList cmdParams)
        { 
            // Unlike setItemsSelected, checked comes from the parameters; checkItem skips items
            // already in that state.
            bool state        = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams,"checked"),true);
            List<ListViewItem.ListViewSubItem> lstSub = null;
            foreach (ListViewItem lvi in collectItems(cmd, cmdParams, out lstSub))
            {
                checkItem(lvi, state,false);
            }
        }

        /// <summary>
        /// Set item-tooltip.
        /// </summary>
        public void cmd_setIdTooltip(XmlNode cmd, XmlNodeList cmdParams)
        {

            // Matches the id without regard to case and only against whole items, not subitems.
            // Both an id node and a tooltip or ttb node are needed.
            ListView lv = _ctrl as ListView;
            XmlNode nid = XMLUtils.selectNode(cmd, "id");
            XmlNode nttb = XMLUtils.selectNode(cmd, new string[] { "tooltip", "ttb" });
            if (nid != null && nttb != null)
            {
                ListViewItem lvi = findNamedItem(nid.InnerText.Trim());
                if (lvi != null) lvi.ToolTipText = nttb.InnerText.Trim();
            }
        }

        public void cmd_setItemsStyleRef(XmlNode cmd, XmlNodeList cmdParams)
        {
            // A null style from the lookup makes setItemsStyle return false without touching any
            // item.
            XmlNode nRef = XMLUtils.selectNode(cmd, "styleref");
            BWStyle style = lookupStyle(nRef.InnerText.Trim());
            setItemsStyle(cmd, cmdParams, style);
        }

        public void cmd_setItemsStyle(XmlNode cmd, XmlNodeList cmdParams)
        {
            XmlNode nStyle = XMLUtils.selectNode(cmd, "style");
            // The style node's outer XML is deserialized into a BWStyle.
            BWStyle style = BWSysUtils.deserialize<BWStyle>(nStyle.OuterXml);
            setItemsStyle(cmd, cmdParams, style);
        }

        public void cmd_addItemGroups(XmlNode cmd, XmlNodeList cmdParams)
        {
            // Each group node becomes a new ListViewGroup labelled from its label attribute, and
            // existing groups are kept. Its items node is read through loadDataItems, so the items
            // must sit in an ldata child. ShowGroups turns on only when some group has an items
            // node.
            foreach (XmlNode xGroup in XMLUtils.selectNodes(cmd, new string[] { "groups", "group" }))
            {
                XmlNode nItems = null;
                string label = XMLUtils.getAttrVal(xGroup, "label", String.Empty);
                ListViewGroup lviGrp = new ListViewGroup(label);
                getCtrl().Groups.Add(lviGrp);
                if (XMLUtils.trySelectNode(xGroup, ref nItems, "items"))
                {
                    ListViewItem[] itms = loadDataItems(new List<ListViewItem>(),nItems);
                    lviGrp.Items.AddRange(itms);
                    // A group's items show only as items of the list, with the groups shown.
                    getCtrl().Items.AddRange(itms);
                    getCtrl().ShowGroups = true;
                }
            }
        }

        /// <summary>
        /// Add items.
        /// </summary>
        public void cmd_addItems(XmlNode cmd, XmlNodeList cmdParams)
        { 
            XmlNode nItems = null;
            // New items are appended after the existing ones; toview then scrolls to the named
            // item.
            if (XMLUtils.trySelectNode(cmd, ref nItems, "items"))
            {
                ListViewItem[] itms = loadItems(new List<ListViewItem>(), nItems);
                getCtrl().Items.AddRange(itms);
                toView(cmd);
            }
        }

        /// <summary>
        /// Replace items.
        /// </summary>
        public void cmd_replaceItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            // An item whose name is already in the list takes the old item's place at the same
            // index, and unnamed or unknown items are appended. Example: list a, b, c with a new
            // b2 named b plus d gives a, b2, c, d.
            XmlNode nItems = null;
            if (XMLUtils.trySelectNode(cmd, ref nItems, "items"))
            {
                ListViewItem[] itms = loadItems(new List<ListViewItem>(), nItems);
                ListView.ListViewItemCollection items = getCtrl().Items;
                getCtrl().BeginUpdate();
                foreach (ListViewItem lvi in itms)
                {
                    int i = String.IsNullOrEmpty(lvi.Name)?-1:items.IndexOfKey(lvi.Name);
                    if (i > -1)
                    {
                        items.RemoveAt(i);
                        items.Insert(i, lvi);
                    }
                    else
                    {
                        items.Add(lvi);
                    }
                    
                }
                getCtrl().EndUpdate();
            }

        }

        /// <summary>
        /// insert items.
        /// </summary>
        public void cmd_insertItems(XmlNode cmd, XmlNodeList cmdParams)
        { 
            // Reads items and id from the parameters. Without an id the items are appended. With
            // an id that names an item exactly, case included, they go before it in their own
            // order: an id at index 2 with x and y gives x at 2, y at 3 and the old item at 4. An
            // id that matches nothing inserts nothing.
            ListView lv = _ctrl as ListView;
            lv.BeginUpdate();
            ListViewItem matchi = null;
            ListViewItem.ListViewSubItem matchIS = null;
            
            // find insertion point => insert there
            XmlNode[] nRes = XMLUtils.findNodes(cmdParams, new string[] { "items", "id" });
            if (nRes[0] != null)
            {
                ListViewItem[] itms = loadItems(new List<ListViewItem>(), nRes[0]);
                if (nRes[1] == null)
                {
                    lv.Items.AddRange(itms);
                }
                else
                {
                if (findNamedItem(lv.Items, nRes[1].InnerText.Trim(),out matchi, out matchIS))
                {
                    int idx = matchi.Index;
                    foreach (ListViewItem lvi in itms) 
                        lv.Items.Insert(idx++, lvi);
                }

                }
            }

            toView(cmd);
            lv.EndUpdate();
        }

        #endregion
        #region data setup

 
        /// <summary>
        /// set list content (usually called during initialization)
        /// </summary>
        /// <param name="nCont">content definition node</param>
        public override void setRawContent(XmlNode nCont)
        {
            // Groups are built before items because loadItems finds an item's group by key. The
            // header comes before the body because a cell without its own style takes its column's
            // style. Each section present replaces the old one, and an absent section leaves it as
            // is, except that a missing lgroups turns ShowGroups off.
            ListView lview = _ctrl as ListView;
            lview.SmallImageList = null;

            lview.BeginUpdate();

            // groups
            XmlNode nLGroups = XMLUtils.selectNode(nCont, "lgroups");
            if (nLGroups != null)
            {
                lview.Groups.Clear();
                foreach (XmlNode nLGrp in XMLUtils.selectNodes(nLGroups, "lgroup"))
                {
                    string label = nLGrp.InnerText.Trim();
                    // The id defaults to the label, so a group without an id is found by its label
                    // text.
                    string id = XMLUtils.getAttrVal(nLGrp,"id", label);
                    lview.Groups.Add(id, label);
                }
                lview.ShowGroups = true;
            }
            else
            {
                lview.ShowGroups = false;
            }

            // setup header
            XmlNode nLHeader = XMLUtils.selectNode(nCont, "lhead");
            if (nLHeader != null)
            {
                _colLayout.clear();
                lview.Columns.Clear();
                // A sort column chosen before is gone with the old header.
                lview.ListViewItemSorter = null;
                if (_autoViewMode) ViewMode = View.Details;
                ColumnHeader[] cols = loadHeaderData(new List<ColumnHeader>(), nLHeader);
                lview.Columns.AddRange(cols);
                // The layouter gets the columns together with the name of the property that holds
                // each BWColSpec.
                _colLayout.setData(this, lview.Columns, "Tag");
            }
            // data
            XmlNode nLBody = XMLUtils.selectNode(nCont, "lbody");
            if (nLBody != null)
            {
                lview.Items.Clear();
                ListViewItem[] itms = loadDataItems(new List<ListViewItem>(), nLBody);
                // Virtual content: the items form a buffer for positions starting at offset, in a
                // list of size entries. Example: size 1000, offset 200 and 50 items buffer indexes
                // 200 to 249, and only that range is redrawn.
                if (XMLUtils.getAttrBool(nCont,"virtual",false))
                {
                    Virtual = true;
                    lview.VirtualMode = true;
                    lview.VirtualListSize = XMLUtils.getAttrNum(nCont, "size",0);
                    // reset buffer
                    _virtualDataOffset = XMLUtils.getAttrNum(nCont,"offset",0);;
                    _virtualData = itms;
                    if (_virtualData.Length > 0)
                        lview.RedrawItems(_virtualDataOffset, _virtualDataOffset + _virtualData.Length - 1, false);
                }
                else
                {
                    lview.VirtualMode = false;
                    lview.Items.AddRange(itms);
                }
            }

            // Runs last so the header style matches the final columns.
            adoptViewMode();
            lview.EndUpdate();
        }

        /// <summary>
        /// Scrolls to the item whose key equals the toview text; a missing node, a missing match or
        /// no control does nothing.
        /// </summary>
        private void toView(XmlNode cmd)
        {
            ListView lv = getCtrl();
            string sToView = XMLUtils.getNodeValue(XMLUtils.selectNode(cmd, "toview"),null);
            if (sToView != null && lv != null)
            {
                int idx = lv.Items.IndexOfKey(sToView);
                if (idx > -1) lv.EnsureVisible(idx);
            }
        }

        /// <summary>
        /// Handle setItemStyle-cmds.
        /// <param name="cmd">cmd node</param>
        /// <param name="cmdParams">cmd params nodes</param>
        /// <param name="style">style to apply</param>
        /// </summary>
        private bool setItemsStyle(XmlNode cmd, XmlNodeList cmdParams, BWStyle style)
        {
            // Applies the style to each collected item and all of its cells, then to each lone
            // subitem matched by id; returns false only when there is no style.
            if (style == null) return false;

            List<ListViewItem.ListViewSubItem> lstSub = null;
            foreach (ListViewItem lvi in collectItems(cmd, cmdParams, out lstSub))
            {
                style.applyTo(lvi);
                foreach (ListViewItem.ListViewSubItem lvis in lvi.SubItems)
                {
                    style.applyTo(lvis);
                }
            }
            if (lstSub != null)
            {
                foreach (ListViewItem.ListViewSubItem lvis in lstSub)
                {
                    style.applyTo(lvis);
                }
            }
            return true;
        }

        /// <summary>
        /// Collect list items to perform styling.
        /// </summary>
        List<ListViewItem> collectItems(XmlNode cmd, XmlNodeList cmdParams, out List<ListViewItem.ListViewSubItem> lstSub)
        {
            // Reads the items node from the parameters. Each id child is matched by exact name, a
            // whole item going to the result and a subitem to lstSub, which is created on first
            // need. Each idx child is parsed as an integer and indexes the list directly. Without
            // an items node the list comes back empty.
            List<ListViewItem> lst = new List<ListViewItem>();
            lstSub = null;
            XmlNode nStyItems = XMLUtils.findNode(cmdParams,"items");
            if (nStyItems != null) // variant items/id
            {

                foreach (XmlNode niid in XMLUtils.selectNodes(nStyItems, "id"))
                {
                    ListViewItem matchi = null;
                    ListViewItem.ListViewSubItem matchIS = null;
                    if (findNamedItem(getCtrl().Items, niid.InnerText.Trim(), out matchi, out matchIS))
                    {
                        if (matchi != null) lst.Add(matchi);
                        else if (matchIS != null)
                        {
                            if (lstSub == null) 
                                lstSub = new List<ListViewItem.ListViewSubItem>();
                            lstSub.Add(matchIS);
                        }
                            
                    }
                }
                foreach (XmlNode nidx in XMLUtils.selectNodes(nStyItems, "idx"))
                {
                    int idx = int.Parse(nidx.InnerText.Trim());
                    lst.Add(getCtrl().Items[idx]);
                }
            }
            else
            { 
                XmlNode nRange = null;
                if (XMLUtils.trySelectNode(cmd, ref nRange, "range"))
                {
                    string srange = nRange.InnerText.Trim();
                    if (BWSysUtils.equalsIgnoreCase(srange, "all"))
                    {
                    }
                }
            }
            return lst;
        }
        #endregion
        #region helpers 
        /// <summary>
        /// find a named item.
        /// </summary>
        ListViewItem findNamedItem(string name)
        {
            // Compares without regard to case, checks whole items only and returns the first
            // match, or null when nothing matches.
            ListView lv = _ctrl as ListView;
            foreach (ListViewItem item in lv.Items)
            {
                if (BWSysUtils.equalsIgnoreCase(name,item.Name))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// find a named item or subitem. Search subitems if not found.
        /// </summary>
        bool findNamedItem(ListView.ListViewItemCollection col, string name, out ListViewItem matchI,
            out ListViewItem.ListViewSubItem matchIS)
        {
            // Compares case-sensitively, checking each item's own name before its subitems, so on
            // success exactly one of matchI and matchIS is set. A null name finds nothing.
            matchI = null;
            matchIS = null;
            if (name == null) return false;
            foreach (ListViewItem item in col)
            {
                if (name.Equals(item.Name))
                {
                    matchI = item;
                    return true;
                }
                foreach (ListViewItem.ListViewSubItem si in item.SubItems)
                {
                    if (name.Equals(si.Name))
                    {
                        matchIS = si;
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Load list header column data.
        /// </summary>
        /// <param name="col">list that accepts the columns</param>
        /// <param name="n">node from xml</param>
        ColumnHeader[] loadHeaderData(List<ColumnHeader> col, XmlNode n)
        {
            // A width attribute wins over the style's width property, and minwidth defaults to 10.
            // Only a fixed width is applied here, so width 120 gives a 120-pixel column at once. A
            // width the spec marks as a percentage is left to the column layouter.
            foreach (XmlNode cn in XMLUtils.selectNodes(n,"lc"))
            {
                ColumnHeader ch = new ColumnHeader();
                ch.Text = XMLUtils.getInnerText(cn, String.Empty);
                ch.TextAlign = XMLUtils.parseEnumAttr<HorizontalAlignment>(cn, "align", HorizontalAlignment.Left);
                // style
                string sWidth = XMLUtils.getAttrVal(cn,"width",null);
                BWStyle style = XMLUtils.getNodeStyle(cn, this,true);
                if (sWidth == null && style != null)
                {
                    int width = StyleUtils.getProperty<int>(style, "width", -1);
                    if (width > -1) sWidth = width.ToString();
                }
                string id = XMLUtils.getAttrVal(cn, "id", null);
                string type = XMLUtils.getAttrVal(cn, "type", null);
                BWColSpec spec = new BWColSpec(style, sWidth, id, type);
                spec._minWidth = XMLUtils.getAttrNum(cn, "minwidth", 10);
                ch.Tag = spec;
                // Width directly set (!perc)
                if (spec._width > 0 && !spec._perc) ch.Width = spec._width;
                col.Add(ch);
            }
            return col.ToArray();
        }

        ListViewItem[] loadDataItems(List<ListViewItem> items, XmlNode nBody)
        {
            // Items come from an ldata child; without one the given list is returned unchanged as
            // an array.
            XmlNode nData = XMLUtils.selectNode(nBody,"ldata");
            if (nData != null)
                return loadItems(items, nData);
            else
                return items.ToArray();
        }

        /// <summary>
        /// Load list item from given list-item node
        /// </summary>
        /// <param name="items">list that accepts the items</param>
        /// <param name="nData">node from xml</param>
        ListViewItem[] loadItems(List<ListViewItem> items, XmlNode nData)
        {
            // Each li becomes one item named by its id. The session's shared image list is
            // attached the first time any item or cell has an image.
            BWImageMap iMap = Session.ImageMap;
            string imgID = null;
            ListView lview = getCtrl();
            foreach (XmlNode nLI in XMLUtils.selectNodes(nData, "li"))
            {
                ListViewItem lvi = new ListViewItem();
                lvi.UseItemStyleForSubItems = false;
                lvi.Name = XMLUtils.getAttrVal(nLI, "id", null);
                // assign group
                string group = XMLUtils.getAttrVal(nLI, "group", null);
                // The group is looked up by key, so it must already be in lview.Groups.
                if (group != null) lvi.Group = lview.Groups[group];

                // Iconic representation
                if (iMap.tryLoadImage(out imgID, nLI, Session.DataLoader))
                {
                    lvi.ImageKey = imgID;
                    if (lview.SmallImageList == null)
                        lview.SmallImageList = iMap.imgLst;
                }
                XmlNode nttb = null;
                if (XMLUtils.trySelectNode(nLI, ref nttb, "tooltip", "ttb")) 
                    lvi.ToolTipText = nttb.InnerText.Trim();
                if (XMLUtils.getAttrBool(nLI, "selected", false))
                    lvi.Selected = true;
                if  (XMLUtils.getAttrBool(nLI, "checked", false))
                {
                    lvi.Checked = true;
                }
                // style
                BWStyle style = XMLUtils.getNodeStyle(nLI, this,false);
                // apply item style to full item
                if (style != null)
                {
                    // An item style applies to the whole row; a styled cell below turns this off
                    // again so that cell's own colors show.
                    lvi.UseItemStyleForSubItems = true;
                    style.applyTo(lvi);
                }
                // get embedded lc-nodes (if any)
                XmlNodeList lst = XMLUtils.selectNodes(nLI, "lc");
                if (lst.Count > 0)
                {
                    for (int i = 0; i < lst.Count; i++)
                    {
                        XmlNode n = lst[i];
                        ListViewItem.ListViewSubItem lvis = null;
                        // An image on any cell sets the item's image key, so the last cell with an
                        // image decides.
                        if (iMap.tryLoadImage(out imgID, n, Session.DataLoader))
                        {
                            lvi.ImageKey = imgID;
                            if (lview.SmallImageList == null)
                                lview.SmallImageList = iMap.imgLst;
                        }
                        // Later lc nodes become subitems carrying their own ids.
                        if (i == 0)
                        {
                            // element-0 is lvi itself
                            lvi.Text = n.InnerText.Trim();
                        }
                        else
                        {
                            lvis = new ListViewItem.ListViewSubItem(lvi,n.InnerText);
                            lvis.Name = XMLUtils.getAttrVal(n,"id",null);
                            lvi.SubItems.Add(lvis);
                        }
                        //apply sunbitem-style
                        style = XMLUtils.getNodeStyle(n, this, false);
                        // Use column style
                        if (style == null)
                        {
                            // A cell without its own style takes the style of the column at the
                            // same position. A cell beyond the last column logs a warning and
                            // stays unstyled.
                            if (lview.Columns.Count > i) { BWColSpec cs = lview.Columns[i].Tag as BWColSpec; if (cs != null) style = cs._style; }
                            else BWLog.warning("Invalid list-column index: " + i + " has: " + lview.Columns.Count);
                        }
                        if (style != null)
                        {
                            // to suppress setting Fore/BackColor to default SystemColors.WindowText
                            lvi.UseItemStyleForSubItems = false;
                            // For the first cell the style goes to the item itself.
                            style.applyTo(lvis == null ? (object)lvi : (object)lvis);
                        }
                    }
                }
                else
                    lvi.Text = nLI.InnerText.Trim();
                items.Add(lvi);
            }
            return items.ToArray();
        }

        /// <summary>
        /// Only Details is handled. With no columns, one untitled column fills the client width
        /// less a scroll bar and the header stays hidden. Otherwise the header is clickable if any
        /// column has text and hidden if none has; titles "" and "Name" give a clickable header.
        /// </summary>
        void adoptViewMode()
        { 
            ListView lv = getCtrl();
            switch(_viewMode)
            {
                case View.Details:
                    if (lv.Columns.Count == 0)
                    {
                        // add dummy col to suppress exception of ListView
                        int sbw = SystemInformation.VerticalScrollBarWidth;
                        lv.Columns.Add("DummyCol", String.Empty, lv.ClientSize.Width - sbw);
                        lv.HeaderStyle = ColumnHeaderStyle.None;
                    }
                    else
                    {
                        foreach (ColumnHeader ch in lv.Columns)
                        {
                            if (!String.IsNullOrEmpty(ch.Text))
                            {
                                lv.HeaderStyle = ColumnHeaderStyle.Clickable;
                                return;
                            }
                        }
                        lv.HeaderStyle = ColumnHeaderStyle.None;
                    }
                    break;
                case View.List:
                    break;
            }

        }
        #endregion
        #region event support
        /// <summary>
        /// initEvent parses the event name into this enum; a name that does not parse becomes none
        /// and gets no handler here.
        /// </summary>
        internal enum EventsSpec
        {
            none, selected, deselected, selectionchanged,
            itemclicked, itemdoubleclicked, check, uncheck, checkchanged, checkrequest, uncheckrequest,
            colsort,requestData,pselectionchanged
        }

        /// <summary>
        /// pselectionchanged passes while busy; other events follow the base rule.
        /// </summary>
        protected override bool passComBusy(BWEvent evt)
        {
            if (BWSysUtils.equalsIgnoreCase(evt.Name, "pselectionchanged")) return true;
            return base.passComBusy(evt);
        }

        public override void initEvents()
        {
            base.initEvents();
            // Each entry names the ListView event it listens to, and several share one event that
            // initEvent tells apart. Only selected is blocking, and pselectionchanged has no
            // ListView event behind it.
            supportedEvents.Add(new BWEvent(EventsSpec.selected,"ItemSelectionChanged",EventSync.blocking));
            supportedEvents.Add(new BWEvent(EventsSpec.deselected,"ItemSelectionChanged"));
            supportedEvents.Add(new BWEvent(EventsSpec.selectionchanged, "ItemSelectionChanged"));
            supportedEvents.Add(new BWEvent(EventsSpec.itemclicked,"MouseClick"));
            supportedEvents.Add(new BWEvent(EventsSpec.itemdoubleclicked,"MouseDoubleClick"));
            supportedEvents.Add(new BWEvent(EventsSpec.check,"ItemChecked"));
            supportedEvents.Add(new BWEvent(EventsSpec.uncheck,"ItemChecked"));
            supportedEvents.Add(new BWEvent(EventsSpec.checkchanged,"ItemChecked"));
            supportedEvents.Add(new BWEvent(EventsSpec.checkrequest,"ItemCheck"));
            supportedEvents.Add(new BWEvent(EventsSpec.uncheckrequest,"ItemCheck"));
            supportedEvents.Add(new BWEvent(EventsSpec.colsort,"ColumnClick"));
            supportedEvents.Add(new BWEvent(EventsSpec.requestData,"CacheVirtualItems"));
            supportedEvents.Add(new BWEvent(EventsSpec.pselectionchanged, null));
        }
             /// <summary>
             /// Indexes inside the buffer get the buffered item, and every other index gets the
             /// shared placeholder. Example: offset 200 and 50 items map index 230 to
             /// _virtualData[30], while index 260 gets the placeholder.
             /// </summary>
             private void lst_doRetrieveVirtualItem(object sender, 
            RetrieveVirtualItemEventArgs e)
        {
            if(_virtualData != null)
            {
                if ( e.ItemIndex >= _virtualDataOffset && e.ItemIndex < _virtualDataOffset + _virtualData.Length)
                {
                  e.Item = _virtualData[e.ItemIndex - _virtualDataOffset];
                  return;
                }
            }
            e.Item = _virtualDummyItem;
        }

        /// <summary>
        /// Returns before the filter when the item already has the state, so a repeated command
        /// changes nothing.
        /// </summary>
        void checkItem(ListViewItem lvi, bool state, bool notify)
        {
            if (lvi.Checked == state) return;
            BWSysEvtFilter.filter(!notify, this, delegate() { lvi.Checked = state; }, "*");
        }
        /// <summary>
        /// Only a selection without notify passes true to the filter; a deselection passes false
        /// whatever notify says.
        /// </summary>
        void selectItem(ListViewItem lvi, bool state, bool notify)
        {
            if (lvi.Selected == state) return;
            // selection may trigger 'pselectionchanged-event => block other components during selection
            BWSysEvtFilter.filter(state && !notify, this, delegate() { lvi.Selected = state; }, "*");
        }

        /// <summary>
        /// Initialize event handlers.
        /// </summary>
        public override bool initEvent(BWEvent evt)
        {
            // The base result is returned only for names not matched below; matched names return
            // what addHandler reports.
            bool handled = base.initEvent(evt);
            EventsSpec es = BWSysUtils.parseEnum<EventsSpec>(evt.Name, EventsSpec.none);
                switch(es)
                {
                    case EventsSpec.selected:
                    case EventsSpec.deselected:
                        // One handler form serves both events and reacts only when the new state
                        // matches: true for selected, false for deselected.
                        return evt.addHandler(this, evt._sysName, new ListViewItemSelectionChangedEventHandler(delegate(object o, ListViewItemSelectionChangedEventArgs e)
                         {
                            if (e.IsSelected == (es == EventsSpec.selected))
                            {
                                processEvent(evt, e.Item);
                            }
                         }));
                    case EventsSpec.selectionchanged:
                        return evt.addHandler(this, evt._sysName, new ListViewItemSelectionChangedEventHandler(delegate(object o, ListViewItemSelectionChangedEventArgs e)
                        {
                              processEvent(evt, getCtrl().SelectedItems);
                        }));
                    case EventsSpec.itemclicked:
                    case EventsSpec.itemdoubleclicked:
                        return evt.addHandler(this, evt._sysName, new MouseEventHandler(delegate(object o, MouseEventArgs e)
                        {
                            // Only a click on an item that is selected is reported; clicks on
                            // empty space are ignored.
                            ListViewItem lvi = getCtrl().HitTest(e.Location).Item;
                            if (lvi != null && lvi.Selected)
                            {
                                processEvent(evt, lvi);
                            }
                        }));
                     case EventsSpec.check:
                        return evt.addHandler(this, evt._sysName, new ItemCheckedEventHandler(delegate(object o, ItemCheckedEventArgs e)
                        {
                            if (e.Item.Checked) processEvent(evt,e.Item);
                        }));
                    case EventsSpec.uncheck:
                        return evt.addHandler(this, evt._sysName, new ItemCheckedEventHandler(delegate(object o, ItemCheckedEventArgs e)
                        {
                            if (!e.Item.Checked) processEvent(evt,e.Item);
                        }));
                    case EventsSpec.checkchanged:
                        return evt.addHandler(this, evt._sysName, new ItemCheckedEventHandler(delegate(object o, ItemCheckedEventArgs e)
                        {
                            processEvent(evt, getCtrl().CheckedItems);
                        }));
                    case EventsSpec.checkrequest:
                        return evt.addHandler(this, evt._sysName, new ItemCheckEventHandler(delegate(object o, ItemCheckEventArgs e)
                        {
                            // The request is reported and NewValue is reset to CurrentValue, so
                            // the click itself never changes the box. The state changes only when
                            // it is set another way, such as through setItemsChecked.
                            if (e.CurrentValue != CheckState.Checked) // => request to check
                            {
                                processEvent(evt, getCtrl().Items[e.Index]);
                                e.NewValue = e.CurrentValue;
                            }
                        }));
                    case EventsSpec.uncheckrequest:
                        return evt.addHandler(this, evt._sysName, new ItemCheckEventHandler(delegate(object o, ItemCheckEventArgs e)
                        {
                            if (e.CurrentValue == CheckState.Checked) // => request to uncheck
                            {
                                processEvent(evt, getCtrl().Items[e.Index]);
                                e.NewValue = e.CurrentValue;
                            }
                        }));
                    case EventsSpec.colsort:
                        return evt.addHandler(this, evt._sysName, new ColumnClickEventHandler(delegate(object o, ColumnClickEventArgs e)
                        {
                            BWColSpec cspec = getCtrl().Columns[e.Column].Tag as BWColSpec;
                            processEvent(evt, cspec);
                        }));
                    case EventsSpec.requestData:
                        // Subscribing turns virtual mode on. The event fires only when the asked
                        // range is not inside the buffer: with offset 200 and 50 items, 210 to 240
                        // is served, but 240 to 260 is requested because 250 <= 260.
                        Virtual = true;
                        return evt.addHandler(this, evt._sysName, new CacheVirtualItemsEventHandler(delegate(object o, CacheVirtualItemsEventArgs e)
                           {
                            if(!(_virtualData != null && _virtualDataOffset <= e.StartIndex 
                            && !(_virtualDataOffset + _virtualData.Length <= e.EndIndex)))

                            processEvent(evt,e);
                            }));
                }
           return handled;
        }

        /// <summary>
        /// param substitutions for event handling
        /// </summary>
        /// <param name="ctrl">ctrl</param>
        /// <param name="evt">triggering eventspec</param>
        /// <param name="arg">event arg from provider</param>
        /// <param name="args">arglist</param>
        /// <returns></returns>
        public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, object arg, ArrayList args)
        {
            // A collection fills @nids and @nidxs with comma lists; selected items a and c at
            // indexes 0 and 2 give "a,c" and "0,2". A single item, a cache range or a column spec
            // fills its own placeholders, and the base call handles the rest.
            if (arg is System.Collections.IEnumerable)
            {
                System.Collections.IEnumerable col = arg as System.Collections.IEnumerable;
                if (args.Contains("@nids"))
                {
                    List<string> ids = new List<string>();
                    foreach (object li in col) ids.Add((li as ListViewItem).Name);
                    args[args.IndexOf("@nids")] = String.Join(",",ids.ToArray());
                }
                if (args.Contains("@nidxs"))
                {
                    List<string> idxs = new List<string>();
                    foreach (object li in col) idxs.Add((li as ListViewItem).Index.ToString());
                    args[args.IndexOf("@nidxs")] = String.Join(",",idxs.ToArray());
                }
            }
            else if (arg is ListViewItem)
            {
                ListViewItem lvi = arg as ListViewItem;
                resolveEventParam(args, "@pos", lvi.Index);
                resolveEventParam(args, "@val", lvi.Text);
                resolveEventParam(args, "@nid", lvi.Name);
                resolveEventParam(args, "@checked", lvi.Checked);
            }
            else if (arg is CacheVirtualItemsEventArgs)
            {
                resolveEventParam(args, "@start", ((CacheVirtualItemsEventArgs)arg).StartIndex);
                resolveEventParam(args, "@end", ((CacheVirtualItemsEventArgs)arg).EndIndex);
            }
            else if (arg is BWColSpec)
            {
                resolveEventParam(args, "@colid", ((BWColSpec)arg)._id);
            }
            return base.getEventParams(ctrl, evt, arg, args);
        }
 

        #region event handling
        private void lst_VirtualItemsSelectionRangeChanged(object sender, 
            ListViewVirtualItemsSelectionRangeChangedEventArgs e)
        {
            int start = e.StartIndex;
            int end = e.EndIndex;
        }

        private void lst_RetrieveVirtualItem(object sender, 
            RetrieveVirtualItemEventArgs e)
        {
            BWSysUtils.dbg("new item: " + getCtrl().Items.Count + " " + e.ItemIndex.ToString());
            e.Item = new ListViewItem("Hey dude");
            e.Item.Text = e.ItemIndex.ToString();
            e.Item.ForeColor = Color.Red;
        }
        private void lst_CacheVirtualItems(object sender, 
            CacheVirtualItemsEventArgs e)
        {
        }
        #endregion
        #endregion
    }
}
