/*
 * Builds a WinForms TabControl from an XML notebook description and keeps it in step with later
 * commands. BWNotebook holds the serialized settings (tab alignment, closeable tabs, fixed tab
 * width, initial selection) and an array of BWNotebookPage children. createControl turns each
 * child into a TabPage. preInitialize applies the settings and the initial selection, and
 * addInternalHandlers wires selection gating, owner drawing and click-to-close. The cmd_* methods
 * select, remove, insert or refill pages and set tab images, addressing a page by key ("id") or by
 * index ("idx"). A page flagged "request" cancels its own selection while empty and posts
 * requestPageContent, and cmd_setPageContent later fills it through createTo.
 */
#region Using directives

using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;

using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;



#endregion

namespace AlnoLio
{
    /// <summary>
    /// XML names shared by the serialization attributes and the commands; PAGE is both the element
    /// name of each serialized page and the parameter that cmd_setPageContent and cmd_insertPage
    /// look for.
    /// </summary>
    internal class CBWNotebook
    {
        public const String PAGE = "bookpage";
        public const String TAB = "booktab";
        public const String TAB_ALIGN = "tabalign";
    }

    /// <summary>
    /// This is a class that can be serialized and deserialized to provide a notebook
    /// control.  XML attribute naming is also set here.
    /// </summary>
    public class BWNotebook : BWCtrl
    {
        #region Constants and Enums

        /// <summary>
        /// initEvent matches these against evt.Name; a name matching none of the others falls back
        /// to none and is left to the base class.
        /// </summary>
        internal enum EventsSpec
        {
            none,
            selected,
            selecting,
            deselected,
            deselecting
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// The delegates are kept so removeInternalHandlers can detach the same instances; null
        /// means not attached, which stops addInternalHandlers from subscribing twice.
        /// </summary>
        private TabControlCancelEventHandler _selHandler = null;
        private DrawItemEventHandler _tabPaintHandler = null;

        #endregion

        #region Private variable declaration

        /// <summary>
        /// One bookpage element per page, in tab order; null when the XML has none, which
        /// createControl, getElementByPath and dispose each check.
        /// </summary>
        [XmlElement(CBWNotebook.PAGE)]
        public BWNotebookPage[] page;

        /// <summary>
        /// Not serialized directly; XTabAlign carries it as a string attribute.
        /// </summary>
        [Description("tab alignment"), XmlIgnore()]
        public TabAlignment TabAlign
        {
            get { return _tabAlign; }
            set { _tabAlign = value; }
        }

        [Browsable(false), XmlAttribute(CBWNotebook.TAB_ALIGN)]
        public string XTabAlign
        {
            // Top yields null, so the attribute is left out for the default alignment; on read,
            // Top is the fallback handed to parseEnum.
            get { return _tabAlign != TabAlignment.Top ? _tabAlign.ToString() : null; }
            set { TabAlign = BWSysUtils.parseEnum(value, TabAlignment.Top); }
        }

        private TabAlignment _tabAlign = TabAlignment.Top;

        [Description("multiline tabs"),
        XmlAttribute("multiline", DataType = "boolean"), DefaultValue(false)]
        public bool Multiline
        {
            get { return _multiline; }
            set { _multiline = value; }
        }

        private bool _multiline = false;

        [Description("closeable tabs"),
        XmlAttribute("tabdel", DataType = "boolean"), DefaultValue(false)]
        public bool TabDel
        {
            get { return _tabdel; }
            set { _tabdel = value; }
        }

        /// <summary>
        /// With _ltabdel the close image is the tab's own ImageList image and the hit area starts
        /// at the tab's left edge; with _tabdel the glyph is owner-drawn at the right edge.
        /// </summary>
        private bool _ltabdel = false;
        private bool _tabdel = false;

        /// <summary>
        /// -1 leaves tab sizing to the control; any value of 0 or more switches preInitialize to
        /// fixed-size tabs of this width.
        /// </summary>
        [XmlAttribute("tabwidth", DataType = "int"), DefaultValue(-1)]
        public int TabWidth
        {
            get { return _tabWidth; }
            set { _tabWidth = value; }
        }

        private int _tabWidth = -1;

