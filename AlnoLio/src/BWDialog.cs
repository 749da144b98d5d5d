using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// A dialog that the server opens for a process: a root dialog fills the controller's view, a
	/// popup has a window of its own, owned by its owner dialog's window. It may hold a portal and
	/// the scripts that its events call.
	/// </summary>
	public class BWDialog : BWCompound
	{
		[XmlIgnore] public XmlNode _dom;
		[XmlIgnore] public int _prcRefCount;
		[XmlIgnore] public WeakReference _updateDeferredFocus;
		[XmlIgnore] public WeakReference _focusRequest;
		[XmlAttribute("modal", DataType = "boolean"), DefaultValue(false)] public bool modal;
		[XmlAttribute("title")] public string Title;
		[XmlElement("portal", Namespace = BWXmlNamespace.EXTENDED_HTML)] public BWPortal _portal;
		[XmlElement("script", Namespace = BWXmlNamespace.EXTENDED_HTML)] public BWScriptWrapper[] _scripts;
		[XmlElement("cjscript", Namespace = BWXmlNamespace.EXTENDED_HTML)] public BWJScriptWrapper[] _jscripts;
		[XmlElement("ccscript", Namespace = BWXmlNamespace.EXTENDED_HTML)] public BWCScriptWrapper[] _cscripts;

		/// <summary>
		/// The handle of the process whose dialog this is (the "ph" of the command that opened it).
		/// </summary>
		[XmlIgnore] public int _hPrc = -1;
		[XmlIgnore] internal Form _form;
		[XmlIgnore] internal BWDialog _owner;
		[XmlIgnore] internal DialogContainer _container;

		/// <summary>
		/// With a portal, the dialog's portlets go to the portal's panes (their target), which the
		/// portal builds in the dialog's control; the other children are the dialog's own.
		/// </summary>
		public override Control createControl(CreateContext ctx)
		{
			List<BWPortlet> portlets = new List<BWPortlet>();
			if (_portal != null && _extElem != null)
			{
				_extElem = Array.FindAll(_extElem, n =>
				{
					BWElemSpec spec = BWCtrlTypeRegistry.Instance.byXmlName(n.LocalName);
					Type t = spec != null ? spec.getElemType() : null;
					if (t == null || !typeof(BWPortlet).IsAssignableFrom(t)) return true;
					BWPortlet p = BWSysUtils.deserialize<BWPortlet>(t, n.OuterXml);
					if (p != null) portlets.Add(p);
					return false;
				});
			}
			Control c = base.createControl(ctx);
			if (_portal != null)
			{
				// The panes are split against the dialog's own size (its pos), not the new control's.
				if (_layout != null && ctx._pc != null) c.Size = _layout.getBounds(ctx._pc.ClientSize).Size;
				_portal.create(this);
				_portal.addPortlets(portlets);
				_portal.restoreLayout(this);
				// Split sizes that did not fit the control's first size are set once it has its own.
				c.Resize += (o, e) => { if (_portal != null) _portal.restoreLayout(this); };
			}
			return c;
		}

		public override void postInitialize(CreateContext ctx)
		{
			base.postInitialize(ctx);
			if (_scripts != null) foreach (BWScriptWrapper s in _scripts) s.init(this, _session);
			if (_jscripts != null) foreach (BWJScriptWrapper s in _jscripts) s.init(this, _session);
			if (_cscripts != null) foreach (BWCScriptWrapper s in _cscripts) s.init(this);
		}

		/// <summary>
		/// Calls the function of that name in the dialog's scripts; false when none defines it.
		/// </summary>
		internal bool callScript(BWElement sender, string name, object[] args, out object r)
		{
			r = null;
			if (_scripts != null)
			{
				BWScriptWrapper s = Array.Find(_scripts, w => w.hasMethodDef(name));
				if (s != null) { r = s.callMethodBySender(sender ?? this, name, args); return true; }
			}
			if (_jscripts != null)
			{
				BWJScriptWrapper s = Array.Find(_jscripts, w => w.hasMethodDef(name));
				if (s != null) { r = s.callMethodBySender(sender ?? this, name, args); return true; }
			}
			if (_cscripts != null)
			{
				BWCScriptWrapper s = Array.Find(_cscripts, w => w.hasMethodDef(name));
				if (s != null) { r = s.callMethod(name, args); return true; }
			}
			return false;
		}

		/// <summary>
		/// Shows the dialog: a popup's window comes to the front, a root dialog becomes the one that
		/// the view shows.
		/// </summary>
		public void activate()
		{
			if (_ctrl == null) return;
			// A client process's browser empties the view (BWClientProcess.activate); a root dialog goes back in.
			if (_form == null && _ctrl.Parent == null && _session != null && _session.Controller != null)
				_session.Controller.View.Controls.Add(_ctrl);
			if (_form != null)
			{
				_form.Activate();
			}
			else if (_ctrl.Parent != null)
			{
				foreach (Control c in _ctrl.Parent.Controls) c.Visible = c == _ctrl;
				_ctrl.BringToFront();
				if (_container != null) _container.RootDialog = this;
			}
			if (_container != null) _container.CurrentDialog = this;
		}

		/// <summary>
		/// Unmaps and disposes the dialog and closes its window.
		/// </summary>
		public void close()
		{
			BWPrcInfo pi = _session != null ? _session.getProcess(_hPrc) : null;
			if (pi != null && _form != null) pi.unregisterPopupDlg(Id);
			dispose(true);
		}

		public BWElement lookupElement(string id)
		{
			if (string.IsNullOrEmpty(id)) return null;
			// A dotted id is a path below the dialog ("toolbar.item"), as the path-id hotkey copies it.
			string[] path = id.IndexOf('.') < 0 ? new string[] { id } : (Id + "." + id).Split('.');
			BWElement e = getElementByPath(path, 0);
			if (e == null && _portal != null)
			{
				foreach (BWPortlet p in _portal.getAllPortlets())
				{
					e = p.getElementByPath(path, 0);
					if (e != null) break;
				}
			}
			return e;
		}

		public override void dispose(bool full)
		{
			DialogContainer dc = _container;
			_container = null;
			if (dc != null)
			{
				dc.unmapDialog(this);
				if (dc.RootDialog == this) dc.RootDialog = null;
				if (dc.CurrentDialog == this) dc.CurrentDialog = dc.RootDialog;
			}
			if (modal && _owner != null && _owner._ctrl != null) _owner._ctrl.Enabled = true;
			_owner = null;
			if (_portal != null)
			{
				_portal.Dispose();
				_portal = null;
			}
			Control c = _ctrl;
			Form f = _form;
			_form = null;
			base.dispose(full);
			if (c != null && !c.IsDisposed)
			{
				if (c.Parent != null) c.Parent.Controls.Remove(c);
				c.Dispose();
			}
			if (f != null && !f.IsDisposed)
			{
				// Under Mono no window is activated after an owned window closes: the owner takes the focus.
				Form o = f.Owner;
				f.Close();
				if (o != null) o.Focus();
			}
		}
	}
}
