/*
 * Wraps a WinForms TreeView as a scriptable control whose tree is built and changed through XML.
 * Nodes are described by "ti" and "tdata" elements. loadData parses them into a detached container
 * node, and updateContent moves the container's top-level nodes into the live tree. Each cmd_
 * method resolves target nodes through collectItems or findNamedNode, then changes them.
 * checkNode, expandNode and selectNode run their changes inside BWSysEvtFilter.filter, which
 * controls whether the change is reported as an event. initEvent maps the tree's system events to
 * script events, and getEventParams adds a node's position, text and name to each event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
    /// <summary>
    /// Serialized from XML attributes. Property setters also push the value to the TreeView once
    /// the control exists. Until then, values are only stored, and preInitialize reapplies them.
    /// </summary>
    public class BWTree : BWScrollableCtrl
    {
        /// <summary>
        /// Index of the top-level node to select after creation. A value of -1 means none; when
        /// set, it takes priority over selid.
        /// </summary>
        [XmlAttribute(DataType = "int")]
        public int selidx = -1;
        /// <summary>
        /// Key (node Name) of the top-level node to select after creation. It is used only when
        /// selidx does not give a valid index.
        /// </summary>
        [XmlAttribute]
        public String selid = null;

        /// <summary>
        /// Image source loaded in postInitialize and sent to the control window as a background
        /// bitmap. Null or empty means no background image.
        /// </summary>
        private string _backImgSrc;
        [XmlIgnore]
        public string BackImgSrc { get => _backImgSrc; set => _backImgSrc = value; }

        /// <summary>
        /// When non-empty, getCtrlType picks BWFileDropTreeCtrl, and postInitialize hands this
        /// string to that control.
        /// </summary>
        private string _dropFormats;
        [XmlAttribute("dropformats")]
        public string DropFormats { get => _dropFormats; set => _dropFormats = value; }

        /// <summary>
        /// Extra pixels added to the computed row height in adjustItemHeight. The height is
        /// adjusted only when this value is greater than 0.
        /// </summary>
        private int _padding = -1;
        [XmlAttribute("padding", DataType = "int")]
        [DefaultValue(-1)]
        public int Padding { get => _padding; set => _padding = value; }

        private Boolean _checkStyle = false;
        [XmlAttribute("checkstyle", DataType = "boolean")]
        [DefaultValue(false)]
        public Boolean CheckStyle
        {
            get { return _checkStyle; }
            set
            {
                _checkStyle = value;
                if (_ctrl != null) getCtrl().CheckBoxes = _checkStyle;
            }
        }

        private Boolean _lines = true;
        [XmlAttribute("lines", DataType = "boolean")]
        [DefaultValue(true)]
        public Boolean ShowLines
        {
            get { return _lines; }
            set
            {
                _lines = value;
                if (_ctrl != null) getCtrl().ShowLines = value;
            }
        }

        private Boolean _allowDrop = true;
        [XmlAttribute("drop", DataType = "boolean")]
        [DefaultValue(true)]
        public Boolean AllowDrop
        {
            get { return _allowDrop; }
            set
            {
                _allowDrop = value;
                if (_ctrl != null) getCtrl().AllowDrop = value;
            }
        }

        private Boolean _rootlines = true;
        [XmlAttribute("rootlines", DataType = "boolean")]
        [DefaultValue(true)]
        public Boolean ShowRootLines
        {
            get { return _rootlines; }
            set
            {
                _rootlines = value;
                if (_ctrl != null) getCtrl().ShowRootLines = value;
            }
        }

        /// <summary>
        /// Size of the last image list built by reArrangeImages. Size.Empty means the session's
        /// shared image list is in use.
        /// </summary>
        Size _imgSize = Size.Empty;

        //-- ctor -----------------------------------------------------------

        public BWTree() : base()
        {
        }

        /// <summary>
        /// Returns null when _ctrl is null or is not a TreeView. The setters guard against this by
        /// checking _ctrl first.
        /// </summary>
        private TreeView getCtrl()
        {
            return this._ctrl as TreeView;
        }

        /// <summary>
        /// Both control types are TreeViews. The file-drop variant is chosen only when drop formats
        /// were configured.
        /// </summary>
        public override Type getCtrlType(ClientMode mode)
        {
            if (String.IsNullOrEmpty(_dropFormats))
                return typeof(BWTreeCtrl);
            return typeof(BWFileDropTreeCtrl);
        }
        /// <summary>
        /// Created in preInitialize and disposed in dispose. It turns a held Delete key into a
        /// single release notification.
        /// </summary>
        private KbdRepeatBlocker _repeatBlocker;

        /// <summary>
        /// The image list is detached from the control through BWSysUtils.uiOp before base disposal
        /// runs. The blocker is released only when a control exists, because it was created for
        /// that control.
        /// </summary>
        public override void dispose(bool full)
        {
            TreeView v = getCtrl();
            if (v != null)
            {
                BWSysUtils.uiOp(v, () => { v.ImageList = null; }, 1000);
                if (_repeatBlocker != null)
                {
                    _repeatBlocker.Dispose();
                    _repeatBlocker = null;
                }
            }
            base.dispose(full);
        }

        //-- implementation -----------------------------------------------

        public override void preInitialize(CreateContext ctx, Control c)
        {
            // The base call runs first, so the control is attached before the property setters
            // below dereference it.
            base.preInitialize(ctx, c);

            TreeView v = c as TreeView;

            // Keeps the selected node highlighted when the tree loses focus.
            v.HideSelection = false;
            // Assigning each field to its own property reruns the setter. This copies stored XML
            // values onto the new control, since a setter does nothing while _ctrl is null.
            CheckStyle = _checkStyle;
            ShowLines = _lines;
            ShowRootLines = _rootlines;
            AllowDrop = _allowDrop;

            // Holding Delete is collapsed by the blocker; when the key is released, the current
            // selection is reported once more as AfterSelect.
            _repeatBlocker = new KbdRepeatBlocker(v, Keys.Delete);
            // The handler gets the control, key and repeat count. Only the current selection is
            // used.
            _repeatBlocker.OnReleaseLock += _repeatBlocker_OnReleaseLock;

        }

        /// <summary>
        /// processEvent is called directly with the selected node, so the script receives it even
        /// though the repeated key presses were suppressed. The node may be null if nothing is
        /// selected.
        /// </summary>
        private void _repeatBlocker_OnReleaseLock(Control c, Keys k, int count)
        {
            // The current selection is sent once more after the key is released.
            processEvent(getEventBySystemName("AfterSelect"), getCtrl().SelectedNode);
        }

        /// <summary>
        /// Applies settings that need the populated control: initial selection, owner drawing,
        /// background image and drop formats.
        /// </summary>
        public override void postInitialize(CreateContext ctx)
        {
            base.postInitialize(ctx);

            TreeView v = getCtrl();
            TreeNode n = null;
            // The index is checked against the top-level count. For example, selidx 5 with 3 root
            // nodes falls through to selid. The selid lookup uses the string indexer, so it also
            // matches only top-level nodes and yields null when no key matches.
            if ((selidx > -1) && (selidx < v.Nodes.Count))
                n = v.Nodes[selidx];
            else if (selid != null)
                n = v.Nodes[selid];
            if (n != null)
            {
                // The node is expanded with all its descendants, then selected. Neither step is
                // reported, because notify is false.
                this.expandNode(n, true, true, false);
                this.selectNode(n, false);
            }
            // Owner drawing is turned on only when the style defines a selection background.
            // Otherwise the default drawing is kept and tree_DrawNode never runs.
            if (getSelectionBackground() != Color.Empty)
            {
                v.DrawMode = TreeViewDrawMode.OwnerDrawText;
                v.DrawNode += new DrawTreeNodeEventHandler(this.tree_DrawNode);
            }
            if (!String.IsNullOrEmpty(_backImgSrc))
            {
                // The loaded image is passed to the window as an HBITMAP inside an LVBKIMAGE
                // structure. The second message sets the text background colour through
                // LVM_SETTEXTBKCOLOR.
                Bitmap b = Session.DataLoader.getImage(_backImgSrc, null, Session) as Bitmap;
                Win32.LVBKIMAGE bki = new Win32.LVBKIMAGE();
                bki.hbm = b.GetHbitmap();
                bki.ulFlags = 0x00000001 | 0x00000010;
                Win32.SendMessage(this._ctrl.Handle, 0x1044u, 0u, bki);
                Win32.SendMessage(this._ctrl.Handle, Win32.LVM_SETTEXTBKCOLOR, IntPtr.Zero, new IntPtr(0xFFFFFFFFL));
            }
            // The drop formats reach the control only here. Changes to DropFormats after
            // initialization are not forwarded.
            if(this._ctrl is BWFileDropTreeCtrl)
            {
                ((BWFileDropTreeCtrl)_ctrl).DropFormats = _dropFormats;
            }
        }

        /// <summary>
        /// Reads selectionBackColor from the initial style. Color.Empty is returned when there is
        /// no style or no value, and callers treat that as "no custom selection colour".
        /// </summary>
        private Color getSelectionBackground()
        {
            Color clr = Color.Empty;
            if(_initStyle != null)
                clr = _initStyle.getAttributeValue<Color>("selectionBackColor", Color.Empty);
            return clr;
        }

        /// <summary>
        /// Same lookup for selectionTextColor. Color.Empty means the node's own fore colour is
        /// kept.
        /// </summary>
        private Color getSelectionForeground()
        {
            Color clr = Color.Empty;
            if (_initStyle != null)
                clr = _initStyle.getAttributeValue<Color>("selectionTextColor", Color.Empty);
            return clr;
        }

        /// <summary>
        /// Depth-first pre-order walk: each node is passed to the callback before its children. The
        /// callback is invoked through DynamicInvoke with the TreeView and the node.
        /// </summary>
        private void traverseTreeNodes(TreeNodeCollection col, TreeNodeCallback cb)
        {
            foreach (TreeNode n in col)
            {
                cb.DynamicInvoke((TreeView)this._ctrl, n);
                traverseTreeNodes(n.Nodes, cb);
            }
        }

        /// <summary>
        /// Visits nRoot itself, then its whole subtree. traverseTreeNodes alone would skip the
        /// root.
        /// </summary>
        private void traverseTreeNode(TreeNode nRoot, TreeNodeCallback cb)
        {
            cb.DynamicInvoke((TreeView)this._ctrl, nRoot);
            traverseTreeNodes(nRoot.Nodes, cb);
        }


        /// <summary>
        /// Moves the top-level nodes of the detached container n into tnc, inside
        /// BeginUpdate/EndUpdate and the event filter. reArrangeImages runs before EndUpdate, so
        /// the new nodes get their images before the tree repaints.
        /// </summary>
        private void updateContent(TreeView v, TreeNodeCollection tnc, TreeNode n)
        {
            BWSysEvtFilter.filter(true, this, () =>
            {
                v.BeginUpdate();
                foreach (TreeNode nn in n.Nodes)
                {
                    tnc.Add(nn);
                }
                reArrangeImages();
                v.EndUpdate();
            }, "*");
        }

        //-- commands -----------------------------------------------
        public void cmd_clear(XmlNode cmd, XmlNodeList cmdParams)
        {
            // Removes every node without running them through the event filter or touching the
            // image list.
            TreeView v = (TreeView)this._ctrl;
            v.BeginUpdate();
            v.Nodes.Clear();
            v.EndUpdate();
        }

        /// <summary>
        /// Each flag changes only when its element is present. A missing element leaves that
        /// setting as it is, and a present element with no readable value falls back to true.
        /// </summary>
        public void cmd_showLines(XmlNode cmd, XmlNodeList cmdParams)
        {
            XmlNode nLines = XMLUtils.selectNode(cmd, "lines");
            if (nLines != null)
                ShowLines = XMLUtils.getBoolValue(nLines, true);
            nLines = XMLUtils.selectNode(cmd, "rootlines");
            if (nLines != null)
                ShowRootLines = XMLUtils.getBoolValue(nLines, true);
        }

        /// <summary>
        /// The parent collection is looked up again for each node, because collected nodes can sit
        /// at any depth. A node collected twice is removed once and then removed again from the
        /// same collection.
        /// </summary>
        public void cmd_removeItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            TreeNode[] nModif = collectItems(cmd, cmdParams);
            foreach (TreeNode n in nModif)
            {
                TreeNodeCollection tnc = (n.Parent != null) ? n.Parent.Nodes : getCtrl().Nodes;
                tnc.Remove(n);
            }
        }

        /// <summary>
        /// Every matched node gets the same label. A missing label parameter sets the text to
        /// empty.
        /// </summary>
        public void cmd_setItemsLabel(XmlNode cmd, XmlNodeList cmdParams)
        {
            string lbl = XMLUtils.getNodeValue(XMLUtils.findNode(cmdParams, "label"), String.Empty);
            TreeNode[] nModif = collectItems(cmd, cmdParams);
            foreach (TreeNode n in nModif)
            {
                n.Text = lbl;
            }
        }

        /// <summary>
        /// checked defaults to true, deep and notify to false. With deep, each node and all its
        /// descendants go through checkNode, and checkNode skips nodes already in the requested
        /// state.
        /// </summary>
        public void cmd_setItemsChecked(XmlNode cmd, XmlNodeList cmdParams)
        {
            bool checkState = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams, "checked"), true);
            bool deep = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams, "deep"), false);
            bool notify = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams, "notify"), false);
            TreeNode[] nModif = collectItems(cmd, cmdParams);
            foreach (TreeNode n in nModif)
            {
                if (deep)
                {
                    traverseTreeNode(n, (TreeView v, TreeNode nn) =>
                    {
                        checkNode(nn, checkState, notify);
                    });
                }
                else
                {
                    checkNode(n, checkState, notify);
                }
            }
        }

        /// <summary>
        /// Defaults: expanded true, deep and notify false. deep has an effect only when expanding,
        /// because expandNode calls ExpandAll for that case and uses a plain Collapse otherwise.
        /// </summary>
        public void cmd_setItemsExpanded(XmlNode cmd, XmlNodeList cmdParams)
        {
            bool expandState = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams, "expanded"), true);
            bool deep = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams, "deep"), false);
            bool notify = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams, "notify"), false);
            TreeNode[] nModif = collectItems(cmd, cmdParams);
            foreach (TreeNode n in nModif)
            {
                expandNode(n, expandState, deep, notify);
            }
        }

        /// <summary>
        /// When nothing matched, the selection is cleared only if the command listed no id or idx
        /// at all. If ids were given but none was found, the selection is left unchanged.
        /// </summary>
        public void cmd_setItemsSelected(XmlNode cmd, XmlNodeList cmdParams)
        {
            bool notify = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams, "notify"), false);
            TreeNode[] nModif = collectItems(cmd, cmdParams);
            if (nModif.Length == 0)
            {
                if (countItems(cmd, cmdParams) == 0)
                    selectNode(null, notify);
            }
            else
            {
                // TreeView keeps a single selected node, so with several matches the last one in
                // collection order stays selected.
                foreach (TreeNode n in nModif)
                {
                    selectNode(n, notify);
                }
            }
        }

        public void cmd_clearSelection(XmlNode cmd, XmlNodeList cmdParams)
        {
            bool notify = XMLUtils.getBoolValue(XMLUtils.findNode(cmdParams, "notify"), false);
            selectNode(null, notify);
        }

        /// <summary>
        /// Images are loaded from the command node itself, not from the parameters, and applied to
        /// every collected node.
        /// </summary>
        public void cmd_setItemsImage(XmlNode cmd, XmlNodeList cmdParams)
        {
            TreeNode[] nodes = collectItems(cmd, cmdParams);
            setNodesImage(cmd, nodes);
            // The images show only once they are in the tree's image list and on the nodes.
            reArrangeImages();
            // reArrangeImages returns early when the combined image size has not changed. The
            // changed nodes are therefore recombined here so their new keys still reach the tree's
            // image list.
            foreach (TreeNode n in nodes)
                if (n is BWTreeNode) ((BWTreeNode)n).combineApplyImages(Session.ImageMap.imgLst);
        }

        /// <summary>
        /// checkDef is true here, unlike the false used when nodes are created in insertItem.
        /// </summary>
        public void cmd_setItemsStyle(XmlNode cmd, XmlNodeList cmdParams)
        {
            setNodesStyle(cmd, true, collectItems(cmd, cmdParams));
        }

        /// <summary>
        /// EnsureVisible expands ancestors and scrolls as needed. Those expansions are not run
        /// through expandNode or the event filter.
        /// </summary>
        public void cmd_revealItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            foreach (TreeNode n in collectItems(cmd, cmdParams))
            {
                n.EnsureVisible();
            }
        }

        /// <summary>
        /// With an id, the named node is collapsed without notification and only its children are
        /// cleared. With no id, or an id that is not found, tnc stays the root collection and the
        /// whole tree is cleared.
        /// </summary>
        public void cmd_removeSubItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            TreeView v = (TreeView)this._ctrl;
            TreeNodeCollection tnc = v.Nodes;
            XmlNode[] nParams = XMLUtils.findNodes(cmdParams, "id", "autoex");
            if (nParams[0] != null)
            {
                TreeNode tn = null;
                if (findNamedNode(null, v.Nodes, nParams[0].InnerText.Trim(), ref tn))
                {
                    expandNode(tn, false, false, false);
                    tnc = tn.Nodes;
                }
            }
            tnc.Clear();
            // The presence of autoex alone, whatever its value, adds an empty placeholder child so
            // the node still shows an expand button.
            if (nParams[1] != null)
                tnc.Add(new BWTreeNode());
        }

        /// <summary>
        /// Parses the items, clears the target collection, then fills it. The target is the
        /// parentNodeId node's children, or the root when parentNodeId is missing or not found.
        /// </summary>
        public void cmd_setSubItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            TreeView v = (TreeView)this._ctrl;
            XmlNode[] nParams = XMLUtils.findNodes(cmdParams, "items", "parentNodeId");
            if (nParams[0] != null)
            {
                TreeNode n = loadData(new BWTreeNode(), null, nParams[0], null);
                TreeNodeCollection tnc = v.Nodes;
                if (nParams[1] != null)
                {
                    TreeNode nn = null;
                    if (findNamedNode(null, v.Nodes, nParams[1].InnerText, ref nn))
                        tnc = nn.Nodes;
                }
                tnc.Clear();
                updateContent(v, tnc, n);
            }
        }

        /// <summary>
        /// Both ids must resolve. The node is cloned with its subtree under the new parent, then
        /// the original is removed. Events on the original node stop referring to a node in the
        /// tree.
        /// </summary>
        public void cmd_moveSubTree(XmlNode cmd, XmlNodeList cmdParams)
        {
            TreeView v = (TreeView)this._ctrl;
            XmlNode[] nParams = XMLUtils.findNodes(cmdParams, "id", "parentNodeId");
            if (nParams[0] != null && nParams[1] != null)
            {
                TreeNode nParent = null;
                TreeNode nMove = null;
                if (findNamedNode(null, v.Nodes, nParams[1].InnerText, ref nParent))
                {
                    if (findNamedNode(null, v.Nodes, nParams[0].InnerText, ref nMove))
                    {
                        nParent.Nodes.Add(nMove.Clone() as TreeNode);
                        nMove.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Parameters are looked up as items, parentNodeId, beforeNodeId. nParams holds them in
        /// that order, with null for any that are absent.
        /// </summary>
        public void cmd_insertItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            TreeView v = (TreeView)this._ctrl;
            XmlNode[] nParams = XMLUtils.findNodes(cmdParams, "items", "parentNodeId", "beforeNodeId");
            if (nParams[0] != null)
            {
                TreeNode n = loadData(new BWTreeNode(), null, nParams[0], null);
                TreeNodeCollection tnc = v.Nodes;
                if (nParams[1] != null)
                {
                    TreeNode nn = null;
                    if (findNamedNode(null, v.Nodes, nParams[1].InnerText, ref nn))
                        tnc = nn.Nodes;
                }
                if (nParams[2] != null)
                {
                    TreeNode nBefore = null;
                    // The before node is searched in the target collection and its descendants.
                    // When it is not found, no item is inserted.
                    if (findNamedNode(null, tnc, nParams[2].InnerText, ref nBefore))
                    {
                        // insertPos is increased after each insert to keep the original order; e.g.
                        // with before-node at 3 and items A,B, A goes to 3, B to 4 and the old
                        // node moves to 5.
                        int insertPos = nBefore.Index;
                        // Each inserted node moves out of n.Nodes. Inserting at Index keeps the
                        // before node's own collection as the position reference.
                        foreach (TreeNode tn in n.Nodes)
                            tnc.Insert(insertPos++, tn);
                    }
                }
                else
                {
                    updateContent(v, tnc, n);
                }
            }
        }

        /// <summary>
        /// Only top-level nodes of the payload are matched, by Name and across the whole tree. A
        /// match is updated or swapped in place by replaceNode. Unnamed or unmatched nodes are
        /// appended at the root.
        /// </summary>
        public void cmd_replaceItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            XmlNode nItems = XMLUtils.findNode(cmdParams, "items");
            if (nItems != null)
            {
                getCtrl().BeginUpdate();
                TreeNodeCollection tnc = getCtrl().Nodes;
                TreeNode nCont = loadData(new BWTreeNode(), null, nItems, null);
                foreach (TreeNode nn in nCont.Nodes)
                {
                    TreeNode nOld;
                    if (includesNode(tnc, nn, true, out nOld))
                        replaceNode(nOld, nn);
                    else
                        tnc.Add(nn);
                }
                reArrangeImages();
                getCtrl().EndUpdate();
            }
        }


        /// <summary>
        /// Appends the parsed items at the end of the parentNodeId node's children. When the id is
        /// missing or not found, they go at the root.
        /// </summary>
        public void cmd_addItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            TreeView v = (TreeView)this._ctrl;
            XmlNode[] nParams = XMLUtils.findNodes(cmdParams, "items", "parentNodeId");
            if (nParams[0] != null)
            {
                TreeNode n = loadData(new BWTreeNode(), null, nParams[0], null);
                TreeNodeCollection tnc = v.Nodes;
                if (nParams[1] != null)
                {
                    TreeNode nn = null;
                    if (findNamedNode(null, v.Nodes, nParams[1].InnerText, ref nn))
                        tnc = nn.Nodes;
                }
                updateContent(v, tnc, n);
            }
        }

        /// <summary>
        /// The tree is cleared before parsing. Content without a tbody element leaves it empty.
        /// </summary>
        public override void setRawContent(XmlNode nCont)
        {
            TreeView v = (TreeView)this._ctrl;
            v.BeginUpdate();
            v.Nodes.Clear();
            v.EndUpdate();

            XmlNode nTbody = XMLUtils.selectNode(nCont, "tbody");
            if (nTbody != null)
            {
                TreeNode n = loadData(new BWTreeNode(), null, nTbody, null);
                // Row height is recomputed only when padding is positive. At the default of -1,
                // the control keeps its own ItemHeight.
                if (_padding > 0)
                {
                    adjustItemHeight(n);
                }

                updateContent(v, v.Nodes, n);
            }
        }

        /// <summary>
        /// Takes the largest of the font, state-image and image heights over root's direct
        /// children, then adds padding. For example, font height 13, a 16-pixel image and padding 4
        /// give ItemHeight 20. Deeper levels are not measured.
        /// </summary>
        private int adjustItemHeight(TreeNode root)
        {
            TreeView v = this.getCtrl();
            int fontHeight = v.Font.Height;
            int tmax = 0;
            if(root.Nodes != null)
            {
                foreach (TreeNode nn in root.Nodes)
                {
                    tmax = Math.Max(tmax, nn.NodeFont != null ? nn.NodeFont.Height : fontHeight);
                    tmax = Math.Max(tmax, nn.StateImageIndex > -1 ? v.StateImageList.Images[nn.StateImageIndex].Height : tmax);
                    tmax = Math.Max(tmax, nn.ImageIndex > -1 ? v.ImageList.Images[nn.ImageIndex].Height : tmax);
                }

                v.ItemHeight = tmax + _padding;
            }
            return tmax + _padding;
        }

        /// <summary>
        /// Nodes without a Name never match. Otherwise the first node found under that key is
        /// returned, searching descendants when deep is true.
        /// </summary>
        private bool includesNode(TreeNodeCollection col, TreeNode n, bool deep, out TreeNode item)
        {
            if(String.IsNullOrEmpty(n.Name))
            {
                item = null;
                return false;
            }
            TreeNode[] items = col.Find(n.Name, deep);
            if(items != null && items.Length > 0)
            {
                item = items[0];
                return true;
            }
            item = null;
            return false;
        }

        /// <summary>
        /// A new node without children only updates the old node's text, images, colours and font,
        /// so the old node keeps its children and selection. A new node with children replaces the
        /// old one at the same index.
        /// </summary>
        private void replaceNode(TreeNode nOld, TreeNode nNew)
        {
            if(nNew.Nodes.Count == 0)
            {
                nOld.Text = nNew.Text;
                nOld.ImageKey = nNew.ImageKey;
                nOld.SelectedImageKey = nNew.SelectedImageKey;
                nOld.BackColor = nNew.BackColor;
                nOld.ForeColor = nNew.ForeColor;
                nOld.NodeFont = nNew.NodeFont;
                if(nOld is BWTreeNode && nNew is BWTreeNode)
                {
                    ((BWTreeNode)nOld).ImageKeys = ((BWTreeNode)nNew).ImageKeys;
                }
            }
            else
            {
                int idx = nOld.Index;
                TreeNode np = nOld.Parent;
                // Selection is read before removal, because removing the node clears it from the
                // TreeView.
                bool sel = nOld.IsSelected;
                
                BWSysEvtFilter.filter(sel, this, () => {
                    TreeNodeCollection tnc = (np != null) ? np.Nodes : getCtrl().Nodes;
                    tnc.Remove(nOld);
                    tnc.Insert(idx, nNew);
                }, "*");
                // The replacement is reselected without notification, so the script is not told of
                // a selection it already had.
                if (sel)
                    selectNode(nNew, false);
            }
        }

        /// <summary>
        /// Resolves command targets in document order, first every id element, then every idx
        /// element. A node can appear more than once. Without an items parameter, only a range of
        /// "all" (case-insensitive) collects anything, giving every node in pre-order.
        /// </summary>
        private TreeNode[] collectItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            TreeView v = getCtrl();
            List<TreeNode> lst = new List<TreeNode>();
            XmlNode nItems = XMLUtils.findNode(cmdParams, "items");
            if (nItems != null)
            {
                foreach (XmlNode nItem in XMLUtils.selectNodes(nItems, "id"))
                {
                    TreeNode match = null;
                    if (findNamedNode(null, v.Nodes, nItem.InnerText.Trim(), ref match))
                    {
                        deepCollect(nItem, match, lst);
                    }
                }

                foreach (XmlNode nItem in XMLUtils.selectNodes(nItems, "idx"))
                {
                    // idx addresses top-level nodes only. A non-numeric value makes Int32.Parse
                    // throw, and an index outside the root count throws from the indexer.
                    int idx = Int32.Parse(nItem.InnerText.Trim());
                    TreeNode match = v.Nodes[idx];
                    deepCollect(nItem, match, lst);
                }


            }
            else
            {
                XmlNode nRange = null;
                if (XMLUtils.trySelectNode(cmd, ref nRange, "range"))
                {
                    string range = nRange.InnerText.Trim();
                    if (BWSysUtils.equalsIgnoreCase(range, "all"))
                    {
                        traverseTreeNodes(v.Nodes, (TreeView vv, TreeNode nn) =>
                        {
                            lst.Add(nn);
                        });
                    }
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Counts requested targets, whether or not they exist. cmd_setItemsSelected uses it to
        /// tell "no targets given" from "targets not found".
        /// </summary>
        private int countItems(XmlNode cmd, XmlNodeList cmdParams)
        {
            int cnt = 0;
            XmlNode nItems = XMLUtils.findNode(cmdParams, "items");
            if (nItems != null)
            {
                cnt += XMLUtils.selectNodes(nItems, "id").Count;
                cnt += XMLUtils.selectNodes(nItems, "idx").Count;
            }
            return cnt;
        }

        /// <summary>
        /// A deep attribute of true on the id or idx element adds the match and its whole subtree.
        /// Otherwise only the match is added.
        /// </summary>
        private void deepCollect(XmlNode nRoot, TreeNode match, List<TreeNode> nodes)
        {
            if (XMLUtils.getAttrBool(nRoot, "deep", false))
            {
                traverseTreeNode(match, (TreeView v, TreeNode nn) =>
                {
                    nodes.Add(nn);
                });
            }
            else
            {
                nodes.Add(match);
            }
        }

        /// <summary>
        /// Walks the whole tree without stopping at the first hit, so when several nodes share a
        /// name, the last one in pre-order wins. Callers must pass match as null, because the
        /// result is match != null. A null name always fails.
        /// </summary>
        private bool findNamedNode(TreeNode n, TreeNodeCollection col, string name, ref TreeNode match)
        {
            if (name == null)
                return false;
            else if (n != null && name.Equals(n.Name))
            {
                match = n;
                return true;
            }
            foreach (TreeNode nn in col)
                findNamedNode(nn, nn.Nodes, name, ref match);
            return match != null;
        }

        /// <summary>
        /// Recursively builds nodes under n from element e. insertItem returns the collection that
        /// e's children should go into, and each child is loaded into it. For example,
        /// &lt;ti&gt;A&lt;/ti&gt;&lt;tdata&gt;&lt;ti&gt;B&lt;/ti&gt;&lt;/tdata&gt; makes B a child
        /// of A.
        /// </summary>
        private TreeNode loadData(TreeNode n, TreeNodeCollection m, XmlNode e, XmlNamespaceManager nsm)
        {
            TreeNodeCollection tnc = insertItem((m != null) ? m : n.Nodes, e, nsm);
            foreach (XmlNode ee in e.ChildNodes)
            {
                loadData(n, tnc, ee, nsm);
            }
            return n;
        }

        private TreeNodeCollection insertItem(TreeNodeCollection m, XmlNode e, XmlNamespaceManager nsm)
        {
            // tdata redirects its children into the last node added to the current collection.
            // With no earlier node, they stay in the current collection.
            if (e.LocalName.Equals("tdata"))
            {
                if (m.Count == 0)
                    return m;
                return m[m.Count - 1].Nodes;
            }
            else if (e.LocalName.Equals("ti"))
            {
                String txt = XMLUtils.getInnerText(e, String.Empty);
                TreeNode n = new BWTreeNode(txt);
                // The id attribute becomes the node Name, which every lookup by id relies on.
                // Nodes without an id cannot be addressed by id later.
                n.Name = XMLUtils.getAttrVal(e, "id", null);
                n.ToolTipText = XMLUtils.getAttrVal(e, "tip", String.Empty);
                setNodesImage(e, n);
                // Expanding and checking happen before the node is added, so they go through the
                // same helpers but no node is yet in the tree.
                if (XMLUtils.getAttrBool(e, "expanded", false))
                    expandNode(n, true, false, false);
                if (XMLUtils.getAttrBool(e, "checked", false))
                    checkNode(n, true, false);
                m.Add(n);
                setNodesStyle(e, false, n);

                // When autoex is set and the next sibling is not a tdata holding real children, a
                // placeholder child is added so the node shows as expandable.
                if (XMLUtils.getAttrBool(e, "autoex", false))
                {
                    if (e.NextSibling == null || !e.NextSibling.LocalName.Equals("tdata"))
                        n.Nodes.Add(new BWTreeNode());
                }

                // Any child, including a text node, makes the new node's collection the target for
                // the children. Non-element children add nothing there, because insertItem returns
                // the collection unchanged for them.
                if (e.HasChildNodes)
                    return n.Nodes;
            }
            return m;
        }

        /// <summary>
        /// Largest width and largest height over all BWTreeNodes, each measured independently. For
        /// example, image sizes 16x16 and 32x8 give 32x16. The result is 0x0 when no node reports a
        /// size.
        /// </summary>
        private Size getExtImgSize()
        {
            Size sz = new Size(0, 0);
            traverseTreeNodes(getCtrl().Nodes, (TreeView v, TreeNode nn) =>
            {
                BWTreeNode n = nn as BWTreeNode;
                if (n != null)
                {
                    Size szn = n.getImageSize(Session.ImageMap.imgLst);
                    sz.Width = Math.Max(sz.Width, szn.Width);
                    sz.Height = Math.Max(sz.Height, szn.Height);
                }
            });
            return sz;
        }

        /// <summary>
        /// With no combined size, the shared session image list is used directly and each node
        /// applies its images. _imgSize is then reset to empty, so the equality check below
        /// returns.
        /// </summary>
        private void reArrangeImages()
        {
            Size szExt = getExtImgSize();
            if (szExt.IsEmpty)
            {
                ImageList cil = Session.ImageMap.imgLst;
                if (getCtrl().ImageList != cil)
                {
                    getCtrl().ImageList = cil;
                }
                traverseTreeNodes(getCtrl().Nodes, (TreeView v, TreeNode nn) =>
                {
                    BWTreeNode n = nn as BWTreeNode;
                    if (n != null)
                        n.applyImages();
                });
                _imgSize = szExt;
            }

            // When the size matches the last list built, the existing list is kept and nodes are
            // not recombined. cmd_setItemsImage recombines its own nodes for this case.
            if (szExt.Equals(_imgSize))
                return;

            _imgSize = szExt;

            // A fresh list of the combined size replaces the control's list, and every node
            // rebuilds its combined image into it.
            ImageList il = new ImageList();
            il.ImageSize = szExt;
            getCtrl().ImageList = il;
            traverseTreeNodes(getCtrl().Nodes, (TreeView v, TreeNode nn) =>
            {
                BWTreeNode n = nn as BWTreeNode;
                if (n != null)
                    n.combineApplyImages(Session.ImageMap.imgLst);
            });

        }

        /// <summary>
        /// Image keys come from loading the XML node's images into the session image map. When none
        /// load, the nodes keep their current keys. Only BWTreeNodes receive the keys.
        /// </summary>
        private void setNodesImage(XmlNode xn, params TreeNode[] tns)
        {
            BWImageMap map = Session.ImageMap;
            List<string> imgKeys = map.loadImages(xn, Session.DataLoader);
            if (imgKeys.Count == 0) return;
            foreach (TreeNode tn in tns)
            {
                BWTreeNode n = tn as BWTreeNode;
                if (n != null)
                    n.ImageKeys = imgKeys;
            }
        }

        /// <summary>
        /// Applies the colours and font of the resolved style to each node and keeps the style on
        /// BWTreeNodes. Returns false and changes nothing when no style applies.
        /// </summary>
        private bool setNodesStyle(XmlNode xn, bool checkDef, params TreeNode[] tns)
        {
            BWStyle lastStyle = XMLUtils.getNodeStyle(xn, this, checkDef);
            if (lastStyle != null)
            {
                foreach (TreeNode tn in tns)
                {
                    lastStyle.applyTo(tn, "ForeColor", "BackColor", "NodeFont");
                    BWTreeNode n = tn as BWTreeNode;
                    if (n != null)
                        n.NodeStyle = lastStyle;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs only when postInitialize enabled OwnerDrawText. It paints the background, then the
        /// text with the tree's font, not the node's font.
        /// </summary>
        private void tree_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            Brush brBack = null;
            Color clrFore = e.Node.ForeColor;
            // Drawing can be requested while the control is being torn down, so it stops before
            // any brush is used.
            if (_ctrl == null || _ctrl.Disposing || _ctrl.IsDisposed) return;
            if (e.Node.IsSelected)
            {
                Color bcsel = getSelectionBackground();
                if (_ctrl.Focused)
                    brBack = new SolidBrush(bcsel);
                else
                    brBack = new SolidBrush(bcsel);
                Color fc = getSelectionForeground();
                // Color.Empty means no selection text colour is styled, so the node's own fore
                // colour is kept.
                if (fc != Color.Empty)
                    clrFore = fc;
            }
            else
                brBack = new SolidBrush(e.Node.BackColor);
            Rectangle rc = e.Bounds;
            // With FullRowSelect, the fill reaches the right edge of the control. For example, a
            // node at Left 40 in a 300-pixel-wide tree fills 260 pixels.
            if (e.Node.TreeView.FullRowSelect)
                rc.Width = e.Node.TreeView.Size.Width - rc.Left;
            e.Graphics.FillRectangle(brBack, rc);

            // NoPrefix draws '&' literally instead of as a mnemonic marker.
            TextRenderer.DrawText(e.Graphics, e.Node.Text, e.Node.TreeView.Font, e.Bounds, clrFore, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
        }
        /// <summary>
        /// Script event names, matched to members by parseEnum in initEvent. A name that does not
        /// parse becomes none and gets no handler here.
        /// </summary>
        internal enum EventsSpec
        {
            none,
            selected,
            deselected,
            checkrequest,
            check,
            uncheckrequest,
            uncheck,
            expand,
            collapse,
            expanded,
            collapsed,
            nodeclicked,
            nodedoubleclicked,
            begindrag,
            dragenter,
            dragdrop
        }

        /// <summary>
        /// Pairs script events with TreeView system events. checkrequest and uncheckrequest share
        /// BeforeCheck, and check and uncheck share AfterCheck. Their handlers tell them apart by
        /// the node's Checked state.
        /// </summary>
        public override void initEvents()
        {
            base.initEvents();

            supportedEvents.Add(new BWEvent(EventsSpec.selected, "AfterSelect", EventSync.blocking));
            supportedEvents.Add(new BWEvent(EventsSpec.expand, "BeforeExpand"));
            supportedEvents.Add(new BWEvent(EventsSpec.checkrequest, "BeforeCheck"));
            supportedEvents.Add(new BWEvent(EventsSpec.check, "AfterCheck"));
            supportedEvents.Add(new BWEvent(EventsSpec.uncheckrequest, "BeforeCheck"));
            supportedEvents.Add(new BWEvent(EventsSpec.uncheck, "AfterCheck"));
            supportedEvents.Add(new BWEvent(EventsSpec.collapse, "BeforeCollapse"));
            supportedEvents.Add(new BWEvent(EventsSpec.expanded, "AfterExpand"));
            supportedEvents.Add(new BWEvent(EventsSpec.collapsed, "AfterCollapse"));
            supportedEvents.Add(new BWEvent(EventsSpec.nodeclicked, "NodeMouseClick"));
            supportedEvents.Add(new BWEvent(EventsSpec.nodedoubleclicked, "NodeMouseDoubleClick"));
            supportedEvents.Add(new BWEvent(EventsSpec.begindrag, "ItemDrag"));
            supportedEvents.Add(new BWEvent(EventsSpec.dragenter, "DragEnter"));
            supportedEvents.Add(new BWEvent(EventsSpec.dragdrop, "DragDrop"));

        }

        /// <summary>
        /// No-op when the node already has the requested state. When notify is set, the filter
        /// pattern is "BeforeCheck" instead of "*".
        /// </summary>
        private void checkNode(TreeNode n, Boolean state, Boolean notify)
        {
            if (n.Checked == state)
                return;
            BWSysEvtFilter.filter(true, this, () => { n.Checked = state; }, notify ? "BeforeCheck" : "*");
        }

        /// <summary>
        /// No-op when the node is already in the requested state. That includes a collapsed node
        /// whose descendants a deep expand would have opened. The filter flag is set only when
        /// notify is false.
        /// </summary>
        private void expandNode(TreeNode n, Boolean state, Boolean deep, Boolean notify)
        {
            if (n.IsExpanded == state)
                return;
            BWSysEvtFilter.filter(!notify, this, () =>
            {
                if (state)
                {
                    if (deep)
                        n.ExpandAll();
                    else
                        n.Expand();
                }
                else
                {
                    n.Collapse();
                }
            },"*");
        }

        /// <summary>
        /// No-op when n is already selected, including null when nothing is selected. The _prgSel
        /// flag on BWTreeCtrl is set before the assignment, so the control can see the change as
        /// coming from code.
        /// </summary>
        private void selectNode(TreeNode n, Boolean notify)
        {
            if (getCtrl().SelectedNode == n)
                return;
            BWSysEvtFilter.filter(!notify, this, () =>
            {
                if (_ctrl is BWTreeCtrl)
                    ((BWTreeCtrl)_ctrl)._prgSel = true;
                getCtrl().SelectedNode = n;
            }, "*");
        }

        /// <summary>
        /// The base handling runs first. Each recognised event returns the result of addHandler
        /// instead of the base result.
        /// </summary>
        public override Boolean initEvent(BWEvent evt)
        {
            Boolean handled = base.initEvent(evt);

            switch (BWSysUtils.parseEnum(evt.Name, EventsSpec.none))
            {
                case EventsSpec.expand:
                    // The expansion is cancelled unless processEvent returns exactly false. A null
                    // or true result blocks it.
                    return evt.addHandler(this, evt._sysName, new TreeViewCancelEventHandler((o, e) =>
                    {
                        if (!false.Equals(processEvent(evt, e.Node)))
                            e.Cancel = true;
                    }));

                case EventsSpec.collapse:
                    return evt.addHandler(this, evt._sysName, new TreeViewCancelEventHandler((o, e) =>
                    {
                        if (!false.Equals(processEvent(evt, e.Node)))
                            e.Cancel = true;
                    }));

                case EventsSpec.selected:
                    return evt.addHandler(this, evt._sysName, new TreeViewEventHandler((o, e) =>
                    {
                        // AfterSelect fires for the node being selected, so IsSelected separates
                        // the selected case from deselected, which shares the same handler type.
                        if (e.Node.IsSelected)
                        {
                            switch (e.Action)
                            {
                                // Code-driven selections are not reported.
                                case TreeViewAction.Unknown:
                                    break;
                                default:
                                    processEvent(evt, e.Node);
                                    break;
                            }
                        }
                    }));

                case EventsSpec.deselected:
                    return evt.addHandler(this, evt._sysName, new TreeViewEventHandler((o, e) =>
                    {
                        if (!e.Node.IsSelected)
                        {
                            switch (e.Action)
                            {
                                case TreeViewAction.Unknown:
                                    break;
                                default:
                                    processEvent(evt, e.Node);
                                    break;
                            }
                        }
                    }));

                case EventsSpec.checkrequest:
                    return evt.addHandler(this, evt._sysName, new TreeViewCancelEventHandler((o, e) =>
                    {
                        // BeforeCheck fires while Checked still holds the old value, so false here
                        // means a check is pending.
                        if (!e.Node.Checked)
                        {
                            // As with expand, only an explicit false from processEvent lets the
                            // check go through.
                            if (!false.Equals(processEvent(evt, e.Node)))
                                e.Cancel = true;
                        }
                    }));

                case EventsSpec.check:
                    return evt.addHandler(this, evt._sysName, new TreeViewEventHandler((o, e) =>
                    {
                        if (e.Node.Checked)
                        {
                            processEvent(evt, e.Node);
                        }
                    }));

                case EventsSpec.uncheckrequest:
                    return evt.addHandler(this, evt._sysName, new TreeViewCancelEventHandler((o, e) =>
                    {
                        // Checked is still true before an uncheck, so this branch handles pending
                        // unchecks only.
                        if (e.Node.Checked)
                        {
                            if (!false.Equals(processEvent(evt, e.Node)))
                                e.Cancel = true;
                        }
                    }));

                case EventsSpec.uncheck:
                    return evt.addHandler(this, evt._sysName, new TreeViewEventHandler((o, e) =>
                    {
                        if (!e.Node.Checked)
                        {
                            processEvent(evt, e.Node);
                        }
                    }));

                case EventsSpec.expanded:
                    return evt.addHandler(this, evt._sysName, new TreeViewEventHandler((o, e) =>
                    {
                        if (e.Node.IsExpanded)
                            processEvent(evt, e.Node);
                    }));

                case EventsSpec.collapsed:
                    return evt.addHandler(this, evt._sysName, new TreeViewEventHandler((o, e) =>
                    {
                        if (!e.Node.IsExpanded)
                            processEvent(evt, e.Node);
                    }));

                case EventsSpec.nodeclicked:
                case EventsSpec.nodedoubleclicked:
                    return evt.addHandler(this, evt._sysName, new TreeNodeMouseClickEventHandler((o, e) =>
                    {
                        processEvent(evt, e.Node);
                    }));

                case EventsSpec.begindrag:
                    return evt.addHandler(this, evt._sysName, new ItemDragEventHandler((o, e) =>
                    {
                        if (!false.Equals(processEvent(evt, e.Item)))
                        {

                        }
                    }));

                case EventsSpec.dragenter:
                    return evt.addHandler(this, evt._sysName, new DragEventHandler((o, e) =>
                    {
                        TreeNode nSrc = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
                        if (!false.Equals(processEvent(evt, nSrc)))
                        {

                        }
                    }));

                case EventsSpec.dragdrop:
                    // The flag on BWTreeCtrl is set while the handler is attached.
                    if (_ctrl is BWTreeCtrl)
                        ((BWTreeCtrl)_ctrl).HandleDragDrop = true;
                    return evt.addHandler(this, evt._sysName, new DragEventHandler((o, e) =>
                    {
                        // Drop coordinates are in screen space. They are converted to client space
                        // to find the target node, which is null when the drop lands on empty
                        // space.
                        Point cp = getCtrl().PointToClient(new Point(e.X, e.Y));
                        TreeNode nDst = getCtrl().GetNodeAt(cp);

                        // A RawData drop sends the file name, the bytes as Base64, and the target
                        // node's name, level and index as strings. For example, level 2 becomes
                        // "2". All three are null with no target node.
                        if (e.Data.GetDataPresent("RawData", false))
                        {
                            byte[] data = (byte[])e.Data.GetData("RawData");
                            Dictionary<String, Object> dic = new Dictionary<string, object>();
                            dic.Add("@filename", Path.GetFileName(e.Data.GetData("FileName").ToString()));
                            dic.Add("@data", Convert.ToBase64String(data));
                            dic.Add("@nid", nDst != null ? nDst.Name : null);
                            dic.Add("@level", nDst != null ? Convert.ToString(nDst.Level) : null);
                            dic.Add("@idx", nDst != null ? Convert.ToString(nDst.Index) : null);
                            processEvent(evt, dic);
                        }
                        else if (e.Data.GetDataPresent("System.Windows.Forms.TreeNode", false))
                        {
                            TreeNode nSrc = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");
                            Dictionary<String, Object> dic = new Dictionary<string, object>();
                            dic.Add("@srcid", nSrc.TreeView.Name);
                            dic.Add("@srcnid", nSrc.Name);
                            dic.Add("@dstid", getCtrl().Name);
                            dic.Add("@dstnid", nDst != null ? nDst.Name : null);

                            // The default copy runs only when processEvent returns exactly false.
                            // With no target, a clone is appended at the root. For a target in
                            // another tree, a clone is inserted before it. A drop onto a node of
                            // the same tree adds nothing.
                            if (false.Equals(processEvent(evt, dic)))
                            {
                                if (nDst == null)
                                {
                                    getCtrl().Nodes.Add((TreeNode)nSrc.Clone());
                                }
                                else if (nDst.TreeView != nSrc.TreeView)
                                {
                                    TreeNodeCollection tncDst = (nDst.Parent != null) ? nDst.Parent.Nodes : getCtrl().Nodes;
                                    tncDst.Insert(nDst.Index, (TreeNode)nSrc.Clone());
                                }
                            }

                        }
                    }));

                default:
                    break;
            }
            return handled;
        }

        public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, Object arg, ArrayList args)
        {
            if (arg is TreeNode)
            {
                TreeNode n = arg as TreeNode;
                resolveEventParam(args, "@pos", n.Index);
                resolveEventParam(args, "@val", n.Text);
                resolveEventParam(args, "@nid", n.Name);
            }

            return base.getEventParams(ctrl, evt, arg, args);
        }
    }
}