        /// <summary>
        /// Name of the page to select initially; when non-empty it wins over SelectIdx.
        /// </summary>
        [XmlAttribute("selectid")]
        public string SelectID
        {
            get { return _selectID; }
            set { _selectID = value; }
        }

        private string _selectID = null;

        [XmlAttribute("selectidx", DataType = "int"), DefaultValue(-1)]
        public int SelectIdx
        {
            get { return _selectIdx; }
            set { _selectIdx = value; }
        }

        private int _selectIdx = -1;

        #endregion

        public BWNotebook()
        {
        }

        /// <summary>
        /// beginEdit casts the base result to UserControl, so the editor case here and that cast
        /// must stay paired.
        /// </summary>
        public override Type getCtrlType(ClientMode mode)
        {
            switch (mode)
            {
                case ClientMode.CM_EDITOR:
                    return typeof(UserControl);//TabControl sometimes will not migrate to the editor, UC is fine to replace in editor.
                default:
                    return typeof(TabControl);
            }
        }

        /// <summary>
        /// Null when the control is not a TabControl, as in editor mode where it is a UserControl.
        /// </summary>
        private TabControl getCtrl()
        {
            return _ctrl as TabControl;
        }

        public override Control beginEdit(Control parent, Control ctrl,
                                         XmlNode content, string id, Point p)
        {
            // The cast holds only because getCtrlType gives UserControl in editor mode; the white
            // fill and single border make the placeholder visible.
            UserControl uc = (UserControl)base.beginEdit(parent, ctrl, content, id, p);
            uc.BackColor = Color.White;
            uc.BorderStyle = BorderStyle.FixedSingle;
            return uc;
        }

        /// <summary>
        /// The base creates the TabControl first; each page is then appended with index -1, so tab
        /// order follows the serialized order.
        /// </summary>
        public override Control createControl(CreateContext ctx)
        {
            Control c = base.createControl(ctx);
            if (page != null)
            {
                foreach (BWNotebookPage p in page)
                {
                    createPage(ctx, p, -1);
                }
            }
            return c;
        }

        /// <summary>
        /// The SelectID lookup only finds pages already added to the control, as createControl
        /// does.
        /// </summary>
        public override void preInitialize(CreateContext ctx, Control cc)
        {
            base.preInitialize(ctx, cc);
            TabControl tab = getCtrl();
            tab.Alignment = _tabAlign;
            // In closeable mode the list holds only the close image, and createPage sets every
            // page's ImageIndex to 0 to show it, so session image keys cannot resolve on this
            // control.
            if (_ltabdel || _tabdel)
            {
                ImageList list = new ImageList();
                list.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
                list.Images.Add(Resources.Close2High);
                tab.ImageList = list;
            }
            // Tab images (booktab img, setTabImg) are keys of the session's image list.
            else tab.ImageList = Session.ImageMap.imgLst;
            // Fixed size: a 12 px font height gives 3*12/2 = 18, so a tab width of 80 makes every
            // tab 80x18.
            if (_tabWidth > -1)
            {
                int height = (int)(3 * tab.Font.GetHeight() / 2);
                tab.ItemSize = new Size(_tabWidth, height);
                tab.SizeMode = TabSizeMode.Fixed;
            }
            // TabPages[string] matches by Name; an unknown name leaves the selection unchanged,
            // and the selection is made with notify false.
            if (!string.IsNullOrEmpty(_selectID))
            {
                TabPage pg = tab.TabPages[_selectID];
                if (pg != null)
                    selectPage(tab.TabPages.IndexOf(pg), false);
            }
            else if (_selectIdx > -1)
            {
                selectPage(_selectIdx, false);
            }
        }

