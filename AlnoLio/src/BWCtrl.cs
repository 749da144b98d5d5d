using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// Base of every interactive widget: it creates its WinForms control, hooks the events that its
	/// XML names to the control's events, sends them to the server and takes the server's content.
	/// </summary>
	public abstract class BWCtrl : BWElement
	{
		[XmlAnyElement] public XmlElement[] _extElem;
		[XmlElement("events", Namespace = BWXmlNamespace.EXTENDED_HTML)] public BWEventCollection _events;
		[XmlElement("keys", Namespace = BWXmlNamespace.EXTENDED_HTML)] public BWKeyCollection _keys;
		[XmlElement("tooltip", Namespace = BWXmlNamespace.EXTENDED_HTML)] public BWToolTip _tooltip;
		[XmlIgnore] public List<BWEvent> supportedEvents = new List<BWEvent>();
		[XmlIgnore] public BWStyle _initStyle;
		[XmlIgnore] public InitState _initState;
		[XmlIgnore] public bool _inEvtFilter;

		private string _state;
		private BWStateStyles.State _istate = BWStateStyles.State.initial;
		private bool _scrollToFocus = true;
		private bool _lockEnabled = true;
		private bool _busyLocked = false;

		/// <summary>
		/// The visual state by name (initial, required, erroneous, disabled, readOnly, invisible); a
		/// change is applied to the control at once through the state styles.
		/// </summary>
		[XmlAttribute("state")]
		public string State
		{
			get { return _state; }
			set
			{
				_state = value;
				if (_ctrl != null && !string.IsNullOrEmpty(value)) applyState();
			}
		}

		[XmlIgnore] public BWStateStyles.State IState { get { return _istate; } set { State = value.ToString(); } }
		[XmlAttribute("helpid")] public string HelpId { get; set; }
		[XmlAttribute("scrolltofocus", DataType = "boolean"), DefaultValue(true)]
		public bool ScrollToFocus { get { return _scrollToFocus; } set { _scrollToFocus = value; } }
		[XmlIgnore] public BWDialog Dialog { get { return this as BWDialog ?? getParentElement<BWDialog>(); } }

		/// <summary>
		/// Setting the style applies it to the control, as the state styles do.
		/// </summary>
		[XmlIgnore]
		public new BWStyle Style
		{
			get { return _style; }
			set
			{
				_style = value;
				if (_ctrl != null) onStyleChange(value);
			}
		}

		private void applyState()
		{
			BWStyle s = _style;
			BWStateStyles.applyDefStyle(_state, this, null, ref s, _initStyle, ref _istate);
		}

		public int getPID() { return getHPrc(); }

		public BWPrcInfo getProcessInfo() { return Session != null ? Session.getProcess(getPID()) : null; }

		public BWEvent getEventByName(string name) { return _events != null ? _events.getEvent(name) : null; }

		/// <summary>
		/// The XML event hooked to the WinForms event of that name.
		/// </summary>
		public BWEvent getEventBySystemName(string sysName)
		{
			if (_events == null || _events.events == null) return null;
			return Array.Find(_events.events, e => BWSysUtils.equalsIgnoreCase(e._sysName, sysName));
		}

		/// <summary>
		/// Sends an event: its method is parsed with the element's properties, the widget fills in
		/// its "@" parameters, and the method goes to the server (or its scheme's handler). Blocking
		/// events are dropped while a user transaction is pending, unless the widget lets them pass.
		/// </summary>
		public object processEvent(BWEvent evt, object arg)
		{
			if (evt == null || evt.Method == null || _session == null) return null;
			if (_session.IsInTransaction && !passComBusy(evt)) return null;
			BWMethod m = evt.parse(getPropChain());
			ArrayList args = getEventParams(this, evt, arg, m.Args);
			if (args != m.Args) m.Args = args;
			if (m.Type == EventType.xmlrpc && string.IsNullOrEmpty(m.Host))
			{
				BWCmdEntry ce = new BWCmdEntry(_session, this, evt, 0, BWCmdEntry.CmdMode.User,
											   BWCmdEntry.EntryMode.consolidated, m.ArgsArray);
				return _session.postCmd(ce);
			}
			return processMethod(m, evt.Sync == EventSync.blocking);
		}

		public void resolveEventParam(ArrayList args, string name, object val)
		{
			for (int i = 0; i < args.Count; i++)
			{
				if (args[i] is string && BWSysUtils.equalsIgnoreCase((string)args[i], name)) args[i] = val;
			}
		}

		/// <summary>
		/// As resolveEventParam, but the value is only computed when the parameter is asked for.
		/// </summary>
		public void resolveCondEventParam(ArrayList args, string name, Func<string> f)
		{
			foreach (object a in args)
			{
				if (a is string && BWSysUtils.equalsIgnoreCase((string)a, name))
				{
					resolveEventParam(args, name, f());
					return;
				}
			}
		}

		/// <summary>
		/// A property changed by the server is reported back through the event of that name, if the
		/// XML has one.
		/// </summary>
		public void notifyChanged(string prop) { processEvent(getEventByName(prop), null); }

		public void reflowLayout()
		{
			BWCtrl p = WeakParent as BWCtrl;
			if (p != null) p.layout();
		}

		public void restoreInitStyle()
		{
			_style = _initStyle;
			BWStyle.resetDefaults(this);
			if (_ctrl != null && _style != null) _style.applyTo(_ctrl);
		}

		/// <summary>
		/// Lets the session swallow input while a blocking command runs; true means the message is
		/// handled and must not reach the control.
		/// </summary>
		public static bool preProcessMsg(Control c, ref Message m)
		{
			BWCtrl bc = c != null ? c.Tag as BWCtrl : null;
			BWSession s = bc != null ? bc.Session : null;
			return s != null && s.filterMessage(m);
		}

		public static bool preProcessMsg(IntPtr h, Control c, ref Message m)
		{
			Control t = Control.FromHandle(h);
			return preProcessMsg(t != null && t.Tag is BWCtrl ? t : c, ref m);
		}

		/// <summary>
		/// Disposes the element behind a control, or the control itself when it has none.
		/// </summary>
		public static void disposeCtrl(Control c)
		{
			if (c == null) return;
			if (c.Tag is BWElement) ((BWElement)c.Tag).dispose(true);
			else
			{
				if (c.Parent != null) c.Parent.Controls.Remove(c);
				c.Dispose();
			}
		}

		protected override Control create(CreateContext ctx)
		{
			Control c = createControl(ctx);
			preInitialize(ctx, c);
			initElement(c);
			initEvents();
			hookEvents();
			place(ctx, c);
			return c;
		}

		private void hookEvents()
		{
			if (_events == null || _events.events == null) return;
			foreach (BWEvent evt in _events.events)
			{
				if (evt == null || initEvent(evt) || evt._sysName == null) continue;
				BWEvent e = evt;
				evt.addHandler(this, evt._sysName, new EventHandler((o, a) => processEvent(e, a)));
			}
		}

		/// <summary>
		/// The content that the element's XML holds beside its known members, as one node.
		/// </summary>
		private XmlNode getXmlContent()
		{
			if (_extElem == null || _extElem.Length == 0 || this is BWCompound) return null;
			XmlDocument d = _extElem[0].OwnerDocument;
			XmlElement n = d.CreateElement("content", BWXmlNamespace.EXTENDED_HTML);
			foreach (XmlElement e in _extElem) n.AppendChild(e.CloneNode(true));
			return n;
		}

		public virtual Type getCtrlType(ClientMode mode) { return typeof(UserControl); }

		public virtual void preInitialize(CreateContext ctx, Control c)
		{
			_ctrl = c;
			c.Tag = this;
			if (Id != null) c.Name = Id;
			if (_layout != null) _layout.applyTo(c);
			initStyle(true);
			_initStyle = _style;
			if (!isTabbable()) c.TabStop = false;
			if (!string.IsNullOrEmpty(_state)) applyState();
		}

		public virtual void initElement(Control c)
		{
			if (_keys != null) _keys.applyTo(c);
			if (preloadContent())
			{
				XmlNode n = getXmlContent();
				if (n != null) setRawContent(n);
			}
		}

		public virtual void initEvents() { supportedEvents.Clear(); }

		/// <summary>
		/// Gives the XML event the WinForms event name of the supported event it names. Widgets
		/// hook their own handlers; false leaves the event to the generic handler.
		/// </summary>
		public virtual bool initEvent(BWEvent evt)
		{
			BWEvent se = supportedEvents.Find(s => s.hasBWName(evt.Name));
			if (se != null && evt._sysName == null)
			{
				evt._sysName = se._sysName;
				evt.setDefaultSync(se.Sync);
			}
			return false;
		}

		public virtual ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, object arg, ArrayList args)
		{
			resolveEventParam(args, "@id", Id);
			return args;
		}

		public virtual void setRawContent(XmlNode nCont) { }

		public virtual void cmd_setContent(XmlNode cmd, XmlNodeList cmdParams) { setRawContent(cmd); }

		protected virtual bool preloadContent() { return false; }

		/// <summary>
		/// Design mode: the control (or a new one of the edit type) is put at the point in the parent.
		/// </summary>
		public virtual Control beginEdit(Control parent, Control ctrl, XmlNode content, string id, Point p)
		{
			Control c = ctrl ?? (Control)Activator.CreateInstance(getCtrlType(ClientMode.edit));
			Id = id;
			c.Name = id;
			c.Tag = this;
			c.Location = p;
			_ctrl = c;
			if (parent != null) parent.Controls.Add(c);
			if (content != null) setRawContent(content);
			return c;
		}

		public virtual void _beginEdit(BWDesignIfc di, Control parent) { removeInternalHandlers(); }

		public virtual void _endEdit(BWDesignIfc di) { addInternalHandlers(); }

		public virtual bool filterVisualStateStyle(BWStateStyles.State state, ref BWStyle s) { return false; }

		public virtual void onStyleChange(BWStyle style)
		{
			if (_ctrl == null) return;
			if (_initState == InitState.postinit) BWStyle.resetDefaults(this);
			if (style != null) style.applyTo(_ctrl);
			_ctrl.Invalidate();
		}

		public virtual void onStateStyleChange(BWStateStyles.State sNew, BWStateStyles.State sOld)
		{
			if (_ctrl == null) return;
			_ctrl.Enabled = sNew != BWStateStyles.State.disabled;
			_ctrl.Visible = sNew != BWStateStyles.State.invisible;
		}

		public virtual bool supportsVisualState(BWStateStyles.State s) { return true; }

		protected virtual bool passComBusy(BWEvent evt) { return evt.Sync != EventSync.blocking; }

		public virtual bool isMsgBusyGranted(Message m) { return false; }

		protected virtual void addInternalHandlers() { }

		protected virtual void removeInternalHandlers() { }

		public virtual Control createControl(CreateContext ctx)
		{
			Control c = (Control)Activator.CreateInstance(getCtrlType(ClientMode.desktop));
			// Notebook pages and split panes are made here directly, not through createInContext.
			if (_session == null) _session = ctx._ses;
			_ctrl = c;
			c.Tag = this;
			if (Id != null) c.Name = Id;
			return c;
		}

		public override void postInitialize(CreateContext ctx)
		{
			if (!preloadContent())
			{
				XmlNode n = getXmlContent();
				if (n != null) setRawContent(n);
			}
			addInternalHandlers();
			if (_tooltip != null && _ctrl != null) _tooltip.applyTo(_ctrl);
			if (HelpId != null) BWHelpManager.Default.registerControl(this);
			_initState = InitState.postinit;
		}

		public override void dispose(bool full)
		{
			removeInternalHandlers();
			if (_events != null) _events.dispose();
			Control c = _ctrl;
			if (c != null)
			{
				if (_tooltip != null) _tooltip.revokeFrom(c);
				c.Tag = null;
				if (full && !c.IsDisposed)
				{
					if (c.Parent != null) c.Parent.Controls.Remove(c);
					c.Dispose();
				}
			}
			base.dispose(full);
		}

		public virtual void traverseElements(Action<BWElement> a) { a(this); }

		public virtual BWExtBorder lookupBorder(string refID)
		{
			BWCtrl p = WeakParent as BWCtrl;
			if (p != null) return p.lookupBorder(refID);
			BWExtBorder[] g = Session != null ? Session.GlobalBorder : null;
			return g != null ? Array.Find(g, b => BWSysUtils.equalsIgnoreCase(b.Id, refID)) : null;
		}

		public virtual BWMenu lookupMenu(string refID)
		{
			BWCtrl p = WeakParent as BWCtrl;
			return p != null ? p.lookupMenu(refID) : null;
		}

		public virtual BWStyle lookupStyle(string refID)
		{
			BWCtrl p = WeakParent as BWCtrl;
			if (p != null) return p.lookupStyle(refID);
			BWStyle[] g = Session != null ? Session.GlobalStyle : null;
			return g != null ? Array.Find(g, s => BWSysUtils.equalsIgnoreCase(s.id, refID)) : null;
		}

		public virtual T lookupTemplate<T>(string refID)
		{
			BWCtrl p = WeakParent as BWCtrl;
			return p != null ? p.lookupTemplate<T>(refID) : default(T);
		}

		public virtual void layout() { }

		/// <summary>
		/// A busy lock disables the control until it is released; the enabled state from before
		/// comes back then.
		/// </summary>
		public virtual bool setBusyLock(bool b)
		{
			if (_ctrl == null || b == _busyLocked) return false;
			_busyLocked = b;
			if (b)
			{
				_lockEnabled = _ctrl.Enabled;
				_ctrl.Enabled = false;
			}
			else _ctrl.Enabled = _lockEnabled;
			return true;
		}

		public virtual object getProperty(string name) { return BWSysUtils.getProperty(name, this, _ctrl); }

		public virtual BWElement setProperty(string name, object val)
		{
			BWSysUtils.setProperty(name, val, this, _ctrl);
			return this;
		}

		/// <summary>
		/// Combines the style templates that apply to the element with its own style.
		/// </summary>
		public virtual bool initStyle(bool doApply)
		{
			_style = BWStyleFactory.create(this);
			if (doApply && _style != null && _ctrl != null) _style.applyTo(_ctrl);
			return _style != null;
		}

		public virtual Size getPreferredSize(Size s) { return s; }

		public virtual bool isTabbable() { return true; }
	}
}
