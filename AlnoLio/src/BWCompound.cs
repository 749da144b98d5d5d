/*
 * Hosts a set of child elements, controls and decorations, inside one container control, built
 * from XML and kept current by update commands. createControl lets the base build the control,
 * then createChildren looks up each extension XML element in BWCtrlTypeRegistry, deserializes it,
 * appends it to _allElems and creates it in a CreateContext, and applyControls commits the result.
 * _allElems is the state shared by layout, decoration painting and click routing, template and
 * path lookups, and the cmd_ methods that add, remove or replace children. Layout events from the
 * container are filtered by affected child and property before _doLayout places every child
 * through BWCompoundLayouter.boundsTraverse. Style, menu, border and generic template lookups
 * search this compound's own arrays first; style, border and generic lookups then fall back to the
 * base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;

namespace AlnoLio
{
    /// <summary>
    /// Compound
    /// </summary>
    public class BWCompound : BWBorderCtrl, BWStyleContainer, BWTemplateContainer
    {
        /// <summary>
        /// Identifiers for the events added to supportedEvents in initEvents; layouted is
        /// registered together with the name "SizeChanged", and scrolled has no name.
        /// </summary>
        internal enum EventsSpec { layouted, scrolled }
        public BWCompound()
        {
        }
        /// <summary>
        /// Style templates from tstyle elements, searched by lookupStyle through an exact,
        /// case-sensitive id match before it falls back to the base.
        /// </summary>
        [XmlElement("tstyle", Namespace = BWXmlNamespace.EXTENDED_HTML)]
        public BWStyle[] styleTemplates;
        /// <summary>
        /// Menu templates from tmenu elements, searched only by lookupMenu; dispose sets this array
        /// to null.
        /// </summary>
        [XmlElement("tmenu", Namespace = BWXmlNamespace.EXTENDED_HTML)]
        public BWMenu[] menuTemplates;
        /// <summary>
        /// Border templates from tborder elements, searched by lookupBorder through an exact Id
        /// match before it falls back to the base.
        /// </summary>
        [XmlElement("tborder", Namespace = BWXmlNamespace.EXTENDED_HTML)]
        public BWExtBorder[] borderTemplates;
        /// <summary>
        /// Keeps any data elements of the extended namespace as raw XmlElement nodes, without
        /// mapping them to typed members.
        /// </summary>
        [XmlAnyElement("data", Namespace = BWXmlNamespace.EXTENDED_HTML)]
        public XmlElement[] _data;
        /// <summary>
        /// Name of a descendant control to focus. applyIFocus searches for it recursively, and
        /// cmd_updateContent and cmd_applyExtState overwrite it.
        /// </summary>
        [XmlAttribute("ifocus")]
        public string _ifocus;
        [XmlIgnore()]
        [Browsable(false)]
        protected override BorderStyle DefaultBorderStyle { get { return BorderStyle.None; } }
        /// <summary>
        /// Adjust means no extra 3D border: _deco_Paint draws a border only for other values, and
        /// _deco_Expose does nothing under Adjust. The setter refreshes the control only when one
        /// exists.
        /// </summary>
        [XmlAttribute("extborder"), DefaultValue(Border3DStyle.Adjust)]
        public Border3DStyle Border
        {
            
            get { return _bStyle; }
            set { 
                _bStyle = value; 
                if (_ctrl!=null)_ctrl.Refresh(); 
            }
        }
        /// <summary>
        /// Read only in preInitialize, where it is passed to setScrollPolicy together with _scroll.
        /// </summary>
        [XmlAttribute("symargin", DataType = "int"), DefaultValue(0)]
        public int SyMargin
        {
            get { return _syMargin; }
            set { _syMargin = value; }
        }

        /// <summary>
        /// The getter reads the live horizontal scroll value, not _scrollPosX, so it returns 0
        /// until a scrollable control exists. The setter also stores the value for preInitialize.
        /// Example: set to 40 before creation, it still reads 0, and preInitialize later applies
        /// IOffset (-40, -_scrollPosY).
        /// </summary>
        [Description("ScrollPos-X"),Category("Misc"),XmlAttribute("scrollposx", DataType = "int"), DefaultValue(0)]
        public int ScrollPosX
        {
            get {
                if (_ctrl != null && _ctrl is ScrollableControl) {
                    return (_ctrl as ScrollableControl).HorizontalScroll.Value; 
                } else return 0;
            }
            set { 
                _scrollPosX = value;
                if (_ctrl != null && _ctrl is ScrollableControl) (_ctrl as ScrollableControl).HorizontalScroll.Value = value;
            }
        }
        /// <summary>
        /// Works like ScrollPosX, but through getVScrollProps; without a scrollable control it
        /// reads 0 and only stores the value.
        /// </summary>
        [Description("ScrollPos-Y"), Category("Misc"), XmlAttribute("scrollposy", DataType = "int"), DefaultValue(0)]
        public int ScrollPosY
        {
            get {
                VScrollProperties v = getVScrollProps();
                if (v != null) return v.Value; else return 0;
            }
            
            set {
                _scrollPosY = value;
                VScrollProperties v = getVScrollProps();
                if (v != null) v.Value = value;
            }
        }
        /// <summary>
        /// Returns null when there is no control or the control is not a ScrollableControl, so
        /// callers must check for null.
        /// </summary>
        private VScrollProperties getVScrollProps()
        {
            if (_ctrl != null && _ctrl is ScrollableControl) return (_ctrl as ScrollableControl).VerticalScroll; else  return null;
        }

        /// <summary>
        /// Scroll policy text handed to BWCompoundCtrl.setScrollPolicy in preInitialize.
        /// </summary>
        [XmlAttribute("scroll")]
        public string _scroll = "none";
        /// <summary>
        /// Ordered child elements. Layout, hull and click traversal run in this order, and
        /// swapElements expects list positions to match the container's child indices.
        /// </summary>
        [XmlIgnore()]
        protected List<BWElement> _allElems = new List<BWElement>();
        private Border3DStyle _bStyle = Border3DStyle.Adjust;
        private int _syMargin = 0;
        /// <summary>
        /// Scroll offsets remembered from the setters or from XML; preInitialize applies them,
        /// negated, as IOffset only when at least one is nonzero.
        /// </summary>
        protected int _scrollPosX = 0;
        protected int _scrollPosY = 0;

        /// <summary>
        /// Rejects only disabled, active and focus; nostate, hover and any other state fall through
        /// to true.
        /// </summary>
        public override bool supportsVisualState(BWStateStyles.State state)
        {
            switch (state)
            {
                case BWStateStyles.State.nostate:break;
                case BWStateStyles.State.disabled:
                case BWStateStyles.State.active :
                case BWStateStyles.State.focus : 
                    return false;
                case BWStateStyles.State.hover:break;
                default:break;
            }
            return true;
        }
        // Schnittstelle BWCompound nach aussen
        public List<BWDeco> getDecoElements()
        {
            // Builds a new list on every call, filtering _allElems by type and keeping the list
            // order.
            List<BWDeco> decos = new List<BWDeco>();
            foreach (BWElement e in _allElems)
            {
                if (e is BWDeco) decos.Add(e as BWDeco);
            }
            return decos;
        }
        public List<BWCtrl> getCtrlElements()
        {
            // Same filtering as getDecoElements, but for BWCtrl children; callers such as
            // setBusyLock and _beginEdit iterate this copy.
            List<BWCtrl> ctrls = new List<BWCtrl>();
            foreach (BWElement e in _allElems)
            {
                if (e is BWCtrl) ctrls.Add(e as BWCtrl);
            }
            return ctrls;
        }
        /// <summary>
        /// Does nothing when _extElem is null. Each XML child is resolved by local name: unknown
        /// tags are logged and skipped, and a failed deserialization is skipped silently. There is
        /// no check for existing ids, so each call appends what it creates to _allElems.
        /// </summary>
        protected void createChildren(CreateContext ctx)
        {
            if (_extElem == null) return;
            foreach (XmlElement nd in _extElem)
            {
                BWElemSpec elSpec = BWCtrlTypeRegistry.Instance.byXmlName(nd.LocalName);
                Type t = elSpec != null ? elSpec.getElemType() : null;
                if (t != null)
                {
                    BWElement el = BWSysUtils.deserialize<BWElement>(t, nd.OuterXml);
                    if (el == null)
                    {
                        continue;
                    }
                    _allElems.Add(el);
                    // Creation happens right after the add, so an element is already in the list
                    // when its control is built in ctx.
                    el.createInContext(ctx);
                }
                else
                {
                    BWLog.dbg("unknown element: " + nd.LocalName);
                }
            }
        }
        #region internal event-handlers
        /// <summary>
        /// The handler fields record what has been attached so removeInternalHandlers can detach
        /// the same delegates; null means not attached.
        /// </summary>
        private LayoutEventHandler _layoutHandler = null;
        private PaintEventHandler _paintHandler = null;
        private MouseEventHandler _clickHandler = null;
        private EventHandler _exposeHandler = null;
        /// <summary>
        /// Each handler is attached only while its field is null, so repeated calls do not
        /// subscribe twice. After removeInternalHandlers clears the fields, a later call can attach
        /// them again.
        /// </summary>
        protected void registerChildHandler(Control p)
        {
            if (_layoutHandler == null)
            {
                _layoutHandler = _control_Layout;
                p.Layout += _layoutHandler;
            }
            if (_paintHandler == null)
            {
                _paintHandler = _deco_Paint;
                p.Paint += _paintHandler;
            }
            if (_clickHandler == null)
            {
                _clickHandler = new MouseEventHandler(_deco_Click);
                p.MouseClick += _clickHandler;
            }
        }
        #endregion internal event-handlers

        /// <summary>
        /// Tag links the control back to this element. The new context makes this compound the
        /// parent element and p the parent control for the children, and applyControls commits the
        /// controls createChildren produced.
        /// </summary>
        public override Control createControl(CreateContext ctx)
        {
            Control p = base.createControl(ctx);
            p.Tag = this;
            WeakParent = ctx._pe;
            CreateContext cc = new CreateContext(this, p, ctx._vis, ctx._ses);
            createChildren(cc);
            cc.applyControls();
            return p;
        }

        /// <summary>
        /// Does nothing at all, base.dispose included, when no control exists. Layout is suspended
        /// first so the container's Layout handler does not lay out again while children are
        /// disposed and the list is emptied.
        /// </summary>
        public override void dispose(bool full)
        {
            if (_ctrl != null)
            {
                _ctrl.SuspendLayout();
                foreach (BWElement e in _allElems) e.dispose(full);
                _allElems.Clear();
                _extElem = null;
                if (menuTemplates != null) menuTemplates = null;
                base.dispose(full);
            }
        }
        /// <summary>
        /// Detaches from _ctrl and resets each field to null, which lets registerChildHandler
        /// attach again later.
        /// </summary>
        protected override void removeInternalHandlers()
        {
            if (_layoutHandler != null)
            {
                _ctrl.Layout -= _layoutHandler;
                _layoutHandler = null;
            }
            if (_paintHandler != null)
            {
                _ctrl.Paint -= _paintHandler;
                _paintHandler = null;
            }
            if (_clickHandler != null)
            {
                _ctrl.MouseClick -= _clickHandler;
                _clickHandler = null;
            }
            if (_exposeHandler != null)
            {
                _ctrl.VisibleChanged -= _exposeHandler;
                _exposeHandler = null;
            }
            base.removeInternalHandlers();
        }
        /// <summary>
        /// Binds an existing control for editing. When Id is empty, the default is the type name
        /// plus "1", for example "BWCompound1". A Form gets TopLevel false because a top-level form
        /// cannot be hosted as a child control.
        /// </summary>
        public virtual void beginEdit(Control c)
        {
            if (c != null)
            {
                if (string.IsNullOrEmpty(Id)) Id = GetType().Name + "1";
                c.Name = Id;
                c.Tag = this;
                _ctrl = c;
                if (c is System.Windows.Forms.Form) ((System.Windows.Forms.Form)c).TopLevel = false;
                initStyle(true);
            }
        }

        /// <summary>
        /// Initial bounds are guessed from the parent control's size before any layout has run, and
        /// a BWCompoundCtrl gets its scroll policy and stored offset.
        /// </summary>
        public override void preInitialize(CreateContext ctx, Control c)
        {
            base.preInitialize(ctx, c);
            if (WeakParent != null && WeakParent._ctrl != null)
            {
                Size v = WeakParent._ctrl.Size;
                c.Bounds = BWCompoundLayouter.guessInitBounds(this, _allElems, ctx._pc, v, true);
            }
            if (c is BWCompoundCtrl)
            {
                BWCompoundCtrl cc = c as BWCompoundCtrl;
                cc.setScrollPolicy(_scroll, _syMargin);
                if (_scrollPosX != 0 || _scrollPosY != 0)
                {
                    // Offsets are negated; for example, scroll positions (0, 120) become IOffset
                    // (0, -120).
                    cc.IOffset = new Point(-_scrollPosX, -_scrollPosY);
                }
            }
            applyIFocus();
        }
        /// <summary>
        /// Skips disposing or disposed controls and an empty name. Only the first match of the
        /// recursive Find is used. Any exception while setting ActiveControl is swallowed,
        /// including the case where FindForm returns null.
        /// </summary>
        private void applyIFocus() {
            if ((_ctrl != null) && (!_ctrl.Disposing ) && (!_ctrl.IsDisposed ) && !string.IsNullOrEmpty(_ifocus)) {
                Control[] cs = _ctrl.Controls.Find(_ifocus, true);
                if (cs != null && cs.Length!=0) {
                    BWSysUtils.uiOp(cs[0], delegate()
                        {
                            try
                            {
                                _ctrl.FindForm().ActiveControl = cs[0];
                            }
                            catch (Exception) { }
                        }, 1000);
                }
            }
        }
        public override void postInitialize(CreateContext ctx)
        {
            base.postInitialize(ctx);
            // Children are post-initialized with a context whose parent is this compound and its
            // own control, not the caller's context.
            CreateContext cc = new CreateContext(this, _ctrl, ctx._vis, _session);
            foreach (BWElement el in _allElems) el.postInitialize(cc);
            if (!string.IsNullOrEmpty(_ifocus))
                BWSysUtils.processLater<Control>(100, _ctrl, (cp) => { applyIFocus(); });
            // der focus muss spaeter gesetzt werden (nach _doLayout)
        }
        /// <summary>
        /// Assigning Border its current value runs the setter so the control refreshes with the
        /// border style, and then the layout, paint and click handlers are attached to c.
        /// </summary>
        public override void initElement(Control c)
        {
            base.initElement(c);
            Border = _bStyle;
            registerChildHandler(c);
        }
        /// <summary>
        /// Every client mode gets the same control type.
        /// </summary>
        public override Type getCtrlType(AlnoLio.ClientMode mode)
        {
            return typeof(BWCompoundCtrl);
        }
        /// <summary>
        /// Adds the compound-specific events after the base ones.
        /// </summary>
        public override void initEvents()
        {
            base.initEvents();
            supportedEvents.Add(new BWEvent(EventsSpec.layouted, "SizeChanged"));
            supportedEvents.Add(new BWEvent(EventsSpec.scrolled));
        }
        /// <summary>
        /// Exact, case-sensitive match on Id; unlike lookupStyle and lookupBorder, there is no base
        /// fallback, so a miss returns null.
        /// </summary>
        public override BWMenu lookupMenu(string refID)
        {
            if (menuTemplates != null && !string.IsNullOrEmpty(refID))
            {
                foreach (BWMenu menu in menuTemplates) 
                {
                    if (menu.Id.Equals(refID)) return menu;
                }
            }
            return null;
        }
        /// <summary>
        /// Visits this compound first, then each direct child once; children of nested compounds
        /// are not visited from here.
        /// </summary>
        public override void traverseElements(Action<BWElement> cb)
        {
            cb(this);
            foreach (BWElement el in _allElems) cb(el);
        }

        /// <summary>
        /// Templates with a null id are skipped. When nothing matches, or cls is empty, the base
        /// lookup decides.
        /// </summary>
        public override BWStyle lookupStyle(string cls)
        {
            if (styleTemplates != null && !string.IsNullOrEmpty(cls))
            {
                foreach (BWStyle s in styleTemplates)
                {
                    if (s.id!=null && s.id.Equals(cls))
                    {
                        return s;
                    }
                }
            }
            return base.lookupStyle(cls);
        }
        /// <summary>
        /// The first border template whose Id equals refID wins; otherwise the base lookup decides.
        /// </summary>
        public override BWExtBorder lookupBorder(string refID)
        {
            if (borderTemplates != null && !string.IsNullOrEmpty(refID))
            {
                foreach (BWExtBorder b in borderTemplates)
                {
                    if (b.Id.Equals(refID))
                    {
                        return b;
                    }
                }
            }
            return base.lookupBorder(refID);
        }
        /// <summary>
        /// Only BWMenu, BWStyle and BWExtBorder have local templates. Matching reads the Id
        /// property by reflection and compares it case-insensitively, so "Main" matches "main";
        /// other types and misses go to the base.
        /// </summary>
        public override T lookupTemplate<T>(string id)
        {
            if (hasTemplates<T>() && !string.IsNullOrEmpty(id))
            {
                foreach (T tpl in getTemplates<T>())
                {
                    PropertyInfo prop = typeof(T).GetProperty("Id");
                    if (prop!=null && BWSysUtils.equalsIgnoreCase(id, prop.GetValue(tpl, null).ToString()))
                    {
                        return tpl;
                    }
                }
            }
            return base.lookupTemplate<T>(id);
        }

        #region #### BWCompound
        /// <summary>
        /// Only BWCtrl children are affected; decorations have no control toggled here.
        /// </summary>
        public void setCtrlsVisible(bool b)
        {
            foreach (BWCtrl e in getCtrlElements())
                e._ctrl.Visible = b;
        }
        /// <summary>
        /// Child controls begin editing with this compound's control as their parent, and
        /// decorations are initialized again from a new context built on that control.
        /// </summary>
        public override void _beginEdit(BWDesignIfc di, Control parent)
        {
            base._beginEdit(di, parent);
            foreach (BWCtrl e in getCtrlElements())
                e._beginEdit(di, _ctrl);
            CreateContext cc = new CreateContext(this, _ctrl, true, _session);
            foreach (BWDeco d in getDecoElements())
                d.initFrom(cc);
        }
        /// <summary>
        /// Ends editing on BWCtrl children only.
        /// </summary>
        public override void _endEdit(BWDesignIfc di)
        {
            foreach (BWCtrl e in getCtrlElements())
                e._endEdit(di);
        }
        /// <summary>
        /// Passes the lock state to every child control and returns true whatever the children do.
        /// </summary>
        public override bool setBusyLock(bool b)
        {
            foreach (BWCtrl e in getCtrlElements())
                e.setBusyLock(b);
            return true;
        }
        public bool isEmpty()
        {
            return _allElems.Count == 0;
        }
        public bool hasStyleTemplates()
        {
            return styleTemplates != null;
        }
        public ICollection<BWStyle> getStyleTemplates() {
            return styleTemplates;
        }
        /// <summary>
        /// A null array means no templates, while an empty array still counts as present. Any type
        /// other than the three template types returns false.
        /// </summary>
        public bool hasTemplates<T>()   
        {
            Type t = typeof(T);
            if (t == typeof(BWMenu)) return menuTemplates != null;
            else if (t == typeof(BWStyle)) return styleTemplates != null;
            else if (t == typeof(BWExtBorder)) return borderTemplates != null;
            else return false;
        }
        /// <summary>
        /// The cast goes through object because an array of the matching type is also an
        /// ICollection of that type. For example, T = BWStyle returns styleTemplates, and an
        /// unlisted T returns null.
        /// </summary>
        public ICollection<T> getTemplates<T>()
        {
            Type t = typeof(T);
            if (t == typeof(BWMenu)) return (object)menuTemplates as ICollection<T>;
            else if (t == typeof(BWStyle)) return (object)styleTemplates as ICollection<T>;
            else if (t == typeof(BWExtBorder)) return (object)borderTemplates as ICollection<T>;
            else return null;
        }


        /// <summary>
        /// Returns the first direct child whose Id matches case-insensitively, or null.
        /// </summary>
        public BWElement getRegistryControl(string id)
        {
            return _allElems.Find(e => BWSysUtils.equalsIgnoreCase(e.Id, id));
        }
        /// <summary>
        /// When the base returns no element, children are searched at the same cursor only for a
        /// one-segment path. When it returns one and segments remain, they are searched at cursor +
        /// 1. Example: path ["a","b"], cursor 0, and the base yields this: children are asked with
        /// cursor 1, the first non-null answer wins, and otherwise this is returned.
        /// </summary>
        public override BWElement getElementByPath(string[] path, int cursor)
        {
            BWElement me =base.getElementByPath(path, cursor);
            int next;
            if (me == null)
            {
                if (path.Length == 1) next = cursor; else return me;
            }
            else
            {
                if (cursor < path.Length - 1) next = cursor + 1; else return me;
            }
            foreach (BWElement el in _allElems)
            {
                BWElement be = el.getElementByPath(path, next);
                if (be != null) return be;
            }
            return me;
        }
        /// <summary>
        /// Children are placed in this control. Layout, clear, both updateContent overloads and
        /// cmd_addControls go through it, so overriding it moves all of them.
        /// </summary>
        protected virtual Control getContainer()
        {
            return _ctrl; // container for children
        }
        // manipulation methods called from update-commands
        public void clear()
        {
            // Drops the elements from the list without calling their dispose, then removes every
            // control from the container.
            _allElems.Clear();
            getContainer().Controls.Clear();
        }
        public BWElement addElement(BWElement cs, CreateContext ctx, int pos)
        {
            // The element's control is built before any duplicate check. If the parent already
            // holds a control with the same key, the context removes that control first.
            Control c = cs.createInContext(ctx);
            if (ctx._pc.Controls.ContainsKey(cs.Id))
            { // trap reentrant calls (cmd received before async response with same cmd)    
                ctx.removeControl(ctx._pc.Controls[cs.Id]);
            }
            // remove elements with identitical id
            int eindex = _allElems.FindIndex(e => BWSysUtils.equalsIgnoreCase(cs.Id, e.Id));
            // An element with the same id (case-insensitive) is disposed and replaced in place,
            // and pos is ignored. Otherwise pos -1 appends, and a pos beyond the list count makes
            // Insert throw.
            if (eindex > -1)
            {
                _allElems[eindex].dispose(true);
                _allElems[eindex] = cs;
            }
            else
            {
                if (pos > -1)
                {
                    _allElems.Insert(pos, cs);
                }
                else
                {
                    _allElems.Add(cs);
                }
            }
            if (c != null)
            {
                // Bounds are guessed against the list after insertion, so the new element's
                // neighbours are taken into account.
                c.Bounds =BWCompoundLayouter.guessInitBounds(cs, _allElems, ctx._pc, getClientSize(), true); // might be overwritten in postInit
                ctx.addControl(c);
                ctx._pc.Controls.Add(c);
            }
            return cs;
        }
        public bool removeElement(string id)
        {
            // The first case-insensitive id match is disposed and removed; an unknown id returns
            // false and changes nothing.
            int index = _allElems.FindIndex(e => BWSysUtils.equalsIgnoreCase(id, e.Id));
            if (index > -1)
            {
                _allElems[index].dispose(true);
                _allElems.RemoveAt(index);
                return true ;
            }
            return false;
        }
        protected bool swapElements(CreateContext ctx, int i0, int i1)
        {
            // The list swap happens before the control step. If looking up or moving a control
            // throws, the method returns false with the list already swapped.
            try
            {
                BWElement t = _allElems[i0];
                BWElement s = _allElems[i1];
                _allElems[i0] = s;
                _allElems[i1] = t;
                if (ctx != null)
                {
                    Control c0 = ctx._pc.Controls[i0];
                    Control c1 = ctx._pc.Controls[i1];
                    ctx._pc.Controls.SetChildIndex(c0, i1);
                    ctx._pc.Controls.SetChildIndex(c1, i0);
                }
                return true;
            } catch (Exception ) 
            {
                return false;
            }
        }
        #endregion #### BWCompound

        #region #### BWBaseCtrl
        public virtual Size getClientSize()
        {
            // Size.Empty without a control, which _doLayout then rejects unless the layout
            // auto-sizes in the zero dimension or Layout is null.
            if (_ctrl != null) return _ctrl.ClientSize;else return Size.Empty;
        }
    
        protected void _control_Layout(object sender, LayoutEventArgs e)
        {
            // Without a container there is nothing to lay out.
            Control pc = getContainer();
            if (pc == null) return;
            // Mono names the child only as the affected component; its AffectedControl stays null.
            Control ac = e.AffectedComponent as Control;
            if (ac != null && pc != ac)
            { // ignore intermediate layouts
                BWCtrl bc = ac.Tag as BWCtrl;
                // Returns early unless the child carries a BWCtrl whose Layout is set and not of
                // mode none; a relayout happens only for such a child, or when the container itself
                // or no control is affected.
                if (!(bc != null && bc.Layout != null) || bc.Layout.ASMode == BWLayout.ASizeMode.none)
                    return; // avoid layouting of child ctrl with relative dim
            }
            // Only Bounds, Visible and Parent changes lead to a relayout; a null property or, for
            // example, "Text" returns here. When this check passes, the layout runs with pre =
            // true.
            if (Array.IndexOf(_LOProps, e.AffectedProperty) == -1) return;
            _doLayout(pc, getClientSize(), true);
        }

        /// <summary>
        /// Property names that justify a relayout in _control_Layout; updateContent passes "Bounds"
        /// so that it passes this filter.
        /// </summary>
        private static string[] _LOProps = new string[] { "Bounds", "Visible", "Parent" };

        public override void layout()
        {
            // Explicit relayout with pre = false, so auto-sizing children are not laid out before
            // their bounds are set.
            _doLayout(getContainer(), getClientSize(), false);
        }

        public override bool _doLayout(Control cp, Size sz, bool pre)
        {
            if (cp == null) return false;
            // A zero width is tolerated only when the layout auto-sizes width, and a zero height
            // only when it auto-sizes height. Example: size 0x200 with ASMode width passes both
            // tests, but with ASMode height it returns false.
            if (sz.Width <= 0 && Layout != null && Layout.ASMode != BWLayout.ASizeMode.width) return false;
            if (sz.Height <= 0 && Layout != null && Layout.ASMode != BWLayout.ASizeMode.height) return false;
            // The callback returns false, so the traversal visits every child; children without a
            // control get no bounds.
            BWCompoundLayouter.boundsTraverse(_allElems, cp, sz, true, 
                delegate(BWElement be, ref Rectangle ber, int x0, int y0)
                {
                    if (be._ctrl != null)
                    {
                        // In a pre pass, an auto-sizing child lays out its own children at the
                        // target size first, so its size is known before adjustLayout and
                        // setBounds.
                        if (pre && be.Layout.ASMode != BWLayout.ASizeMode.none)
                        { // set size before layouting children
                            be._doLayout(be._ctrl, ber.Size, pre);
                        }
                        be.adjustLayout(ref ber); // size as defined in design-mode, e.g. disable dynamic anchor resizing
                        be.setBounds(ber, x0, y0);
                    }
                    return false;
                }
            );
            // Lets the compound control react to the new child bounds after all of them are
            // placed.
            if (cp is BWCompoundCtrl)
            {
                ((BWCompoundCtrl)cp).handleAdjust();
            }
            return true;
        }
        public override bool adjustSize(ref Rectangle r)
        {
            // The compound never adjusts the rectangle it is given.
            return false;
        }
        public Rectangle getContentHull()
        {
            // Starting from Rectangle.Empty puts the origin in the union. Example: one child at
            // (10, 10, 50, 20) gives a hull of (0, 0, 60, 30); with no children the result stays
            // Empty.
            Rectangle hull = Rectangle.Empty;
            // Children without a control are included too, since this callback does not check
            // _ctrl.
            BWCompoundLayouter.boundsTraverse(_allElems, _ctrl, getClientSize(), false,
                delegate(BWElement be, ref Rectangle ber, int x0, int y0)
                {
                    be.adjustLayout(ref ber);
                    hull = Rectangle.Union(hull, ber);
                    return false;
                }
            );
            return hull;
        }
        public void updateContent(IList<BWElement> elems, bool cleanUp)
        {
            Control c = getContainer();
            string fcn = BWSysUtils.getFocusedControlName(this);
            c.SuspendLayout();
            if (cleanUp)
            { // remove elements not to be updated
                // Old elements that the new list does not contain (by Equals) are disposed and
                // removed. With cleanUp false, every old element stays.
                List<BWElement> removed = _allElems.FindAll(e => !elems.Contains(e));
                foreach (BWElement el in removed) el.dispose(true);
                _allElems.RemoveAll(e => !elems.Contains(e));
            }
            CreateContext cc = new CreateContext(this, c, true, _session); // for all
            for (int i = 0; i < elems.Count; i++)
            {
                BWElement el = elems[i];
                // Ids are compared case-sensitively here and empty ids never match, so an element
                // without an id is always appended.
                int eindex = _allElems.FindIndex(e => !string.IsNullOrEmpty(e.Id) && e.Id.Equals(el.Id));
                if (eindex > -1)
                {   //stillExisting
                    _allElems[eindex].dispose(true);
                    _allElems[eindex] = el;
                } // else new content
                else _allElems.Add(el);
                el.createInContext(cc);
            }
            cc.applyControls();
            c.ResumeLayout(false);
            // Layout was resumed without running it. Passing the container itself and "Bounds"
            // skips the child filter and passes the property filter in _control_Layout.
            c.PerformLayout(c, "Bounds");
            BWResponseContext.Current.pushInvalidate(c);
            // Post-initialization runs only after layout and invalidation, and only for the
            // elements passed in.
            foreach (BWElement el in elems)
            {
                el.postInitialize(cc);
            }
        }
        public void updateContent(BWCompound source)
        {
            Control c = getContainer();
            c.SuspendLayout();
            // The old controls are removed from the container, and source's XML is adopted so
            // createChildren builds from it.
            c.Controls.Clear();
            _extElem = source._extElem;
            // The list is taken over from source by reference, and createChildren then appends new
            // elements to that shared list.
            _allElems = source._allElems;
            CreateContext cc = new CreateContext(this, c, true, _session);
            createChildren(cc);
            c.ResumeLayout(false);
            // The same forced layout as in the other updateContent, then every element in the
            // adopted list is post-initialized.
            c.PerformLayout(c, "Bounds");
            foreach (BWElement el in _allElems) el.postInitialize(cc);
        }
        //Handler
        protected void _deco_Click(Object sender, MouseEventArgs e)
        {
            // The first decoration in traversal order whose rectangle contains the click handles
            // it; returning true stops the traversal, so overlapping decorations further on get no
            // click.
            BWCompoundLayouter.boundsTraverse(_allElems, _ctrl, getClientSize(), true,
            delegate(BWElement be, ref Rectangle ber, int x0, int y0)
            {
                if (be is BWDeco && ber.Contains(e.Location))
                {
                    ((BWDeco)be).handleClick();
                    return true; // finished
                }
                else return false;
            }
            );
        }
        protected void _deco_Expose(Object sender, EventArgs e)
        {
            // Margin in pixels around the control. Example: a hidden control at (10, 10, 100, 50)
            // invalidates (7, 7, 106, 56) on its parent.
            int WIDTH = 3;
            if (Border != Border3DStyle.Adjust)
            {
                Control c = sender as Control;
                if (!c.Visible && c.Parent != null)
                {
                    Rectangle r = new Rectangle(c.Left - WIDTH, c.Top - WIDTH, c.Width + 2 * WIDTH, c.Height + 2 * WIDTH);
                    c.Parent.Invalidate(r, false); // clear the screen area where our client had been
                }
            }
        }

        protected void _deco_Paint(Object sender, PaintEventArgs e)
        {
            BWDeco[] decos = getDecoElements().ToArray();
            if (decos.Length != 0)
            {
                // Decorations are painted in the order set by BWDeco.Comparer, so later ones draw
                // over earlier ones.
                BWDeco.Comparer.doSortAll(decos);
                // The original clip is saved so it can be restored after painting. Translating by
                // the negative scroll position draws decorations at content coordinates that move
                // with scrolling.
                RectangleF r = e.Graphics.ClipBounds;
                e.Graphics.SetClip(e.ClipRectangle);
                e.Graphics.TranslateTransform(-ScrollPosX, -ScrollPosY);
                foreach (BWDeco deco in decos)
                {
                    deco.paint(e.Graphics);
                }
                e.Graphics.ResetTransform();
                e.Graphics.SetClip(r);
            }
            if (_bStyle != Border3DStyle.Adjust)
            {
                Control ctrl = sender as Control;
                // The border is drawn on the parent's graphics around the control's bounds, in
                // parent coordinates, and that graphics object is disposed right after drawing.
                Graphics cg = ctrl.Parent.CreateGraphics();
                ControlPaint.DrawBorder3D(cg, ctrl.Left, ctrl.Top, ctrl.Width, ctrl.Height, Border3DStyle.Adjust | _bStyle);
                cg.Dispose();
            }
        }
        #endregion #### BWBaseCtrl
        #region xml-config update
        private bool isEqualNode(XmlNode n1, XmlNode n2, out bool hasIds)
        {
            // Only two nodes that both carry an id can compare equal; hasIds tells the caller
            // whether the result is meaningful.
            XmlAttribute a1=n1.Attributes["id"], a2=n2.Attributes["id"];
            if (a1 != null && a2 != null) {
                hasIds = true;
                return a1.InnerText.Equals(a2.InnerText);
            }
            else
            {
                hasIds = false;
                return false;
            }
        }
        #endregion xml-config update

        #region Bridge-Commands
        public void cmd_updateContent(XmlNode n, XmlNodeList cmdParams)
        {
            // A compound child means full replacement; otherwise the command's child elements are
            // treated as the new element list.
            XmlNode cn = XMLUtils.selectNode(n, "compound", "compound");
            if (cn != null)
            {
                try {
                    BWCompound compound = BWSysUtils.deserialize<BWCompound>(cn.OuterXml);
                    if (compound != null)
                    {
                        // The focused control's name is saved in _ifocus so the postInitialize
                        // call below can restore focus after the swap.
                        _ifocus = BWSysUtils.getFocusedControlName(this);

                        CreateContext cc = new CreateContext(this, _ctrl, true, _session);
                        _ctrl.SuspendLayout();
                        // The window is disabled while the children are swapped; it must be
                        // enabled again further down, and the catch block also enables it after
                        // an exception in between.
                        Win32.EnableWindow(_ctrl.Handle, false);        // lock redraw but keep the DIB-section
                        _ctrl.Controls.Clear();
                        compound.createChildren(cc);
                        // The old elements are disposed and cleared here; their controls were
                        // already removed from the container above.
                        foreach (BWElement e in _allElems) e.dispose(true);
                        _allElems.Clear();
                        // The new compound's elements are adopted; the temporary compound itself
                        // is not kept.
                        _allElems.AddRange(compound._allElems);
                        cc.applyControls();
                        postInitialize(cc);
                        Win32.EnableWindow(_ctrl.Handle, true);    // unlock
                        _ctrl.ResumeLayout(false);
                        // A fixed-size compound lays out its children through a forced Bounds
                        // layout, while an auto-sizing one goes through reflowLayout.
                        if (_layout.ASMode == BWLayout.ASizeMode.none)
                            _ctrl.PerformLayout(_ctrl, "Bounds"); // may cause many data-reloads
                        else reflowLayout();
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged instead of rethrown, so the caller does not learn of
                    // them; the window is enabled again and layout resumed.
                    BWLog.error("UpdateContent failed", ex);
                    if (_ctrl != null)
                    {
                        Win32.EnableWindow(_ctrl.Handle, true);
                        _ctrl.ResumeLayout(false);
                    }
                }
            } else
            {
                // Nodes whose deserialization returns null are left out of the new list;
                // updateContent then runs with cleanUp true.
                List<BWElement> newElms = new List<BWElement>();
                foreach (XmlNode nd in XMLUtils.selectNodes(n, "*"))
                {
                    BWElemSpec elSpec = BWCtrlTypeRegistry.Instance.byXmlName(nd.LocalName);
                    // An unknown tag makes elSpec null, and the node is then skipped.
                    Type t = elSpec != null ? elSpec.getElemType() : null;
                    if (t != null)
                    {
                        BWElement el = BWSysUtils.deserialize<BWElement>(t, nd.OuterXml);
                        if (el != null)
                        {
                            newElms.Add(el);
                        }
                    }
                }
                updateContent(newElms, true);
            }
        }
        public void cmd_addControls(XmlNode n, XmlNodeList cmdParams)
        {
            int pos = -1;
            string cref = XMLUtils.getAttrVal(n, "ref");
            // The pos attribute is read twice: as text for rel, which defaults to "behind", and as
            // a number for the index.
            string rel = XMLUtils.getAttrVal(n, "pos", "behind");
            pos = XMLUtils.getAttrNum(n, "pos", -1);
            if (pos == -1 && cref!=null)
            { // reference
                 // Example: ref at container index 2 gives pos 3 with "behind", or 2 for any other
                 // rel. An unknown ref gives -1, which "behind" turns into 0, so the control is
                 // inserted at the start; otherwise -1 appends.
                 pos = getContainer().Controls.IndexOfKey(cref);
                if (BWSysUtils.equalsIgnoreCase("behind", rel)) pos++;
            }
            List<BWElement> bel = new List<BWElement>();
            CreateContext cc = new CreateContext(this, getContainer(), true, Session);
            foreach (XmlNode nd in XMLUtils.selectNodes(n, "controls", "*"))
            {
                BWCtrlSpec elSpec = (BWCtrlSpec) BWCtrlTypeRegistry.Instance.byXmlName(nd.LocalName);
                if (elSpec != null)
                {
                    Type t = elSpec.getElemType();
                    if (t != null)
                    {
                        bel.Add(addElement(BWSysUtils.deserialize<BWCtrl>(t, nd.OuterXml), cc, pos));
                        // Incrementing keeps consecutive new controls in their document order
                        // after the first insertion point.
                        if (pos > -1) pos++;
                    }
                }
            }
            // Controls are committed first, and only then does each added element get
            // postInitialize.
            cc.applyControls();
            foreach (BWElement c in bel)
            {
                c.postInitialize(cc);
            }
        }

        public void cmd_removeControls(XmlNode n, XmlNodeList cmdParams)
        {
            foreach (XmlNode id in XMLUtils.selectNodes(n, "controls", "id"))
            {
                // Ids are trimmed; unknown ids are ignored because removeElement then just returns
                // false.
                removeElement(id.InnerText.Trim());
            }
        }

        public void cmd_setFocus(XmlNode cmd, XmlNodeList cmdArgs)
        {
            // The focus goes to the compound's first focusable control, or to the one its ifocus
            // names.
            if (string.IsNullOrEmpty(_ifocus))
                _ctrl.SelectNextControl(null, true, true, true, false);
            else applyIFocus();
        }
        public void cmd_applyExtState(XmlNode cmd, XmlNodeList cmdParams)
        {
            // Each parameter is optional and whitespace-only values are skipped; non-numeric
            // scroll text makes int.Parse throw.
            XmlNode cnSX = XMLUtils.findNode(cmdParams, "scrollposx");
            XmlNode cnSY = XMLUtils.findNode(cmdParams, "scrollposy");
            XmlNode cnIF = XMLUtils.findNode(cmdParams, "ifocus");
            if (cnSX != null)
            {
                string sx = cnSX.InnerText.Trim();
                if (!string.IsNullOrEmpty(sx)) ScrollPosX = int.Parse(sx);
            }
            if (cnSY!=null) {
                string sy = cnSY.InnerText.Trim();
                if (!string.IsNullOrEmpty(sy)) ScrollPosY = int.Parse(sy);
            }
            if (cnIF != null)
            {
                // An empty value clears _ifocus and ends the command. Otherwise focus is applied
                // at once only after post-initialization; before that, the stored name is used by
                // applyIFocus in the initialize steps.
                _ifocus = cnIF.InnerText.Trim();
                if (string.IsNullOrEmpty(_ifocus)) return;
                if (_initState == InitState.postinit) { // avoid NPE
                    Control[] cs = _ctrl.Controls.Find(_ifocus, true);
                    if (cs!=null && cs.Length != 0)
                    {
                        cs[0].Focus();
                    }
                }
            }
        }
        #region event parameters
        public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, object arg, ArrayList args)
        {
            // Scroll placeholders get live values, which are 0 without a scrollable control.
            // @ifocus is resolved through a delegate that yields null when the lookup throws; base
            // then handles the remaining parameters.
            resolveEventParam(args, "@scrollposx", ScrollPosX);
            resolveEventParam(args, "@scrollposy", ScrollPosY);
            resolveCondEventParam(args, "@ifocus", 
                delegate() {
                    try
                    {
                        return BWSysUtils.getFocusedControlName(this);
                    } catch(Exception)
                    {
                        return null;
                    }
                }
            );
            return base.getEventParams(ctrl, evt, arg, args);
        }
        #endregion event parameters
        #endregion Bridge-Commands
    }
}