        /// <summary>
        /// Each subscription is guarded (null checks, or remove-then-add for MouseClick), so
        /// repeated calls do not stack handlers.
        /// </summary>
        protected override void addInternalHandlers()
        {
            base.addInternalHandlers();
            if (_selHandler == null)
            {
                // Gates on-demand pages: when a page wants requested content and has none, the
                // requestPageContent user command carrying the page id is queued and the switch is
                // cancelled, so the tab stays unselected until a command fills and selects it.
                _selHandler = (object o, TabControlCancelEventArgs e) =>
                {
                    if (e.TabPage == null)
                        return;

                    // Relies on the TabPage's Tag holding its BWNotebookPage.
                    var pg = (e.TabPage.Tag as BWNotebookPage);
                    if (pg._requestContent && pg.isEmpty())
                    {
                        BWCmdQueue.post(pg.Session, BWCmdEntry.createUserCmd(this, "requestPageContent", pg.Id));
                        e.Cancel = true;
                    }
                };
                getCtrl().Selecting += _selHandler;
            }

            if (_tabdel && _tabPaintHandler == null)
            {
                // Draws the label left-aligned and vertically centred, in bold for the selected
                // tab, then the close image 5 px inside the right edge; for a tab at x 10, width
                // 100 and a 16 px image, the image starts at 10 + (100 - 16 - 5) = 89.
                _tabPaintHandler = (object o, DrawItemEventArgs e) =>
                {
                    Graphics g = e.Graphics;
                    Brush br = Brushes.Black;
                    Rectangle r = getCtrl().GetTabRect(e.Index);
                    StringFormat sf = new StringFormat();
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Alignment = StringAlignment.Near;
                    TabPage p = getCtrl().TabPages[e.Index];
                    Font f = e.Font;
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                        f = new Font(f, FontStyle.Bold);
                    g.DrawString(p.Text, f, br, r, sf);

                    Image img = Resources.Close2High;
                    g.DrawImage(img, new Point(r.X + (r.Width - img.Width - 5),
                        r.Y + (r.Height - img.Height) / 2));
                };

                // DrawItem only fires in an owner-draw mode.
                getCtrl().DrawMode = TabDrawMode.OwnerDrawFixed;
                getCtrl().DrawItem += _tabPaintHandler;
            }

            if (_tabdel || _ltabdel)
            {
                getCtrl().MouseClick -= BWNotebook_MouseClick;
                getCtrl().MouseClick += BWNotebook_MouseClick;
            }
        }

        /// <summary>
        /// Hit-tests against the rectangle of the currently selected tab, and removes that tab from
        /// the control when the click lands in the close area.
        /// </summary>
        void BWNotebook_MouseClick(object sender, MouseEventArgs e)
        {
            TabControl tab = (TabControl)sender;
            Rectangle r = tab.GetTabRect(tab.SelectedIndex);
            if (_tabdel)
            {
                Image img = Resources.Close2High;
                // Right-side close area: for a tab at x 10, width 100 and a 16 px image, the area
                // starts at 10 + 100 - 16 - 10 = 84 and is 26 wide, reaching the tab's right edge.
                r.X += r.Width - img.Width - 10;
                r.Width = img.Width + 10;
            }
            else if (_ltabdel)
            {
                // Left-side close area: the image width plus 10, starting at the tab's left edge
                // where the control draws the ImageList image.
                Image img = tab.ImageList.Images[0];
                r.Width = img.Width + 10;
            }
            if (r.Contains(e.Location))
            {
                TabPage pg = tab.TabPages[tab.SelectedIndex];
                tab.TabPages.Remove(pg);
            }
        }

        /// <summary>
        /// Detaches the selection and drawing delegates and clears them, so a later
        /// addInternalHandlers attaches fresh ones.
        /// </summary>
        protected override void removeInternalHandlers()
        {
            base.removeInternalHandlers();

            if (_selHandler != null)
            {
                getCtrl().Selecting -= _selHandler;
                _selHandler = null;
            }
            if (_tabPaintHandler != null)
            {
                getCtrl().DrawItem -= _tabPaintHandler;
                _tabPaintHandler = null;
            }
        }

        /// <summary>
        /// If the base resolves the current segment to this notebook, pages are searched from the
        /// next segment. If the base fails on a one-segment path, pages are searched at the same
        /// segment, so a bare id can reach into a page. A longer path that the base does not match
        /// returns null. The first page hit wins; otherwise the base result is returned.
        /// </summary>
        public override BWElement getElementByPath(string[] path, int cursor)
        {
            int pos;
            BWElement ret = base.getElementByPath(path, cursor);
            if (ret == null)
            {
                if (path.Length == 1) pos = cursor; else return ret;
            }
            else pos = cursor + 1;

            if (page != null)
            {
                foreach(BWNotebookPage p in page)
                {
                    BWElement r = p.getElementByPath(path, pos);
                    if (r != null)
                        return r;
                }
            }
            return ret;
        }

