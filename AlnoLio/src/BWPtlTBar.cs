/*
 * Builds the small toolbar on a portlet frame: system buttons for closing, minimizing or restoring
 * and reloading, a perspective drop-down, and user items, all taken from the portlet's toolstrip
 * XML and the portal configuration. System buttons carry a command name in Text and the portlet in
 * Tag, and a click posts that name to the command queue. Local handlers such as the size toggle
 * run after the post and change the frame's view. Each button's hover image rides in its Image.Tag
 * for BWPtlTBarRenderer to draw. onConfigChanged clears and rebuilds every item, so it can run
 * again whenever the decoration changes.
 */
using AlnoLio;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace AlnoLio
{
    /// <summary>
    /// Arbeitsbereich mit ToolBar-Unterstuetzung.
    /// </summary>
    class BWPtlTBar : ToolStrip
    {
        /// <summary>
        /// Frame that owns this bar; its portlet supplies the toolstrip XML, the portal decoration
        /// and the Tag of each item.
        /// </summary>
        private BWPortletFrame _frame;
        #region C/D-Tor
        /// <summary>
        /// Konstruktor: Stellt die ToolStrip auf einem Portletframe dar. Das PortletFrame muss ein Portlet beinhalten.
        /// Es wird zusaetzlich ein PortletTBarRenderer als Presenter eingesetzt.
        /// </summary>
        /// <param name="fr"></param>
        public BWPtlTBar(BWPortletFrame fr)
        {
            // Both the items and the renderer read the portal's decoration, so the frame's portlet
            // must already belong to a portal.
            _frame = fr;
            onConfigChanged(fr.portlet.portal.portletDeco);
            Dock = DockStyle.None;
            AutoSize = false;
            GripStyle = ToolStripGripStyle.Hidden;
            Renderer = new BWPtlTBarRenderer(fr.portlet.portal.portletDeco);
            Padding = Padding.Empty;
            Margin = Padding.Empty;
        }

        /// <summary>
        /// Rebuilds all items on each call. The close button, the perspectives and the user entries
        /// come from the portlet's toolstrip XML. The size button is added unless system/fixed is
        /// present, and only if the config's sizeable setting (default on) allows it. Reload is
        /// added only when the config enables it.
        /// </summary>
        public void onConfigChanged(BWPortletDeco pd)
        {
            XmlNode displayNode = null;
            XmlNode toolStrip = _frame.portlet.toolstrip;
            Items.Clear();
            BWXmlConfig cfg = pd._config;
            // System Controls
            if (XMLUtils.trySelectNode(toolStrip, ref displayNode, new string[] { "system", "closeable" }))
            {
                ToolStripButton btn = createButton(0, "closePortlet", null);
                BWToolTip.setStripItemTip(btn, "Schließt das Portlet bzw. den zugehörigen Prozess");
                Items.Add(btn);

            }
            if (!XMLUtils.trySelectNode(toolStrip, ref displayNode, new string[] { "system", "fixed" }))
            {
                if (cfg.getValue(true, new string[] { "portlet", "toolstrip", "system", "sizeable" }))
                {
                    createSizeButtonsMin();
                }
            }
            if (cfg.getValue(false, new string[] { "portlet", "toolstrip", "system", "reloadable" }))
            {
                ToolStripButton btn = createButton(3, "reloadPortlet", null);
                BWToolTip.setStripItemTip(btn, "Aktualisiert den Portlet-Inhalt");
                Items.Add(btn);
            }
            // Controls
            if (toolStrip != null)
            {
                // The menu is added only when the node holds at least one perspective; its check
                // attribute makes the entries behave like radio choices.
                if (XMLUtils.trySelectNode(toolStrip, ref displayNode, new string[] { "perspectives" }))
                {
                    XmlNodeList items = XMLUtils.selectNodes(displayNode, new string[] { "perspective" });
                    if (items != null && items.Count > 0)
                    {
                        bool check = XMLUtils.getAttrBool(displayNode, "check", false);
                        ToolStripDropDownButton dbtn = createDropDown(4, items, check);
                        BWToolTip.setStripItemTip(dbtn, "Ändert die Sichtweise auf das Portlet");
                        Items.Add(dbtn);
                    }
                }
                // User items follow a right-aligned separator and are right-aligned themselves,
                // like the system buttons.
                if (XMLUtils.trySelectNode(toolStrip, ref displayNode, new string[] { "user" }))
                {
                    ToolStripSeparator lastSep = new ToolStripSeparator();
                    lastSep.Alignment = ToolStripItemAlignment.Right;
                    Items.Add(lastSep);
                    List<ToolStripItem> itemList = BWToolbar.createItems(displayNode, _frame.portlet.portal._dialog.Session);
                    foreach (ToolStripItem itm in itemList)
                    {
                        itm.Alignment = ToolStripItemAlignment.Right;
                        Items.Add(itm);
                    }
                }
            }
            // The frame refreshes its title on the rebuilt bar only when the portlet has one.
            if (!String.IsNullOrEmpty(_frame.portlet.Title))
            {
                _frame.updateTitle(this);
            }
        }
        #endregion

        #region DnD
        /// <summary>
        /// Swaps the dropped portlet with this frame's portlet: their targets are exchanged, the
        /// dropped one takes this portlet's id, and both lose their control and are added to their
        /// portals again.
        /// </summary>
        private void BWPtlTBar_DragDrop(object sender, DragEventArgs e)
        {
            Object val = e.Data.GetData(typeof(BWPortlet));
            if (val != null)
            {
                BWPortlet p = val as BWPortlet;
                BWPortlet cur = _frame.portlet;
                String oldTarget = cur.Target;
                cur.Target = p.Target;
                p.Target = oldTarget;
                oldTarget = p.Id;
                p.Id = cur.Id;
                p._ctrl = null;
                cur.portal.addPortlet(p, true);
                cur._ctrl = null;
                p.portal.addPortlet(cur, true);
            }
        }
        /// <summary>
        /// Allows a move only for a portlet other than the one shown in this frame.
        /// </summary>
        private void BWPtlTBar_DragEnter(object sender, DragEventArgs e)
        {
            Object val = e.Data.GetData(typeof(BWPortlet));
            if (val != null)
            {
                if (val != _frame.portlet)
                    e.Effect = DragDropEffects.Move;
                else
                    e.Effect = DragDropEffects.None;
            }
        }
        /// <summary>
        /// Any mouse press on the bar starts a drag of this frame's portlet.
        /// </summary>
        private void BWPtlTBar_MouseDown(object sender, MouseEventArgs e)
        {
            DoDragDrop(_frame.portlet, DragDropEffects.Move);
        }
        #endregion
        /// <summary>
        /// Returns true when either value is true.
        /// </summary>
        private bool sysValMatch(Boolean b1, Boolean b2)
        {
            return b1 ? true : b2;
        }
        #region System Buttons
        /// <summary>
        /// Erzeugt einen Button mit Max/Min-Funktion.
        /// </summary>
        private void createSizeButtons()
        {
            // One toggle button: normal maximizes, min or max restores, and every click first
            // posts "maximizePortlet".
            ToolStripButton btn = createButton(1, "maximizePortlet", delegate(Object o, EventArgs e)
            {
                switch (_frame.portlet.VState)
                {
                    case BWPortlet.ViewState.min: _frame.restoreView(); break;
                    case BWPortlet.ViewState.normal: _frame.maximizeView(); break;
                    case BWPortlet.ViewState.max: _frame.restoreView(); break;
                }
            });
            BWToolTip.setStripItemTip(btn, "Maximiert/Restauriert das Portlet");
            Items.Add(btn);
        }
        /// <summary>
        /// Erzeugt einen Button mit Minimier-Funktion.
        /// </summary>
        private void createSizeButtonsMin()
        {
            // Toggles only between normal and minimized; a maximized portlet matches neither case
            // and stays as it is, though the click still posts the command.
            ToolStripButton btn = createButton(2, "minimizePortlet", delegate(Object o, EventArgs e)
            {
                ToolStripItem item = o as ToolStripItem;
                BWPortletDeco pcfg = _frame.portlet.portal.portletDeco;
                switch (_frame.portlet.VState)
                {
                    case BWPortlet.ViewState.min:
                        {
                            _frame.restoreView();
                            BWToolTip.setStripItemTip(item, "Minimiert das Portlet");
                            // The text is also the command posted by btn_Click, which runs before
                            // this handler because it was attached first, so the text set here is
                            // the command of the next click.
                            item.Text = "minimizePortlet";
                            item.Image = pcfg.ISysIcons[2];
                            item.Image.Tag = pcfg.IOverSysIcons[2];

                        }
                        return;
                    case BWPortlet.ViewState.normal:
                        {
                            _frame.minimizeView();
                            BWToolTip.setStripItemTip(item, "Restauriert das Portlet");
                            item.Text = "maximizePortlet";
                            item.Image = pcfg.ISysIcons[1];
                            item.Image.Tag = pcfg.IOverSysIcons[1];
                        }
                        return;
                }

            });
            BWToolTip.setStripItemTip(btn, "Minimiert das Portlet");
            Items.Add(btn);
            // Kept so syncSizeButton can update this button when the view changes by other means.
            _sizeBtn = btn;
            // Aligns icon and command with the current view state, so a portlet that starts
            // minimized shows the restore icon.
            syncSizeButton();
        }
        private ToolStripButton _sizeBtn;
        /// <summary>
        /// The minimize button shows, and sends, what its next click does: restore a minimized
        /// portlet, else minimize it; also when the state changed otherwise (server, maximize of
        /// another portlet, the kept layout).
        /// </summary>
        internal void syncSizeButton()
        {
            // Does nothing when no size button was built or the portlet has no portal.
            if (_sizeBtn == null || _frame.portlet.portal == null) return;
            BWPortletDeco pcfg = _frame.portlet.portal.portletDeco;
            // Index 1 is the icon createSizeButtons uses for maximizing and 2 the minimize icon;
            // the Text set below is the command the next click posts.
            int i = _frame.portlet.VState == BWPortlet.ViewState.min ? 1 : 2;
            BWToolTip.setStripItemTip(_sizeBtn, i == 1 ? "Restauriert das Portlet" : "Minimiert das Portlet");
            _sizeBtn.Text = i == 1 ? "maximizePortlet" : "minimizePortlet";
            _sizeBtn.Image = pcfg.ISysIcons[i];
            _sizeBtn.Image.Tag = pcfg.IOverSysIcons[i];
        }
        /// <summary>
        /// Erzeugt einen Button mit implizitem Min/Max-Funktion.
        /// </summary>
        private void createSizeButtonsMinMax()
        {
            // Two separate buttons: maximize handles min and normal, minimize handles max and
            // normal; other states do nothing locally.
            ToolStripButton[] btn =
            new ToolStripButton[] {  
                
                createButton(1, "maximizePortlet", delegate(Object o, EventArgs e)
                {
                    switch (_frame.portlet.VState)
                    {
                        case BWPortlet.ViewState.min: _frame.restoreView(); break;
                        case BWPortlet.ViewState.normal: _frame.maximizeView(); break;
                   }
                })
                ,
                createButton(2, "minimizePortlet", delegate(Object o, EventArgs e)
                {  
                    switch (_frame.portlet.VState)
                    {
                        case BWPortlet.ViewState.max: _frame.restoreView(); break;
                        case BWPortlet.ViewState.normal: _frame.minimizeView(); break;
                    }
                })
             
            };
            BWToolTip.setStripItemTip(btn[0], "Maximiert das Portlet");
            BWToolTip.setStripItemTip(btn[1], "Minimiert das Portlet");
            Items.AddRange(btn);
        }
        #endregion
        #region DropDown
        /// <summary>
        /// Uses the decoration's system icon sysId for the button and the matching hover image as
        /// its Tag.
        /// </summary>
        public ToolStripDropDownButton createDropDown(int sysId, XmlNodeList items, bool check)
        {
            BWPortletDeco cfg = _frame.portlet.portal.portletDeco;
            ToolStripDropDownButton item = createDropDown(cfg.ISysIcons[sysId], items, check);
            item.Image.Tag = cfg.IOverSysIcons[sysId];
            return item;
        }
        /// <summary>
        /// Builds a right-aligned, image-only drop-down with one menu entry per XML node, named by
        /// the node's id attribute or else its text. With check on, the last node marked selected
        /// starts checked; without it, no entry is checked.
        /// </summary>
        public ToolStripDropDownButton createDropDown(Image img, XmlNodeList items, bool check)
        {
            ToolStripDropDownButton item = new ToolStripDropDownButton(img != null ? img : BWImageMap.UnknownImage);
            item.DisplayStyle = ToolStripItemDisplayStyle.Image;
            item.ImageScaling = ToolStripItemImageScaling.None;
            item.Alignment = ToolStripItemAlignment.Right;
            item.Margin = Padding.Empty;
            item.Padding = Padding.Empty;
            ToolStripDropDownMenu menu = new ToolStripDropDownMenu();
            menu.ShowImageMargin = false;
            menu.ShowCheckMargin = check;
            ToolStripMenuItem checkedItem = null;
            foreach (XmlNode node in items)
            {
                ToolStripMenuItem citem = new ToolStripMenuItem(node.InnerText.Trim());
                citem.DisplayStyle = ToolStripItemDisplayStyle.Text;
                citem.Margin = Padding.Empty;
                citem.Padding = Padding.Empty;
                citem.CheckOnClick = check;
                citem.Name = XMLUtils.getAttrVal(node, "id", citem.Text);
                citem.Tag = _frame.portlet;

                if (XMLUtils.getAttrBool(node, "selected", false)) checkedItem = citem;

                menu.Items.Add(citem);
            }
            if (check && checkedItem != null) checkedItem.Checked = true;

            menu.ItemClicked +=new ToolStripItemClickedEventHandler(menu_ItemClicked);
            item.DropDown = menu;
            return item;
        }

        /// <summary>
        /// In check mode the other entries are unchecked, so at most the clicked one (already
        /// toggled by CheckOnClick) stays checked, and the menu closes. Every click posts
        /// switchPerspective with the portlet's id and the entry's Name.
        /// </summary>
        void menu_ItemClicked(object sender,ToolStripItemClickedEventArgs e)
        {
            ToolStripDropDownMenu menu = sender as ToolStripDropDownMenu;
            if (menu != null && menu.ShowCheckMargin)
            {
                foreach (ToolStripMenuItem item in menu.Items)
                {
                    if (item != e.ClickedItem) item.Checked = false;
                }
                menu.Close();
            }
            BWPortlet cur = e.ClickedItem.Tag as BWPortlet;
            BWCmdQueue.post(cur.Session, BWCmdEntry.createUserCmd(cur, "switchPerspective", new Object[] { cur.Id, e.ClickedItem.Name }));
        }
        #endregion
        #region Button
        /// <summary>
        /// Takes system icon sysId and its hover image from the decoration; if either lookup
        /// throws, the error is logged and both fall back to UnknownImage.
        /// </summary>
        public ToolStripButton createButton(int sysId, String cmd, System.EventHandler handler)
        {
            BWPortletDeco cfg = _frame.portlet.portal.portletDeco;
            Image img, iover;
            try
            {
                img = cfg.ISysIcons[sysId];
                iover = cfg.IOverSysIcons[sysId];
            }
            catch (Exception ex)
            {
                BWLog.error("Invalid Portlet Image Resources", ex);
                img = iover = BWImageMap.UnknownImage;
            }
            ToolStripButton item = createButton(img, cmd, handler);
            // The renderer draws this Tag image while the item is selected.
            item.Image.Tag = iover;
            return item;
        }
        public ToolStripButton createButton(Image img, String cmd, System.EventHandler handler)
        {
            ToolStripButton item = new ToolStripButton(img != null ? img : BWImageMap.UnknownImage);
            item.DisplayStyle = ToolStripItemDisplayStyle.Image;
            item.ImageScaling = ToolStripItemImageScaling.None;
            item.Alignment = ToolStripItemAlignment.Right;
            item.Margin = Padding.Empty;
            item.Padding = Padding.Empty;
            // Text holds the command, not a visible label: the display style is image only, and
            // btn_Click posts it. Without a command the button only runs the handler.
            if (cmd != null)
            {
                item.Tag = _frame.portlet;
                item.Text = cmd;
                item.Click += new EventHandler(btn_Click);
            }
            // Attached after btn_Click, so the handler runs once the command has been posted.
            if (handler != null) item.Click += handler;
            return item;
        }
        /// <summary>
        /// Posts the item's current Text as a user command for the portlet in its Tag, with the
        /// portlet id as the only argument.
        /// </summary>
        private void btn_Click(object sender, System.EventArgs e)
        {
            ToolStripItem it = sender as ToolStripItem;
            BWPortlet src = it.Tag as BWPortlet;
            String cmd = it.Text;

            BWCmdQueue.post(src.Session, BWCmdEntry.createUserCmd(src, cmd, new Object[] { src.Id }));
        }
        #endregion
    }
}
