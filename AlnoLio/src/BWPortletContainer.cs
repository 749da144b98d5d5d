/*
 * Builds and maintains one split node of a portal layout tree read from XML: each container owns a
 * WinForms SplitContainer and up to two child panes, which may themselves be containers. create
 * makes the SplitContainer and attaches it either to the parent control or, through the parent's
 * Tag, to the panel that the parent container hands out in register. It then creates the children
 * inside it. Panes are matched to panels by the _pUsed counter: the first becomes Panel1, the
 * second Panel2, and each one's dx or dy string sets the splitter position through querySize and
 * updateSplitterDist. A position that cannot be applied yet marks the container dirty, and
 * restoreLayout later replays the same counting sequence; splitter moves made by the user are
 * written back into the pane sizes by keepSplit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
    /// <summary>
    /// Serialized as the "portletcontainer" element; child elements go into panes, and PVTypeArray
    /// records which element name each entry came from.
    /// </summary>
    [XmlTypeAttribute(Namespace = BWXmlNamespace.EXTENDED_HTML, TypeName = "portletcontainer")]
    public class BWPortletContainer : BWPortletPane
    {
      
        /// <summary>
        /// Created only for vertical splits while the config's slide setting is on, and disposed
        /// again by onConfigChanged when that setting is off.
        /// </summary>
        private BWSplitController _splitController;

        /// <summary>
        /// Definiert, ob das zugehoerige SplitContainer-Control einen fixierten Splitter besitzen soll
        /// </summary>
        [XmlAttribute("fixed", DataType = "boolean")]
        [System.ComponentModel.DefaultValue(false)]
        public bool _fixed = false;
        /// <summary>
        /// Definiert, ob die zugehoerige SplitContainer-Control einen statischen Splitter besitzen soll
        /// </summary>
        [XmlAttribute("static", DataType = "int")]
        [System.ComponentModel.DefaultValue(0)]
        public int _static = 0;
        /// <summary>
        /// Splitterhoehe/bzw.-breite
        /// </summary>
        [XmlAttribute("splitwidth", DataType = "int")]
        [System.ComponentModel.DefaultValue(0)]
        public int _splitWidth = 0;

        /// <summary>
        /// Read in create: "H" gives a horizontal splitter with the panels stacked, "N" forces a
        /// fixed 1-pixel splitter, and any other value gives a vertical one.
        /// </summary>
        [XmlAttribute("split")]
        public string _split;

        /// <summary>
        /// Color text parsed by BWColorConverter on every paint; when set, it replaces the
        /// decoration's splitter brush.
        /// </summary>
        [XmlAttribute("splitcolor")]
        public string _splitColor;

        public enum PVTypes { portletcontainer, portletpane }
        [XmlIgnore]
        public PVTypes[] PVTypeArray;

        /// <summary>
        /// Only two entries fit one split: register reports a fatal error for a third pane.
        /// </summary>
        [XmlChoiceIdentifier("PVTypeArray")]
        [XmlElement("portletcontainer", typeof(BWPortletContainer))]
        [XmlElement("portletpane", typeof(BWPortletPane))]
        public BWPortletPane[] panes;

        private BWPortletDeco _portletDeco;
        /// <summary>
        /// Number of panes that have registered or reported since create or the last dirty restore;
        /// 0 selects Panel1, 1 selects Panel2.
        /// </summary>
        private int _pUsed = 0;
        /// <summary>
        /// Set when a pane size could not be applied (bad position, minimized form, rejected
        /// minimum), so a later restoreLayout has to place the splitter again.
        /// </summary>
        private bool _isLayoutDirty = false;

        public bool IsLayoutDirty
        {
            // Assigning any value, even false, marks every nested container dirty, so a following
            // restoreLayout walks down the whole subtree.
            set
            {
                _isLayoutDirty = value;
                if(panes != null) 
                {
                    foreach (BWPortletPane p in panes)
                    {
                        if ( p is BWPortletContainer ) ((BWPortletContainer)p).IsLayoutDirty = true;
                    }
                }
            }
            get
            {
                return _isLayoutDirty;
            }
        }

        public override void restoreLayout(BWPortal rc, Control parent)
        {
            if (!_isLayoutDirty)
            {
                // A clean container still reports to its parent so the parent's pane counter
                // stays in step.
                if (parent is SplitContainer)
                {
                    BWPortletContainer ppc = (BWPortletContainer)parent.Tag;
                    if (ppc != null) ppc.restoreLayout(this);
                }
                return;
            }

            // Resetting the counter lets the children's reports below map onto Panel1 and then
            // Panel2 again.
            _pUsed = 0;

            // A nested container gets its size from the parent's splitter; the root one is fitted
            // to the parent's client area.
            if (parent is SplitContainer)
            {
                BWPortletContainer pc = (BWPortletContainer)parent.Tag;
                if (pc != null) pc.restoreLayout(this);
            }
            else
            {
                sc.Size = parent.ClientSize;
            }

            // Children restore into this SplitContainer; nested containers among them report back
            // through restoreLayout(BWPortletPane) in child order.
            foreach (BWPortletPane p in panes)
            {
                p.restoreLayout(rc, _ctrl);
            }
        }

        /// <summary>
        /// Replays register's splitter placement without touching panels or minimum sizes: the
        /// first report sizes Panel1, the second only acts when Panel2 is the fixed panel, and
        /// later reports just advance the counter.
        /// </summary>
        public void restoreLayout(BWPortletPane p)
        {
            if (_pUsed == 0)//eq Panel1
            {
                updateSplitterDist(p, 0);
            }
            else if (_pUsed == 1)//eq Panel2
            {
                if(sc.FixedPanel == FixedPanel.Panel2) updateSplitterDist(p, 1);    
            }
            ++_pUsed;
        }

        /// <summary>
        /// Reapplies decoration settings to an existing SplitContainer and does nothing before
        /// create has run; an explicit splitwidth is kept, and values already set on the slide
        /// controller serve as defaults for the config lookup.
        /// </summary>
        public void onConfigChanged(BWPortletDeco pd)
        {
            _portletDeco = pd;
            if (sc != null)
            {
                if (_splitWidth == 0) sc.SplitterWidth = pd.DEF_SPLITTER_WIDTH;//portlet splitbar width
                if (_portletDeco._config != null)
                {
                    if (_portletDeco._config.getValue<bool>(false,
                                    new string[] { "portal", "splitbar", "controller", "slide" }))
                    {
                        if (_splitController == null && sc.Orientation == Orientation.Vertical)//only used with vertical splitter
                        {
                            _splitController = new BWSplitController(sc);
                            _splitController.LabelShow = _portletDeco._config.getValue(_splitController.LabelShow,
                                new string[] { "portal", "splitbar", "controller", "show" });
                            _splitController.LabelHide = _portletDeco._config.getValue(_splitController.LabelHide,
                                new string[] { "portal", "splitbar", "controller", "hide" });
                        _splitController.SlideInterval = _portletDeco._config.getValue<int>(_splitController.SlideInterval,
                                new string[] { "portal", "splitbar", "controller", "interval" });
                        _splitController.SlideStep = _portletDeco._config.getValue<int>(_splitController.SlideStep,
                                new string[] { "portal", "splitbar", "controller", "step" });
                    _splitController.ActionHeight = _portletDeco._config.getValue<int>(_splitController.ActionHeight,
                                    new string[] { "portal", "splitbar", "controller", "actionHeight" });
                            _splitController.ActionHeight = _portletDeco._config.getValue<int>(_splitController.ActionHeight,
                                    new string[] { "portal", "splitbar", "controller", "actionHeight" });
                        }
                    }
                    else
                    {
                        // Turning the slide setting off removes an existing controller.
                        if (_splitController != null)
                        {
                            _splitController.Dispose();
                            _splitController = null;
                        }
                    }
                    
                }
            }
        }
        private SplitContainer sc;
        /// <summary>
        /// _ctrl.Tag has to be set before the children are created, because nested containers find
        /// this container through their parent's Tag and call register on it.
        /// </summary>
        public override Control create(BWPortal rc, Control parent)
        {
            sc = new SplitContainer();
            sc.Dock = DockStyle.Fill;
            sc.Paint +=new PaintEventHandler(sc_Paint);
            // Only a move of the user's (Moving comes first) changes the pane's size, which the
            // portal keeps; set positions move the splitter too.
            bool userMove = false;
            sc.SplitterMoving += (o, e) => userMove = true;
            sc.SplitterMoved += (o, e) =>
            {
                if (!userMove) return;
                userMove = false;
                keepSplit();
                rc.invalidateLayout();
                rc.storeLayout();
            };
            sc.Orientation = _split.Equals("H") ? Orientation.Horizontal : Orientation.Vertical;
            _ctrl = sc;
            _ctrl.Tag = this;
            sc.BorderStyle = BorderStyle.None;
            if (_split.Equals("N"))
            {
                _fixed = true;
                sc.SplitterWidth = 1;
            }
            else
            {
                // A splitwidth of 0 or less falls back to the decoration's default width.
                sc.SplitterWidth = _splitWidth > 0 ? _splitWidth : rc.portletDeco.DEF_SPLITTER_WIDTH;
            }
            // Minimums start at 0; register applies each pane's own minimum when that pane is
            // attached.
            sc.Panel1MinSize = 0;
            sc.Panel2MinSize = 0;
            // Inside a parent container, this one goes into whichever panel the parent hands out
            // next.
            if (parent is SplitContainer)
            {
                BWPortletContainer parentContainer = (BWPortletContainer)parent.Tag;
                Control panel = parentContainer.register(this);
                panel.Controls.Add(sc);
            }
            else
            {
                sc.Size = parent.ClientSize;
                parent.Controls.Add(sc);
            }
            _portletDeco = rc.portletDeco;
            // A solid background becomes the BackColor; any other brush leaves the control
            // transparent and is filled in by sc_Paint.
            if (_portletDeco.DEF_PORTAL_BACKGROUND != null)
            {
                if (_portletDeco.DEF_PORTAL_BACKGROUND is SolidBrush)
                {
                    sc.BackColor = ((SolidBrush)_portletDeco.DEF_PORTAL_BACKGROUND).Color;
                }
                else
                {
                    sc.BackColor = Color.Transparent;
                }
            }
            foreach (BWPortletPane p in panes)
            {
                p.create(rc, _ctrl);
            }
            // Applied after the children, so a static value overrides the FixedPanel that
            // querySize chose while they registered; for example, static 2 fixes Panel2 and
            // shrinks the splitter to 1 pixel.
            sc.IsSplitterFixed = _fixed;
            if (_static > 0)
            {
                sc.IsSplitterFixed = true;
                sc.SplitterWidth = 1;
                sc.FixedPanel = _static == 1 ? FixedPanel.Panel1 : FixedPanel.Panel2;
            }
            else if ( _portletDeco._config != null )
            {
                // German default labels apply when the config has no show or hide entry; unlike
                // onConfigChanged, interval, step and action height keep the controller's own
                // values here.
                if (_portletDeco._config.getValue<bool>(false,
                new string[] { "portal", "splitbar", "controller", "slide" }))
                {
                    if (_splitController == null && sc.Orientation == Orientation.Vertical)//only used with vertical splitter
                    {
                        _splitController = new BWSplitController(sc);
                        _splitController.LabelShow = _portletDeco._config.getValue("Öffnen",
                            new string[] { "portal", "splitbar", "controller", "show" });
                        _splitController.LabelHide = _portletDeco._config.getValue("Schließen",
                            new string[] { "portal", "splitbar", "controller", "hide" });
                    }
                }
            }
            return _ctrl;
        }

        /// <summary>
        /// Paints the splitter bar on every repaint; with no split color, a non-solid portal
        /// background is first laid over the whole client area so the transparent control shows it.
        /// </summary>
        private void sc_Paint(object sender, PaintEventArgs e)
        {
            if (_splitColor != null)
            {
                SolidBrush brush = new SolidBrush((Color)BWColorConverter.Default.ConvertFromString(_splitColor));
                e.Graphics.FillRectangle(
                brush,
                sc.SplitterRectangle
                );
            }
            else
            {
                if (_portletDeco.DEF_PORTAL_BACKGROUND != null && !(_portletDeco.DEF_PORTAL_BACKGROUND is SolidBrush)) e.Graphics.FillRectangle(_portletDeco.DEF_PORTAL_BACKGROUND, sc.ClientRectangle);
                e.Graphics.FillRectangle(_portletDeco.DEF_SPLITTER_BRUSH, sc.SplitterRectangle);
            }
        }

        /// <summary>
        /// Turns a pane size string into pixels in nVal and picks the panel that keeps its size on
        /// resize. Plain numbers and "px" values are scaled by LayoutScale and fix panel fp, so
        /// "120" at scale 1.25 gives 150. A value like "30%" of refSize 800 gives 240 and fixes no
        /// panel. Anything else returns false and sets no position; a trailing "*" makes Panel2 the
        /// fixed one.
        /// </summary>
        private bool querySize(String val, int refSize, ref int nVal, FixedPanel fp)
        {
            if (Int32.TryParse(val, out nVal))
            {
                nVal = (int)(BWSubsys.LayoutScale * nVal);
                sc.FixedPanel = fp;
                return true;
            }
            else if (val.EndsWith("px"))
            {
                nVal = Int32.Parse(val.Substring(0, val.Length - 2));
                nVal = (int)(BWSubsys.LayoutScale * nVal);
                sc.FixedPanel = fp;
                return true;
            }
            else if (val.EndsWith("%"))
            {
                sc.FixedPanel = FixedPanel.None;
                nVal = Int32.Parse(val.Substring(0, val.Length - 1));
                // Integer arithmetic truncates: 33% of 500 gives 165.
                nVal = refSize * nVal / 100;
                return true;
            }
            else
            {
                if (val.EndsWith("*"))//Close Pane panned behind *
                {
                    sc.FixedPanel = FixedPanel.Panel2;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true when a splitter position cannot be applied now: it is negative, it leaves
        /// less than the splitter width plus Panel2's minimum at the far end, sc is missing, or the
        /// form is minimized. Example: max 500, splitter 4 and Panel2 minimum 100 accept positions
        /// up to 396.
        /// </summary>
        private bool checkLayoutDirty(int val, int max)
        {
            if (val < 0)//negative position
            {
                return true;
            }
            else if (val > max || (sc != null && val > max - sc.SplitterWidth - sc.Panel2MinSize))//positio greater than max
            {
                return true;
            }
            else if (sc == null || (sc != null && sc.ParentForm != null && sc.ParentForm.WindowState == FormWindowState.Minimized))
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Aktualisiert/setzt die Position des Container-Splitters in Abhaengigkeit von der Pane-Groesse
        /// </summary>
        /// <param name="p">das Pane/Portletcontainer in dessen Groesse der zugewiesene Splitter gesetzt wird</param>
        /// <param name="idx">0->oben/links 1->unten/rechts</param>
        private void updateSplitterDist(BWPortletPane p, int idx)
        {
            // With idx 1 the size is measured from the far edge: a second pane of 200 in a width
            // of 800 puts the splitter at 600.
            FixedPanel fp = idx == 0 ? FixedPanel.Panel1 : FixedPanel.Panel2;
            int subSize = 0;
            switch (sc.Orientation)
            {
                case Orientation.Horizontal: // top-buttom
                    if (querySize(p.dy, sc.Height, ref subSize, fp))
                    {
                        int yp = idx == 0 ? subSize : sc.Height - subSize;
                        Console.WriteLine("horz: " + yp + " " + sc.Height);
                        // A rejected position leaves the splitter where it was and keeps the
                        // container dirty for a later restoreLayout.
                        if (!checkLayoutDirty(yp, sc.Height))
                        {
                            sc.SplitterDistance = yp;
                            _isLayoutDirty = false;
                        }
                        else
                        {
                            _isLayoutDirty = true;
                        }
                    }
                    break;
                case Orientation.Vertical: // left-right
                    if (querySize(p.dx, sc.Width, ref subSize, fp))
                    {
                        int xp = idx == 0 ? subSize : sc.Width - subSize;
                        // Same check as the horizontal case, against the width.
                        if (!checkLayoutDirty(xp, sc.Width))
                        {
                            sc.SplitterDistance = xp;
                            _isLayoutDirty = false;
                        }
                        else
                        {
                            _isLayoutDirty = true;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes the splitter position into the size of the pane that decides it (the fixed second
        /// one, else the first), in the unit that the pane's size had.
        /// </summary>
        private void keepSplit()
        {
            if (panes == null || panes.Length < 2) return;
            bool second = sc.FixedPanel == FixedPanel.Panel2;
            bool horz = sc.Orientation == Orientation.Horizontal;
            BWPortletPane p = panes[second ? 1 : 0];
            int total = horz ? sc.Height : sc.Width;
            // For a fixed Panel2 the pane's size is what lies beyond the splitter: a total of 800
            // and a distance of 600 give 200.
            int px = second ? total - sc.SplitterDistance : sc.SplitterDistance;
            string old = horz ? p.dy : p.dx;
            string val;
            // The old unit is kept: with "25%", 200 of 800 is stored as "25%"; otherwise the
            // pixels are divided by LayoutScale so that querySize scales them back, and "px" is
            // appended only if it was there before.
            if (old != null && old.EndsWith("%")) val = (px * 100 / total) + "%";
            else val = (int)(px / BWSubsys.LayoutScale) + (old != null && old.EndsWith("px") ? "px" : "");
            if (horz) p.dy = val; else p.dx = val;
        }

        /// <summary>
        /// Hands a registering child the next free panel, applies the child's minimum size and, for
        /// Panel1 or a fixed Panel2, its splitter position.
        /// </summary>
        public Control register(BWPortletPane p)
        {
            Control panel = null;
            if (_pUsed == 0)
            {
                panel = sc.Panel1;
                // A minimum that the SplitContainer refuses marks the container dirty instead of
                // aborting create.
                try
                {
                    sc.Panel1MinSize = p.min;
                }
                catch (Exception)
                {
                    _isLayoutDirty = true;
                }
                updateSplitterDist(p, 0);//eq Panel1
            }
            else if (_pUsed == 1)
            {
                panel = sc.Panel2;
                try
                {
                    sc.Panel2MinSize = p.min;
                }
                catch (Exception)
                {
                    _isLayoutDirty = true;
                }
                // The second pane moves the splitter only when Panel2 is fixed, for example after
                // a first pane of "*"; otherwise the first pane's size already decided the
                // position.
                if (sc.FixedPanel == FixedPanel.Panel2) updateSplitterDist(p, 1);//eq Panel2
            }
            else
            {
                // A third pane is reported as a fatal error that includes this container's id.
                BWSysUtils.fatalError("PortletContainer has more that 2 panes: " + id);
            }
            ++_pUsed;
            return panel;
        }
    }
}