        /// <summary>
        /// Order matters: the close image index is set before the page is initialised, and
        /// postInitialize, which sets the tab label and image key, runs only once the page is in
        /// TabPages; a negative idx appends, any other value inserts at that position.
        /// </summary>
        private TabPage createPage(CreateContext ctx, BWNotebookPage p, int idx)
        {
            TabPage pg = p.createControl(ctx) as TabPage;
            if (_ltabdel || _tabdel)
                pg.ImageIndex = 0;
            p.preInitialize(ctx, pg);
            if (idx < 0)
                getCtrl().TabPages.Add(pg);
            else getCtrl().TabPages.Insert(idx, pg);

            p.postInitialize(ctx);
            return pg;
        }

        /// <summary>
        /// "id" takes precedence over "idx"; an unknown id gives IndexOfKey -1, which selectPage
        /// ignores, and idx text goes through int.Parse, which throws on non-numeric text.
        /// </summary>
        public void cmd_selectPage(XmlNode cmd, XmlNodeList cmdParams)
        {
            XmlNode node = null;
            if (XMLUtils.tryFindNode(cmdParams, ref node, "id"))
            {
                selectPage(getCtrl().TabPages.IndexOfKey(node.InnerText.Trim()), false);
            }
            else if (XMLUtils.tryFindNode(cmdParams, ref node, "idx"))
            {
                selectPage(int.Parse(node.InnerText.Trim()), false);
            }
        }

        /// <summary>
        /// RemoveByKey with no matching key does nothing; RemoveAt throws
        /// ArgumentOutOfRangeException for an index outside the collection.
        /// </summary>
        public void cmd_removePage(XmlNode cmd, XmlNodeList cmdParams)
        {
            TabControl tc = getCtrl();
            XmlNode node = null;
            if (XMLUtils.tryFindNode(cmdParams, ref node, "id"))
            {
                tc.TabPages.RemoveByKey(node.InnerText.Trim());
            }
            else if (XMLUtils.tryFindNode(cmdParams, ref node, "idx"))
            {
                tc.TabPages.RemoveAt(int.Parse(node.InnerText.Trim()));
            }
        }

        /// <summary>
        /// Resolves the target page by id or idx (default -1). When a bookpage element is present,
        /// it deserializes it and builds its children into the existing page. The presence of a
        /// "select" parameter alone, whatever its text, selects the page.
        /// </summary>
        public void cmd_setPageContent(XmlNode cmd, XmlNodeList cmdParams)
        {
            XmlNode node = null;
            int pageIdx = -1;
            if (XMLUtils.tryFindNode(cmdParams, ref node, "id"))
            {
                pageIdx = getCtrl().TabPages.IndexOfKey(node.InnerText.Trim());
            }
            else if (XMLUtils.tryFindNode(cmdParams, ref node, "idx"))
            {
                pageIdx = int.Parse(node.InnerText.Trim());
            }

            if (XMLUtils.tryFindNode(cmdParams, ref node, CBWNotebook.PAGE))
            {
                TabPage pg = getCtrl().TabPages[pageIdx];
                if (pg != null)
                {
                    var p = pg.Tag as BWNotebookPage;
                    BWNotebookPage np = BWSysUtils.deserialize<BWNotebookPage>(node.OuterXml.Trim());
                    // After this the TabPage's Tag refers to np rather than p, as createTo sets
                    // it.
                    np.createTo(p);
                }
            }

            if (XMLUtils.tryFindNode(cmdParams, ref node, "select"))
            {
                selectPage(pageIdx, false);
            }
        }

