using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// Root of every element a dialog's XML holds: it keeps the id, style, layout, session and parent
	/// link, and builds its part of the screen through createInContext.
	/// </summary>
	public abstract class BWElement
	{
		[XmlIgnore] public Control _ctrl;
		[XmlIgnore] public BWSession _session;
		[XmlIgnore] public string _id;
		[XmlElement("style", Namespace = BWXmlNamespace.EXTENDED_HTML)] public BWStyle _style;
		[XmlAttribute("styleref")] public string _styleref;
		[XmlIgnore] public bool _enabled = true;
		[XmlElement("pos", Namespace = BWXmlNamespace.EXTENDED_HTML)] public BWLayout _layout;

		private WeakReference _parent;

		[XmlIgnore] public BWSession Session { get { return _session; } set { _session = value; } }
		[XmlAttribute("id")] public string Id { get { return _id; } set { _id = value; } }
		[XmlIgnore] public BWElement WeakParent
		{
			get { return _parent != null ? _parent.Target as BWElement : null; }
			set { _parent = value != null ? new WeakReference(value) : null; }
		}
		[XmlIgnore] public BWStyle Style { get { return _style; } set { _style = value; } }
		[XmlIgnore] public BWLayout Layout { get { return _layout; } set { _layout = value; } }

		/// <summary>
		/// The nearest ancestor of the given type; the element itself is not looked at.
		/// </summary>
		public T getParentElement<T>() where T : BWElement
		{
			for (BWElement e = WeakParent; e != null; e = e.WeakParent)
			{
				if (e is T) return (T)e;
			}
			return null;
		}

		/// <summary>
		/// Builds the element in the context's parent: the control is created, initialized, placed
		/// from the layout and handed to the context's batch, which the parent applies afterwards.
		/// </summary>
		public Control createInContext(CreateContext ctx)
		{
			_session = ctx._ses;
			if (WeakParent == null) WeakParent = ctx._pe;
			Control c = create(ctx);
			if (c != null && ctx._pc != null) ctx.addControl(c);
			return c;
		}

		protected virtual Control create(CreateContext ctx) { return null; }

		/// <summary>
		/// Places the control from the layout against the parent's client area, then lays out its own
		/// children.
		/// </summary>
		protected void place(CreateContext ctx, Control c)
		{
			if (_layout != null && ctx._pc != null)
			{
				Rectangle r = _layout.getBounds(ctx._pc.ClientSize);
				adjustLayout(ref r);
				setBounds(r, 0, 0);
			}
			_doLayout(c, c.ClientSize, true);
		}

		public virtual void dispose(bool full)
		{
			_ctrl = null;
			_session = null;
		}

		public virtual bool adjustSize(ref Rectangle r) { return false; }

		/// <summary>
		/// The process handle of the dialog that holds the element, or -1.
		/// </summary>
		public virtual int getHPrc()
		{
			BWDialog d = this as BWDialog ?? getParentElement<BWDialog>();
			return d != null ? d._hPrc : -1;
		}

		/// <summary>
		/// The objects whose properties resolve "@name" arguments of the element's methods.
		/// </summary>
		protected virtual object[] getPropChain() { return new object[] { this, _ctrl }; }

		public virtual void postInitialize(CreateContext ctx) { }

		public virtual BWElement getElementByPath(string[] path, int idx)
		{
			if (path != null && idx < path.Length && BWSysUtils.equalsIgnoreCase(Id, path[idx])) return this;
			return null;
		}

		public virtual bool _doLayout(Control c, Size s, bool b) { return false; }

		/// <summary>
		/// Sizes an auto-sized element to its preferred size and gives an unset width or height the
		/// element's natural one.
		/// </summary>
		public void adjustLayout(ref Rectangle r)
		{
			if (_layout != null && _layout.ASMode != BWLayout.ASizeMode.none && this is BWCtrl && _ctrl != null)
			{
				Size ps = ((BWCtrl)this).getPreferredSize(r.Size);
				if (_layout.ASMode == BWLayout.ASizeMode.width) r.Width = ps.Width;
				else r.Height = ps.Height;
			}
			if (r.Width <= 0 || r.Height <= 0) adjustSize(ref r);
		}

		public virtual void setBounds(Rectangle r, int x0, int y0)
		{
			if (_ctrl != null) _ctrl.Bounds = r;
		}

		public virtual void refresh()
		{
			if (_ctrl != null && !_ctrl.IsDisposed) _ctrl.Invalidate();
		}

		public object processMethod(BWMethod m)
		{
			return processMethod(m, false);
		}

		public object processMethod(BWMethod m, bool blocking)
		{
			if (m == null || _session == null) return null;
			return _session.EventProcessor.processMethod(this, m, blocking);
		}
	}
}
