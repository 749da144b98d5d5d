/*
 * Stores a control's position as two points, origin and corner, and turns them into pixel bounds
 * and back. Each point is a per-mille anchor into the parent's client size plus an offset in
 * layout units. getBounds and getRelBounds compute pixels from the serialized fields through u2P,
 * while setOrigin, setCorner and setBounds invert that through p2U, so anchors can change without
 * moving the control. The designer-facing Point properties cache the same fields in private Points
 * that updateAnchor and updateOffset keep in step, and they act on a control only after applyTo
 * has bound one. Relation selects placement after the previous sibling, Policy whether a hidden
 * control is skipped, and Unit whether offsets count pixels or tenths of the default font height,
 * both times the scale.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;

using AlnoLio;

namespace AlnoLio {
    [XmlRoot("pos", Namespace=BWXmlNamespace.EXTENDED_HTML, IsNullable=false), 
    XmlType(Namespace=BWXmlNamespace.EXTENDED_HTML, TypeName="pos"),
    TypeConverter(typeof(PropertySorter))]
    public class BWLayout : IDisposable {
        /// <summary>
        /// xflow and yflow place the control after its previous sibling; isXFlow and isYFlow test
        /// them as bit flags, with xflow as 1 and yflow as 2.
        /// </summary>
        public enum Relation {
            none,
            xflow,
            yflow,
        }
        /// <summary>
        /// With visible, isExcluded skips a control that is hidden or not yet bound; with always,
        /// nothing is skipped.
        /// </summary>
        public enum Policy {
            always,
            visible,
        }
        public enum ASizeMode {
            none,
            width,
            height,
        }
        /// <summary>
        /// Selects which cached pair, origin or corner, updateAnchor and updateOffset refresh.
        /// </summary>
        enum PPos {
            ORG,
            COR,
        }

        private Relation _rel=Relation.none;
        private Policy _pol=Policy.always;
        private ASizeMode _asMode=ASizeMode.none;
        [XmlAttribute]
        public string refid;
        private Control _ctrl=null; // non-serializable

        /// <summary>
        /// Anchors are per mille of the parent's client size: 0 is the left or top edge and 1000
        /// the right or bottom edge.
        /// </summary>
        [XmlAttribute(DataType="int")]
        public int aox; // anchor origin X
        [XmlAttribute(DataType="int")]
        public int aoy; // anchor origin y
        [XmlAttribute(DataType="int")]
        public int acx; // anchor corner X
        [XmlAttribute(DataType="int")]
        public int acy; // anchor corner y
        /// <summary>
        /// Offsets are in layout units, turned into pixels by u2P and back by p2U.
        /// </summary>
        [XmlAttribute(DataType="int")]
        public int eox; // effect origin X
        [XmlAttribute(DataType="int")]
        public int eoy; // effect origin y
        [XmlAttribute(DataType="int")]
        public int ecx; // effect corner X
        [XmlAttribute(DataType="int")]
        public int ecy; // effect corner y
        /// <summary>
        /// -1 means no minimum, and DefaultValue(-1) lets XmlSerializer leave the attribute out
        /// then; applyTo scales the value by BWSubsys.LayoutScale.
        /// </summary>
        [XmlAttribute(DataType="int")]
        [System.ComponentModel.DefaultValue(-1)]
        public int wmin=-1;
        [XmlAttribute(DataType="int")]
        [System.ComponentModel.DefaultValue(-1)]
        public int hmin=-1;
        /// <summary>
        /// Starts at the global layout scale and changes only through setScale; both unit
        /// conversions multiply or divide by it.
        /// </summary>
        private float _scale=BWSubsys.LayoutScale;
        /// <summary>
        /// Cached copies of the anchors and offsets shown in the property grid; each getter refills
        /// its Point from the fields while that Point is Point.Empty.
        /// </summary>
        private Point _pOrgRel=System.Drawing.Point.Empty;
        private Point _pOrgOff=System.Drawing.Point.Empty;
        private Point _pCorRel=System.Drawing.Point.Empty;
        private Point _pCorOff=System.Drawing.Point.Empty;
        private Unit _unit=BWSysUtils.parseEnum(BWSubsys.LAYOUT_UNIT, Unit.pixel);

        /// <summary>
        /// Returns null for the default so XmlSerializer omits the attribute; the setter parses the
        /// text with none as the default argument.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.Browsable(false)]
        public string rel
        {
            get
            {
                return _rel==Relation.none ? null: _rel.ToString();
            }

            set
            {
                _rel=BWSysUtils.parseEnum(value, Relation.none);
            }
        }

        [XmlAttribute]
        [System.ComponentModel.Browsable(false)]
        public string pol
        {
            get
            {
                return _pol==Policy.always ? null: _pol.ToString();
            }

            set
            {
                _pol=BWSysUtils.parseEnum(value, Policy.always);
            }
        }

        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        public ASizeMode ASMode
        {
            get
            {
                return _asMode;
            }

            set
            {
                _asMode=value;
            }
        }

        [XmlAttribute]
        [System.ComponentModel.Browsable(false)]
        public string asmode
        {
            get
            {
                return _asMode==ASizeMode.none ? null: _asMode.ToString();
            }

            set
            {
                _asMode=BWSysUtils.parseEnum(value, ASizeMode.none);
            }
        }

        public BWLayout()
        {
        }

        /// <summary>
        /// Copies by serializing to XML and back, so only the serialized attributes carry over: the
        /// cached Points start empty, _scale returns to BWSubsys.LayoutScale, and the bound control
        /// is copied by hand.
        /// </summary>
        public BWLayout clone()
        {
            string s=BWSysUtils.serialize(this);
            BWLayout l=BWSysUtils.deserialize<BWLayout>(s);
            l._ctrl=_ctrl;
            return l;
        }
        /// <summary>
        /// Keeps the cached Point in step after the fields change, so the property grid shows the
        /// new values.
        /// </summary>
        private void updateAnchor(PPos ppos)
        {
            if (ppos==PPos.ORG)
            {
                _pOrgRel.X=aox;
                _pOrgRel.Y=aoy;
            }
            else
            {
                _pCorRel.X=acx;
                _pCorRel.Y=acy;
            }
        }
        private void updateOffset(PPos ppos)
        {
            if (ppos==PPos.ORG)
            {
                _pOrgOff.X=eox;
                _pOrgOff.Y=eoy;
            }
            else
            {
                _pCorOff.X=ecx;
                _pCorOff.Y=ecy;
            }
        }

        /// <summary>
        /// The getter reports the edges whose anchors sit exactly on 0 or 1000. The setter needs a
        /// bound control with a parent and keeps its current bounds while the anchors change.
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.Description("Anchor Style")]
        [System.ComponentModel.DisplayName("AnchorStyle")]
        [System.ComponentModel.Category("Layout")]
        [PropertyOrder(1)]
        public AnchorStyles AStyle
        {
            get
            {
                return bestAnchorStyle();
            }
            set
            {
                if (_ctrl!=null)
                    applyAnchorStyle(value, _ctrl.Parent.ClientSize, _ctrl.Bounds);
            }
        }

        /// <summary>
        /// A real anchor of (0,0) equals Point.Empty, so the getter re-reads the fields each time
        /// in that case. The setter does not reassign Bounds, because setOriginAnchor keeps the
        /// pixel origin and nothing moves at the current parent size.
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.Description("Origin Anchor Offset")]
        [System.ComponentModel.DisplayName("AnchorOffset 1")]
        [System.ComponentModel.Category("Layout")]
        [PropertyOrder(2)]
        public Point AOffOrg
        {
            get
            {
                if (_pOrgRel==Point.Empty)
                    _pOrgRel=new Point(aox, aoy);
                return _pOrgRel;
            }
            set
            {
                _pOrgRel=value;
                if (_ctrl!=null)
                    setOriginAnchor(_ctrl.Parent.ClientSize, value);
            }
        }

        /// <summary>
        /// Changing the offset moves the edge. With aox 0 and a fixed corner, raising eox from 10
        /// to 20 in pixel units at scale 1 shifts the left edge 10 pixels right and narrows the
        /// control by 10. The designer selection is then re-applied.
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.Description("Origin Relative Offset")]
        [System.ComponentModel.DisplayName("RelativeOffset 1")]
        [System.ComponentModel.Category("Layout")]
        [PropertyOrder(3)]
        public Point ROffOrg
        {
            get
            {
                if (_pOrgOff==Point.Empty)
                    _pOrgOff=new Point(eox, eoy);
                return _pOrgOff;
            }
            set
            {
                _pOrgOff=value;
                if (_ctrl!=null)
                {
                    _ctrl.Bounds=setOriginOffset(_ctrl.Parent.ClientSize, value);
                    refreshSelection();
                }
            }
        }

        [XmlIgnore]
        [System.ComponentModel.Description("Corner Anchor Offset")]
        [System.ComponentModel.DisplayName("AnchorOffset 2")]
        [System.ComponentModel.Category("Layout")]
        [PropertyOrder(5)]
        public Point AOffCor
        {
            get
            {
                if (_pCorRel==Point.Empty)
                    _pCorRel=new Point(acx, acy);
                return _pCorRel;
            }
            set
            {
                _pCorRel=value;
                if (_ctrl!=null)
                    setCornerAnchor(_ctrl.Parent.ClientSize, value);
            }
        }

        [XmlIgnore]
        [System.ComponentModel.Description("Corner Relative Offset")]
        [System.ComponentModel.DisplayName("RelativeOffset 2")]
        [System.ComponentModel.Category("Layout")]
        [PropertyOrder(6)]
        public Point ROffCor
        {
            get
            {
                if (_pCorOff==Point.Empty)
                    _pCorOff=new Point(ecx, ecy);
                return _pCorOff;
            }
            set
            {
                _pCorOff=value;
                if (_ctrl!=null)
                {
                    _ctrl.Bounds=setCornerOffset(_ctrl.Parent.ClientSize, value);
                    refreshSelection();
                }
            }
        }
        [XmlAttribute]
        [System.ComponentModel.Browsable(false)]
        public string unit
        {
            get
            {
                return _unit==Unit.pixel ? null: _unit.ToString();
            }

            set
            {
                // Goes through LOUnit, with pixel as the default argument.
                LOUnit=BWSysUtils.parseEnum(value, Unit.pixel);
            }
        }
        /// <summary>
        /// Changing the unit does not convert the stored offsets, so the same numbers then mean a
        /// different pixel distance.
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.Description("Layout unit")]
        [System.ComponentModel.DisplayName("Unit")]
        [System.ComponentModel.Category("Layout")]
        [PropertyOrder(7)]
        public Unit LOUnit
        {
            get
            {
                return _unit;
            }

            set
            {
                _unit=value;
            }
        }
        /// <summary>
        /// Pixels per sysfont unit: one tenth of the default font's line height, set once by the
        /// static constructor; a 15-pixel line height makes a unit 1.5 pixels.
        /// </summary>
        private static float Fu2P=1;
        static BWLayout()
        {
            Font f=SystemFonts.DefaultFont;
            Fu2P=f.GetHeight()/10;
        }
        /// <summary>
        /// Converts layout units to pixels, truncating toward zero. Example: with sysfont, Fu2P 1.5
        /// and scale 2, 10 units give 30 pixels, while the pixel unit at scale 2 gives 20.
        /// </summary>
        private int u2P(int val)
        {
            switch(_unit)
            {
                case Unit.sysfont:
                    return (int) (Fu2P*_scale*val);
            }
            return (int) (_scale*val);
        }

        /// <summary>
        /// Affects only later conversions; the stored offsets are not rescaled.
        /// </summary>
        public void setScale(float f)
        {
            _scale=f;
        }

        /// <summary>
        /// Any relation other than none counts as flow.
        /// </summary>
        public bool isFlow()
        {
            switch (_rel)
            {
                case Relation.none:
                    return false;
            }
            return true;
        }

        public bool isXFlow()
        {
            return (_rel&Relation.xflow)==Relation.xflow;
        }

        public bool isYFlow()
        {
            return (_rel&Relation.yflow)==Relation.yflow;
        }

        public bool isExcluded()
        {
            switch (_pol)
            {
                case Policy.visible:
                    return _ctrl==null || !_ctrl.Visible;
            }
            return false;
        }

        /// <summary>
        /// Binds the control that the property setters, isExcluded, adjustBounds and
        /// refreshSelection work on. Each minimum dimension is replaced only when its scaled value
        /// is above -1; otherwise the control keeps its current minimum for that dimension.
        /// </summary>
        public void applyTo(Control c)
        {
            _ctrl=c;
            if (hmin>-1 || wmin>-1)
            {
                int minHeight=(int) (BWSubsys.LayoutScale*hmin);
                int minWidth=(int) (BWSubsys.LayoutScale*wmin);

                c.MinimumSize=new Size(minWidth>-1 ? minWidth: c.MinimumSize.Width, minHeight>-1 ? minHeight: c.MinimumSize.Height);
            }
        }

        /// <summary>
        /// Sets r.Width to the control's text width measured on one line of unlimited width with
        /// the current font, and returns false when no control is bound.
        /// </summary>
        private bool adjustAutoWidth(ref Rectangle r)
        {
            if (_ctrl==null) return false;
            using (Graphics g=_ctrl.CreateGraphics()) {
                SizeF ms=g.MeasureString(_ctrl.Text, _ctrl.Font, new SizeF(float.MaxValue, r.Height));
                g.Dispose();
                r.Width=(int) ms.Width;
                return true;
            }
        }

        /// <summary>
        /// Measures with the width fixed at r.Width, so text that wraps adds height.
        /// </summary>
        private bool adjustAutoHeight(ref Rectangle r)
        {
            if (_ctrl==null) return false;
            using (Graphics g=_ctrl.CreateGraphics()) {
                SizeF ms=g.MeasureString(_ctrl.Text, _ctrl.Font, r.Width);
                g.Dispose();
                r.Height=(int) ms.Height;
                return true;
            }
        }

        /// <summary>
        /// Starts from an empty rectangle, so the result is absolute within the parent.
        /// </summary>
        public Rectangle getBounds(Size parentSize) 
        {
            Rectangle r=Rectangle.Empty;
            return getBounds(parentSize, ref r);
        }

        /// <summary>
        /// Only a zero or negative width or height is handed to the BWCtrl in the control's Tag for
        /// sizing; a positive size is kept as computed.
        /// </summary>
        private void adjustBounds(ref Rectangle r)
        {
            if (r.Height<=0 || r.Width<=0)
            {
                if (_ctrl!=null && _ctrl.Tag is BWCtrl)
                {
                    ((BWCtrl) _ctrl.Tag).adjustSize(ref r);
                }
            }
        }

        /// <summary>
        /// Adds the origin to r's position instead of replacing it, which lets getRelBounds pass a
        /// starting Y. Example: parent 800x600, aox 0, eox 10, acx 1000, ecx -10, pixel unit and
        /// scale 1 give X 10 and width 800-10-10 = 780.
        /// </summary>
        public Rectangle getBounds(Size parentSize, ref Rectangle r) 
        {
            int ox=parentSize.Width*aox/1000+u2P(eox); // origin X
            int oy=parentSize.Height*aoy/1000+u2P(eoy); // origin Y
            r.X+=ox;
            r.Y+=oy;
            r.Width=parentSize.Width*acx/1000+u2P(ecx)-ox;
            r.Height=parentSize.Height*acy/1000+u2P(ecy)-oy;
            adjustBounds(ref r);
            return r;
        }

        /// <summary>
        /// For xflow, the horizontal corner anchor is per mille of the width right of rPrev, and
        /// the rectangle then moves past rPrev.Right; vertical placement uses the full parent
        /// height. Example: width 800, rPrev.Right 300, eox 5, acx 1000 and ecx -5 give width
        /// 500-5-5 = 490 at X 305. For yflow, r starts at rPrev.Bottom and the height below it acts
        /// as the parent height, so a 600-pixel parent with bottom 200 leaves 400 for the vertical
        /// anchors.
        /// </summary>
        public Rectangle getRelBounds(Size parentSize, Rectangle rPrev) 
        {
            Rectangle r=Rectangle.Empty;
            switch (_rel)
            {
                case Relation.xflow:
                    r.X=u2P(eox);
                    r.Y=parentSize.Height*aoy/1000+u2P(eoy);
                    r.Width=(parentSize.Width-rPrev.Right)*acx/1000+u2P(ecx)-r.X;
                    r.Height=parentSize.Height*acy/1000+u2P(ecy)-r.Y;
                    r.X+=rPrev.Right;
                    adjustBounds(ref r);
                    return r;
                case Relation.yflow:
                    r.Y=rPrev.Bottom;
                    parentSize.Height-=rPrev.Bottom;
                    break;
            }
            return getBounds(parentSize, ref r);
        }

        /// <summary>
        /// Uses the same arithmetic as getBounds without adjustBounds, so a non-positive size comes
        /// back as computed.
        /// </summary>
        public Size getSize(Size parentSize, Size sz) 
        {
            int ox=parentSize.Width*aox/1000+u2P(eox); // origin X
            int oy=parentSize.Height*aoy/1000+u2P(eoy); // origin Y
            sz.Width=parentSize.Width*acx/1000+u2P(ecx)-ox;
            sz.Height=parentSize.Height*acy/1000+u2P(ecy)-oy;
            return sz;
        }
        /// <summary>
        /// Inverse of getBounds for fixed anchors: stores the offsets that make getBounds return r
        /// at this parent size.
        /// </summary>
        public void setBounds(Size parentSize, Rectangle r)
        {
            setOrigin(parentSize, r.Location);
            setCorner(parentSize, new Point(r.Right, r.Bottom));
        }

        /// <summary>
        /// Index 0 selects the origin; any other index selects the corner.
        /// </summary>
        public Point getAnchor(int i)
        {
            if (i==0)
                return new Point(aox, aoy);
            return new Point(acx, acy);
        }

        public Point getOffset(int i)
        {
            if (i==0)
                return new Point(eox, eoy);
            return new Point(ecx, ecy);
        }

        /// <summary>
        /// Example of keeping the position: height 600, aoy 0 and eoy 150 put the origin at 150;
        /// moving aoy to 1000 leaves it there by storing eoy 150-600 = -450, in pixel units at
        /// scale 1.
        /// </summary>
        public Rectangle setOriginAnchor(Size parentSize, Point p)
        {
            Point o=new Point(parentSize.Width*aox/1000+u2P(eox), parentSize.Height*aoy/1000+u2P(eoy));
            aox=p.X;
            aoy=p.Y;
            updateAnchor(PPos.ORG);
            // The current pixel origin is passed to setOrigin, so the offset is re-derived
            // against the changed anchor.
            setOrigin(parentSize, o);
            return getBounds(parentSize);
        }

        /// <summary>
        /// Only the offset changes while the anchors stay; the new bounds are returned for the
        /// caller to apply.
        /// </summary>
        public Rectangle setOriginOffset(Size parentSize, Point p)
        {
            eox=p.X;
            eoy=p.Y;
            updateOffset(PPos.ORG);
            return getBounds(parentSize);
        }

        /// <summary>
        /// Works like setOriginAnchor for the corner, so the right and bottom edges stay where they
        /// are.
        /// </summary>
        public Rectangle setCornerAnchor(Size parentSize, Point p)
        {
            Point c=new Point(parentSize.Width*acx/1000+u2P(ecx), parentSize.Height*acy/1000+u2P(ecy));
            acx=p.X;
            acy=p.Y;
            updateAnchor(PPos.COR);
            setCorner(parentSize, c);
            return getBounds(parentSize);
        }

        public Rectangle setCornerOffset(Size parentSize, Point p)
        {
            ecx=p.X;
            ecy=p.Y;
            updateOffset(PPos.COR);
            return getBounds(parentSize);
        }

        public void setOrigin(Size parentSize, Point p)
        {
            // This is the inverse of getBounds, so the offset is stored in layout units.
            // Example: x=410, a width of 800, aox=500 and scale 1 give eox=10.
            eox=p2U(p.X-parentSize.Width*aox/1000);
            eoy=p2U(p.Y-parentSize.Height*aoy/1000);
            updateOffset(PPos.ORG);
        }

        public void setCorner(Size parentSize, Point p)
        {
            ecx=p2U(p.X-parentSize.Width*acx/1000);
            ecy=p2U(p.Y-parentSize.Height*acy/1000);
            updateOffset(PPos.COR);
        }
        /// <summary>
        /// Rounds to the nearest unit, with halves going to the even number: at scale 2, 7 pixels
        /// give 3.5 and become 4, while 5 pixels give 2.5 and become 2.
        /// </summary>
        private int p2U(int val)
        {
            switch(_unit)
            {
                case Unit.sysfont:
                    return (int) Math.Round(val/(Fu2P*_scale));
            }
            return (int) Math.Round(val/_scale);
        }
        /// <summary>
        /// For xflow or yflow, subtracts the previous sibling's right or bottom edge from the
        /// origin offset, which is the edge getRelBounds adds back. Nothing changes without a bound
        /// control or a previous sibling.
        /// </summary>
        private void applyFlow()
        {
            if (_ctrl!=null)
            {
                Control c;
                switch (_rel)
                {
                    case Relation.xflow:
                        if (BWSysUtils.getPrevSibling(_ctrl, out c))
                            eox-=c.Right;
                        break;
                    case Relation.yflow:
                        if (BWSysUtils.getPrevSibling(_ctrl, out c))
                            eoy-=c.Bottom;
                        break;
                }
            }
        }
        /// <summary>
        /// An anchor between the edges sets no flag for that side, so aox 500 reports no Left.
        /// </summary>
        public AnchorStyles bestAnchorStyle()
        {
            AnchorStyles anchor=AnchorStyles.None;
            if (aox==0)
                anchor|=AnchorStyles.Left;
            if (acx==1000)
                anchor|=AnchorStyles.Right;
            if (aoy==0)
                anchor|=AnchorStyles.Top;
            if (acy==1000)
                anchor|=AnchorStyles.Bottom;

            return anchor;
        }
        /// <summary>
        /// Each listed combination puts both points at 0 or 1000 on each axis. Two points on the
        /// same edge keep the size and follow that edge, while 0 and 1000 stretch with the parent.
        /// Any other combination keeps the current anchors, and None returns at once. setBounds
        /// then recomputes the offsets so the control keeps the given bounds.
        /// </summary>
        public void applyAnchorStyle(AnchorStyles anchor, Size parentSize, Rectangle bounds)
        {
            if (anchor==AnchorStyles.None)
                return;
            // top left bottom right
            if (anchor==(AnchorStyles.Top|AnchorStyles.Left))
            {
                aox=_pOrgRel.X=0;
                aoy=_pOrgRel.Y=0;
                acx=_pCorRel.X=0;
                acy=_pCorRel.Y=0;
            }
            else if (anchor==(AnchorStyles.Bottom|AnchorStyles.Right))
            {
                aox=_pOrgRel.X=1000;
                aoy=_pOrgRel.Y=1000;
                acx=_pCorRel.X=1000;
                acy=_pCorRel.Y=1000;
            }
            else if (anchor==(AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right))
            {
                aox=_pOrgRel.X=0;
                aoy=_pOrgRel.Y=0;
                acx=_pCorRel.X=1000;
                acy=_pCorRel.Y=1000;
            }
            else if (anchor==(AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left))
            {
                aox=_pOrgRel.X=0;
                aoy=_pOrgRel.Y=0;
                acx=_pCorRel.X=0;
                acy=_pCorRel.Y=1000;
            }
            else if (anchor==(AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right))
            {
                aox=_pOrgRel.X=0;
                aoy=_pOrgRel.Y=0;
                acx=_pCorRel.X=1000;
                acy=_pCorRel.Y=0;
            }
            else if (anchor==(AnchorStyles.Top|AnchorStyles.Right))
            {
                aox=_pOrgRel.X=1000;
                aoy=_pOrgRel.Y=0;
                acx=_pCorRel.X=1000;
                acy=_pCorRel.Y=0;
            }
            else if (anchor==(AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right))
            {
                aox=_pOrgRel.X=0;
                aoy=_pOrgRel.Y=1000;
                acx=_pCorRel.X=1000;
                acy=_pCorRel.Y=1000;
            }
            else if (anchor==(AnchorStyles.Bottom|AnchorStyles.Left))
            {
                aox=_pOrgRel.X=0;
                aoy=_pOrgRel.Y=1000;
                acx=_pCorRel.X=0;
                acy=_pCorRel.Y=1000;
            }
            else if (anchor==(AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Right))
            {
                aox=_pOrgRel.X=1000;
                aoy=_pOrgRel.Y=0;
                acx=_pCorRel.X=1000;
                acy=_pCorRel.Y=1000;
            }
            setBounds(parentSize, bounds);
        }

        /// <summary>
        /// Acts only in the designer: re-applies the current selection so views bound to it read
        /// the changed values again. It needs a bound control.
        /// </summary>
        private void refreshSelection()
        {
            if (_ctrl.Site!=null && _ctrl.Site.DesignMode) {
                ISelectionService selSvc=(ISelectionService) _ctrl.Site.GetService(typeof(ISelectionService));
                selSvc.SetSelectedComponents(selSvc.GetSelectedComponents());
            }
        }

        /// <summary>
        /// Shows the computed pixel size, or an empty string while no control is bound.
        /// </summary>
        public override string ToString()
        {
            if (_ctrl!=null) 
            {
                Size sz=getSize(_ctrl.Parent.ClientSize, default(Size));
                return string.Format("Size: {0}x{1}", sz.Width, sz.Height);
            }
            return string.Empty;
        }

        // dispose all resources and dependencies
        public void Dispose()
        {
            _ctrl=null;
        }

        /// <summary>
        /// With sysfont, offsets count tenths of the default font's line height.
        /// </summary>
        public enum Unit {
            pixel,
            sysfont,
        }
    }
}