        /// <summary>
        /// The image description is read from cmd itself, not from the params. A load failure
        /// clears the key, so the tab shows no image. Keys only resolve when the control uses the
        /// session image list, that is when tabs are not closeable.
        /// </summary>
        public void cmd_setTabImg(XmlNode cmd, XmlNodeList cmdParams)
        {
            TabControl tab = getCtrl();

            XmlNode node = null;
            int pageIdx = -1;
            if (XMLUtils.tryFindNode(cmdParams, ref node, "id"))
            {
                pageIdx = tab.TabPages.IndexOfKey(node.InnerText.Trim());
            }
            else if (XMLUtils.tryFindNode(cmdParams, ref node, "idx"))
            {
                pageIdx = int.Parse(node.InnerText.Trim());
            }
            // A missing or unknown page leaves every tab unchanged.
            if (pageIdx < 0 || pageIdx >= tab.TabPages.Count)
                return;
            string key;
            if (Session.ImageMap.tryLoadImage(out key, cmd, Session.DataLoader))
            {
                tab.TabPages[pageIdx].ImageKey = key;
            }
            else tab.TabPages[pageIdx].ImageKey = null;
        }

        /// <summary>
        /// The new page goes in before the page with the given id or at the given index, and is
        /// appended when neither resolves. For example, idx 2 in a four-page notebook makes it the
        /// third tab, and "select" then picks index 2, the new page; after an append pageIdx stays
        /// -1 and nothing is selected.
        /// </summary>
        public void cmd_insertPage(XmlNode cmd, XmlNodeList cmdParams)
        {
            XmlNode node = null;
            int pageIdx = -1;
            if (XMLUtils.tryFindNode(cmdParams, ref node, "id"))
            {
                pageIdx = getCtrl().TabPages.IndexOfKey(node.InnerText.Trim());
            }
            else if (XMLUtils.tryFindNode(cmdParams, ref node, "idx"))
            {
                pageIdx = int.Parse(node.InnerText.Trim());
            }

            if (XMLUtils.tryFindNode(cmdParams, ref node, CBWNotebook.PAGE))
            {
                BWNotebookPage np = BWSysUtils.deserialize<BWNotebookPage>(node.OuterXml.Trim());

                CreateContext ctx = new CreateContext(this, getCtrl(), true, Session);
                createPage(ctx, np, pageIdx);
                ctx.dispose(); // get rid of cached templates
            }

            if (XMLUtils.tryFindNode(cmdParams, ref node, "select"))
            {
                selectPage(pageIdx, false);
            }
        }

        /// <summary>
        /// Negative indices are ignored, and so is a null control, as in editor mode. The
        /// assignment runs inside BWSysEvtFilter.filter with !notify and the pattern "*"; every
        /// caller here passes notify false.
        /// </summary>
        private void selectPage(int idx, bool notify)
        {
            TabControl tab = getCtrl();
            if (idx < 0)
                return;

            if (tab != null)
            {
                BWSysEvtFilter.filter(!notify, this, () =>
                {
                    tab.SelectedIndex = idx;
                }, new string[] { "*" });
            }
        }

        /// <summary>
        /// Selected and Deselected are registered as blocking; Selecting and Deselecting use the
        /// default sync mode.
        /// </summary>
        public override void initEvents()
        {
            base.initEvents();

            supportedEvents.Add(new BWEvent(
              EventsSpec.selected, "Selected", EventSync.blocking));
            supportedEvents.Add(new BWEvent(
              EventsSpec.deselected, "Deselected", EventSync.blocking));
            supportedEvents.Add(new BWEvent(
              EventsSpec.selecting, "Selecting"));
            supportedEvents.Add(new BWEvent(
              EventsSpec.deselecting, "Deselecting"));
        }

        /// <summary>
        /// The base runs first. Each notebook event attaches a handler to the control event named
        /// by evt._sysName. The Selecting and Deselecting handlers cancel the change every time
        /// before reporting it, so a tab switch the user starts never completes through the control
        /// itself. Names outside EventsSpec return the base result.
        /// </summary>
        public override bool initEvent(BWEvent evt)
        {
            bool ret = base.initEvent(evt);
            switch (BWSysUtils.parseEnum<EventsSpec>(evt.Name, EventsSpec.none))
            {
                case EventsSpec.selected:
                    return evt.addHandler(this, evt._sysName,
                        (TabControlEventHandler)((object o, TabControlEventArgs e) =>
                            this.processEvent(evt, null)));
                case EventsSpec.deselected:
                    return evt.addHandler(this, evt._sysName,
                        (TabControlEventHandler)((object o, TabControlEventArgs e) =>
                            this.processEvent(evt, null)));
                case EventsSpec.selecting:
                    return evt.addHandler(this, evt._sysName,
                        (TabControlCancelEventHandler)((object o, TabControlCancelEventArgs e) =>
                        {
                            e.Cancel = true;
                            this.processEvent(evt, null);
                        }));
                case EventsSpec.deselecting:
                    return evt.addHandler(this, evt._sysName,
                        (TabControlCancelEventHandler)((object o, TabControlCancelEventArgs e) =>
                        {
                            e.Cancel = true;
                            this.processEvent(evt, null);
                        }));
                default:
                    return ret;
            }
        }

