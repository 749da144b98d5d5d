/*
 * Drives a label control that can show links and bind to another control. Content becomes the
 * label text; inline link elements become clickable ranges whose data is parsed as a method and
 * run on this label. With a "for" target, addInternalHandlers resolves the target control.
 * Clicking the label then focuses it, the label repaints on its focus changes, and the label's
 * Visible and Enabled follow it. When the target has a help id and the label no links, the whole
 * text becomes a help link. Each handler is kept in a field so repeated add calls subscribe once
 * and removeInternalHandlers can detach the same delegate.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace AlnoLio
{
    public class BWLabel : BWValCtrl
    {
        private PaintEventHandler _paintHandler = null;
        private EventHandler _fgHandler = null, _flHandler = null, _fcHandler = null;
        private object _visHandler = null, _disHandler = null;
        private LinkLabelLinkClickedEventHandler _linkHandler = null;

        private LinkBehavior _behavior = LinkBehavior.HoverUnderline;
        private ContentAlignment _align = DEFAULT_ALIGN;
        private bool _autoEllipsis = false;
        /// <summary>
        /// Starts as TopLeft; the static constructor may replace it, and it runs before any
        /// instance takes its initial _align.
        /// </summary>
        private static ContentAlignment DEFAULT_ALIGN = ContentAlignment.TopLeft;

        /// <summary>
        /// Styled link colour kept while the help link shows the text colour, so hovering can
        /// restore it.
        /// </summary>
        private Color _hlpLinkColor;

        [XmlText]
        public string text;
        private string _target;
        private Control _ctrlTarget;

        static BWLabel()
        {
            XmlNode n = null;

            if (XMLUtils.trySelectNode(BWSubsys.Default.DocElement, ref n, "wdginit", "label", "align"))
            {
                // A configured value that does not parse falls back to MiddleLeft, not to the
                // initial TopLeft.
                DEFAULT_ALIGN = BWSysUtils.parseEnum<ContentAlignment>(n.InnerText.Trim(), ContentAlignment.MiddleLeft);
            }
        }

        public BWLabel():base() {}

        [XmlIgnore]
        [Browsable(false)]
        protected override BorderStyle DefaultBorderStyle { get { return BorderStyle.None; } }

        [XmlAttribute("behavior")]
        public string Behavior { get => _behavior != LinkBehavior.HoverUnderline ? _behavior.ToString() : null;
            set
            {
                _behavior = BWSysUtils.parseEnum<LinkBehavior>(value, LinkBehavior.HoverUnderline);
                if (_ctrl != null)
                    ((LinkLabel)_ctrl).LinkBehavior = _behavior;
            }
        }

        [System.ComponentModel.Description("label alignment")]
        [System.ComponentModel.DisplayName("Align")]
        [System.ComponentModel.Category("Specific")]
        [PropertyOrder(0)]
        [TypeConverter(typeof(AlignmentConverter))]
        [XmlAttribute("align")]
        public string Align
        {
            get { return _align.ToString(); }
            set {
                // Text that does not parse falls back to the configured default alignment.
                _align = BWSysUtils.parseEnum<ContentAlignment>(value, DEFAULT_ALIGN);
                if(_ctrl != null)
                    ((Label)_ctrl).TextAlign = _align;
            }
        }

        [System.ComponentModel.Description("label ellipsis")]
        [System.ComponentModel.DisplayName("AutoEllipsis")]
        [System.ComponentModel.Category("Specific")]
        [PropertyOrder(1)]
        [XmlAttribute("ellipsis", DataType = "boolean")]
        [DefaultValue(false)]
        public bool AutoEllipsis
        {
            get { return _autoEllipsis; }
            set {
                _autoEllipsis = value;
                if (_ctrl != null)
                    getCtrl().AutoEllipsis = _autoEllipsis;
            }
        }

        [System.ComponentModel.Description("focus binding target")]
        [System.ComponentModel.DisplayName("Target")]
        [System.ComponentModel.Category("Specific")]
        [PropertyOrder(1)]
        [TypeConverter(typeof(TargetConverter))]
        [XmlAttribute("for")]
        public string Target
        {
            get { return _target; }
            // Only stored here; the control it names is resolved in addInternalHandlers.
            set
            {
                _target = value;
            }
        }

        [XmlIgnore]
        public string Text
        {
            set
            {
                // Existing links are cleared first because their character ranges refer to the old
                // text.
                if (_ctrl != null)
                {
                    BWLabelCtrl lx = getCtrl();
                    lx.clearLinks();
                    lx.Text = value;
                }
            }
        }

        public override Type getCtrlType(ClientMode mode)
        {
            return typeof(BWLabelCtrl);
        }
        
        public override bool isTabbable()
        {
            return false;
        }

        private BWLabelCtrl getCtrl()
        {
            return _ctrl as BWLabelCtrl;
        }

        /// <summary>
        /// Content is preloaded only when no "for" target is set.
        /// </summary>
        protected override bool preloadContent()
        {
            return _target == null;
        }


        public override void preInitialize(CreateContext ctx, Control c)
        {
            base.preInitialize(ctx, c);
            getCtrl().LinkBehavior = _behavior;
        }

        public override void postInitialize(CreateContext ctx)
        {
            base.postInitialize(ctx);
            applyLinkColors();
        }

        public override void onStyleChange(BWStyle style)
        {
            base.onStyleChange(style);
            applyLinkColors();
        }

        /// <summary>
        /// Each of the three colours takes the style attribute when present and otherwise keeps the
        /// control's current colour; does nothing without a style or a control.
        /// </summary>
        private void applyLinkColors()
        {
            if (_style != null)
            {
                BWLabelCtrl lx = getCtrl();
                if (lx != null)
                {
                    lx.LinkColor = BWStyleAttr.valueOf(_style.getAttribute("linkcolor"), lx.LinkColor);
                    lx.ActiveLinkColor = BWStyleAttr.valueOf(_style.getAttribute("alinkcolor"), lx.ActiveLinkColor);
                    lx.VisitedLinkColor = BWStyleAttr.valueOf(_style.getAttribute("vlinkcolor"), lx.VisitedLinkColor);
                    _hlpLinkColor = lx.LinkColor;
                }
            }
        }


        private Control getTargetCtrl()
        {
            if (_target != null)
            {
                return BWSysUtils.getRelativeControl(_ctrl, _target);
            }
            return null;
        }

        protected override void addInternalHandlers()
        {
            // Each subscription is guarded by its field being null, so calling this again does not
            // attach a handler twice.
            if (_linkHandler == null)
            {
                _linkHandler = new LinkLabelLinkClickedEventHandler(ll_LinkClicked);
                getCtrl().LinkClicked += _linkHandler;
            }
            if (_paintHandler == null)
            {
                _paintHandler = new PaintEventHandler(cc_Paint);
                getCtrl().Paint += _paintHandler;
            }

            
            if (_target != null)
            {
                
                // The target is looked up relative to this control when handlers are added, so it
                // must exist by then; if it is not found, no target behaviour is set up.
                Control fc = getTargetCtrl();
                if (fc != null)
                {
                    _ctrlTarget = fc;
                    if (_fgHandler == null)
                    {
                        _fgHandler = (o, e) => {
                            if (_ctrl != null)
                                _ctrl.Invalidate();
                        };
                        fc.GotFocus += _fgHandler;
                    }
                    if (_flHandler == null)
                    {
                        _flHandler = (o, e) => {
                            if (_ctrl != null)
                                _ctrl.Invalidate();
                        };
                        fc.LostFocus += _flHandler;
                    }

                    if (_fcHandler == null)
                    {
                        _fcHandler = (o, e) =>
                        {
                            fc.Focus();
                        };
                        // Clicking the label moves focus to the target control.
                        _ctrl.Click += _fcHandler;
                    }

                    BWSysUtils.bindProperty(ref _visHandler, _ctrl, "Visible", fc);
                    BWSysUtils.bindProperty(ref _disHandler, _ctrl, "Enabled", fc);


                    if (fc.Tag is BWCtrl)
                    {
                        BWCtrl bw = fc.Tag as BWCtrl;
                        
                        BWLabelCtrl ll = getCtrl();
                        if (ll.Links.Count == 0 && !String.IsNullOrEmpty(bw.HelpId))
                        {
                            ll.LinkBehavior = LinkBehavior.HoverUnderline;
                            _hlpLinkColor = ll.LinkColor;
                            ll.LinkColor = ll.ForeColor;
                            ll.MouseEnter += (o, e) => {
                                ll.LinkColor = _hlpLinkColor;
                            };
                            ll.MouseLeave += (o, e) => {
                                ll.LinkColor = ll.ForeColor;
                            };
                            ll.Links.Add(0, Value.Length, "help://" + bw.HelpId);
                            // The label takes a tab stop only when it has a tab index of zero or
                            // more.
                            ll.TabStop = _tabindex > -1;
                        }
                    }

                }
            }
            base.addInternalHandlers();
        }

        protected override void removeInternalHandlers()
        {
            if (_linkHandler != null)
            {
                getCtrl().LinkClicked -= _linkHandler;
                _linkHandler = null;
            }
            if (_paintHandler != null)
            {
                getCtrl().Paint -= _paintHandler;
                _paintHandler = null;
            }

            // Undoes addInternalHandlers with the stored delegates; the click handler sits on the
            // label, so it is removed even when the target was never resolved.
            if (_target != null)
            {
                if (_ctrlTarget != null)
                {
                    if (_fgHandler != null)
                    {
                        _ctrlTarget.GotFocus -= _fgHandler;
                        _fgHandler = null;
                    }
                    if (_flHandler != null)
                    {
                        _ctrlTarget.LostFocus -= _flHandler;
                        _flHandler = null;
                    }
                    BWSysUtils.unbindProperty(ref _visHandler, _ctrl, "Visible", _ctrlTarget);
                    BWSysUtils.unbindProperty(ref _disHandler, _ctrl, "Enabled", _ctrlTarget);
                }

                if (_fcHandler != null)
                {
                    _ctrl.Click -= _fcHandler;
                    _fcHandler = null;
                }
                    


            }
            base.removeInternalHandlers();
        }

        public override void setRawContent(XmlNode nCont)
        {
            simpleParseData(nCont);
            // With a target and an auto-size mode, new text can change the label's size, so the
            // layout is reflowed.
            if (_target != null && _layout.ASMode != BWLayout.ASizeMode.none)
                reflowLayout();
        }

        public override void initElement(Control c)
        {
            // Links are cleared before the base initialisation and again before text is set, so
            // old ranges never index into new text.
            BWLabelCtrl lx = c as BWLabelCtrl; lx.clearLinks();
            base.initElement(c);
            if (text != null)
            {
                lx.clearLinks();
                _ctrl.Text = XMLUtils.normalizeXMLText(text);
            }
            lx.AutoEllipsis = _autoEllipsis;
            // Mnemonics are off, so "&" shows literally instead of marking an access key.
            lx.UseMnemonic = false;

            string v;
            StyleUtils.tryGetValue(_style, "align", out v);
            // A style "align" value wins; otherwise the current alignment is applied again so the
            // control gets it.
            Align = v != null ? v : _align.ToString();
        }

        private void ll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (e.Link.LinkData != null)
            {
                string data = e.Link.LinkData.ToString();
                // Data in braces has its first and last characters removed: "{cmd}" becomes "cmd"
                // before parsing.
                if (data.StartsWith("{"))
                    data = data.Substring(1, data.Length - 2);
                BWMethod md = BWMethod.parse(data, this, _ctrl);
                processMethod(md);
            }
        }

        public override bool adjustSize(ref Rectangle r)
        {
            // When only the width is known, the text is measured wrapped at that width, and the
            // height becomes the measured height, truncated, plus the vertical border inset: a
            // measured 31.6 gives 31 plus the inset. The result is true in both branches.
            if (r.Height <= 0 && r.Width > 0)
            {
                Graphics g = _ctrl.CreateGraphics();
                SizeF s = g.MeasureString(_ctrl.Text, _ctrl.Font, r.Width);
                g.Dispose();
                r.Height = (int)s.Height + BorderInset.Vertical;
                return true;
            }
            return true;
        }

        public override Size getPreferredSize(Size ps)
        {
            if(_ctrl != null && _layout != null)
            {
                Size ms = BWRenderUtils.measureDisplayStringSize(_ctrl, ps);
                // Only the dimensions selected by the auto-size mode flags are replaced by the
                // measured text size plus border insets.
                if ((_layout.ASMode & BWLayout.ASizeMode.height) > 0)
                    ps.Height = ms.Height + BorderInset.Vertical;
                if ((_layout.ASMode & BWLayout.ASizeMode.width) > 0)
                    ps.Width = ms.Width + BorderInset.Horizontal;
            }
            return ps;
        }

        /// <summary>
        /// Without a link child the trimmed inner text is used as is. With link children the node
        /// is read in order, text pieces are joined with single spaces, and each link starts at the
        /// builder's current length. If the builder holds "Click " (6 characters) and the link text
        /// is "here", the link range is start 6, length 4, with the "cmd" attribute as its data.
        /// Links are added only after the text is set, so their ranges match it.
        /// </summary>
        private void simpleParseData(XmlNode n)
        {
            string colLink = "link";
            string colCmd = "cmd";
            BWLabelCtrl lx = getCtrl();
            lx.clearLinks();

            List<LinkLabel.Link> ll = new List<LinkLabel.Link>();
            XmlNode nx = XMLUtils.selectNode(n, colLink);
            if (nx != null)
            {
                StringBuilder sb = new StringBuilder();

                XmlNodeReader xnr = new XmlNodeReader(n);
                while (xnr.Read())
                {

                    string s = XMLUtils.renormalizeXMLText(xnr.ReadString());

                    if (sb.Length > 0)
                        sb.Append(' ');
                    sb.Append(s);

                    if (xnr.IsStartElement())
                    {
                        if (sb.Length > 0)
                            sb.Append(' ');

                        if (xnr.LocalName.Equals(colLink))
                        {
                            string cmdAttr = xnr.GetAttribute(colCmd);
                            s = XMLUtils.renormalizeXMLText(xnr.ReadString());
                            LinkLabel.Link link = new LinkLabel.Link(sb.Length, s.Length, cmdAttr);
                            ll.Add(link);
                            sb.Append(s);
                        }
                    }
                }
                lx.Text = sb.ToString();
                foreach (LinkLabel.Link a in ll)
                    lx.Links.Add(a);
            }
            else
            {
                lx.Text = XMLUtils.renormalizeXMLText(n.InnerText.Trim());
            }
            lx.TabStop = _tabindex > -1;
        }

        private void cc_Paint(object sender, PaintEventArgs e)
        {
            BWStyle.drawStyleBorders(_style, e.Graphics, _ctrl.ClientRectangle);
            if (_ctrlTarget != null)
            {
                
                // A focus rectangle marks the label while its target has focus, if the subsystem
                // switch allows it.
                if (BWSubsys.USE_LABEL_FOCUS && _ctrlTarget.Focused)
                    ControlPaint.DrawFocusRectangle(e.Graphics, _ctrl.ClientRectangle);
            }
        }

        public void cmd_setLink(XmlNode cmd, XmlNodeList args)
        {
            XmlNode nLnk = XMLUtils.selectNode(cmd, "link");
            if (nLnk != null)
            {
                string linkData = XMLUtils.getNodeValue(nLnk, null);
                if (linkData != null)
                {

                    BWLabelCtrl lx = getCtrl();
                    int start = XMLUtils.getAttrNum(nLnk, "startIdx", 0);
                    // Missing attributes select the whole text: for "Hello", start 0 and end 5
                    // give a link of length 5.
                    int end = XMLUtils.getAttrNum(nLnk, "endIdx", lx.Text.Length);

                    // A link over the whole text replaces all existing links so ranges do not
                    // overlap.
                    if (start == 0 && end == lx.Text.Length)
                        lx.clearLinks();

                    LinkBehavior lb = BWSysUtils.parseEnum(XMLUtils.getAttrVal(nLnk, "behavior", null), LinkBehavior.HoverUnderline);
                    LinkLabel.Link ll = new LinkLabel.Link(start, end - start, linkData);
                    lx.Links.Add(ll);
                    lx.TabStop = _tabindex > -1;
                    // The behaviour defaults to HoverUnderline and applies to the whole label, not
                    // only the new link.
                    lx.LinkBehavior = lb;
                }
            }
        }

        public override void dispose(bool full)
        {
            // Does nothing, the base dispose included, when no control was created.
            if (_ctrl != null)
            {
                _ctrlTarget = null;
                base.dispose(full);
            }
        }

        public override bool supportsVisualState(BWStateStyles.State state)
        {
            return false;
        }

    }
}