        public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt,
            object arg, ArrayList args)
        {
            // With the third tab, named "p3", selected, @tabid is "p3" and @tabidx is 2; with no
            // selection they are an empty string and -1.
            resolveEventParam(args, "@tabid",
                getCtrl().SelectedIndex > -1 ? getCtrl().SelectedTab.Name : string.Empty);
            resolveEventParam(args, "@tabidx", getCtrl().SelectedIndex);
            return base.getEventParams(ctrl, evt, arg, args);
        }

        public override void dispose(bool full)
        {
            // The control's ImageList, which may be the session's shared list, is detached first;
            // pages are then disposed and the array is nulled, so a repeated dispose skips them.
            if (_ctrl != null)
            {
                getCtrl().ImageList = null;
            }
            if (page != null)
            {
                foreach (BWNotebookPage p in page)
                {
                    p.dispose(false);
                }
                page = null;
            }
            base.dispose(full);
        }
    }

    /// <summary>
    /// Serializable class to support notebook pages
    /// </summary>
    [XmlType(Namespace = BWXmlNamespace.EXTENDED_HTML,
             TypeName = "bookpage")]
    // The root name for a page that a command sends alone (insertPage, setPageContent); Mono's
    // serializer takes it from here only, not from the type name.
    [XmlRoot("bookpage", Namespace = BWXmlNamespace.EXTENDED_HTML)]
    public class BWNotebookPage : BWCompound
    {
        /// <summary>
        /// The booktab element is kept unparsed; postInitialize reads its label attribute and image
        /// from it.
        /// </summary>
        [XmlAnyElement("booktab", Namespace = BWXmlNamespace.EXTENDED_HTML)]
        public XmlNode _booktab;
        /// <summary>
        /// When true the page is filled on demand: while it is empty, the notebook's Selecting
        /// handler cancels selection and requests content.
        /// </summary>
        [XmlAttribute("request", DataType = "boolean")]
        [DefaultValue(false)]
        public bool _requestContent = false;

        public override Type getCtrlType(ClientMode mode)
        {
            return typeof(TabPage);
        }

        private TabPage getCtrl()
        {
            return _ctrl as TabPage;
        }

        /// <summary>
        /// np is freshly deserialized and has no control or session, so its children are built
        /// against the shown page's control and session. Afterwards the TabPage's Tag points to
        /// this object, so later Selecting checks and commands read its request flag and children.
        /// </summary>
        internal void createTo(BWNotebookPage pg)
        {
            // The new page was only read from the command; the shown page has the session. Its
            // children join the page's control when the batch is applied.
            CreateContext ctx = new CreateContext(pg, pg._ctrl, true, pg.Session);
            createChildren(ctx);
            ctx.applyControls();
            pg._ctrl.Tag = this;
            ctx.dispose();
        }

        /// <summary>
        /// The label comes from the booktab label attribute, or an empty string; the image key is
        /// set only when loading succeeds. Without booktab the tab text is left as the base set it.
        /// </summary>
        public override void postInitialize(CreateContext ctx)
        {
            base.postInitialize(ctx);
            TabPage pg = getCtrl();
            if (_booktab != null)
            {
                pg.Text = XMLUtils.getAttrVal(_booktab, "label", string.Empty);
                string key;
                if (Session.ImageMap.tryLoadImage(out key, _booktab, Session.DataLoader))
                {
                    pg.ImageKey = key;
                }
            }
        }

        public override void dispose(bool full)
        {
            base.dispose(full);
        }

        ~BWNotebookPage()
        {
        }
    }
}
