using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// A portal defines all UI relevant portlet information such as styles/themes and all portlet containers.
	/// Since it has to be initialized on every dialog display (the controls can't live outside one), it gets more complex when portlets are inserted, removed and loosely coupled
	/// </summary>
	[XmlType(Namespace= BWXmlNamespace.EXTENDED_HTML, TypeName = @"portal")]
	public class BWPortal : IDisposable {
		public BWPortal() {
			// The delegate is kept in a field so the same instance can be unsubscribed in Dispose.
			_cid = new XmlConfigInitDelegate(configInitChanged);
		}

		[XmlElement("style", Namespace = BWXmlNamespace.EXTENDED_HTML)]
            public BWStyle style;

		[XmlElement("portletcontainer", Namespace = BWXmlNamespace.EXTENDED_HTML)]
            public BWPortletContainer[] conts;
		[XmlElement("portletpane", Namespace = BWXmlNamespace.EXTENDED_HTML)]
            public BWPortletPane topPane;
		[XmlAttribute("defaulttarget")]
            public string defaultTarget;

		[XmlIgnore] public BWPortletDeco portletDeco;
		[XmlIgnore] public BWDialog _dialog;

		XmlConfigInitDelegate _cid;
		Dictionary<string, BWPortletPane> PVDict = new Dictionary<string, BWPortletPane>();
		internal List<Control> _tpCtrls = null;

		void configInitChanged(BWXmlConfig cfg)
		{
			if (portletDeco != null)
				portletDeco.init(style);
		}

		/// <summary>
		/// restore the persisted dimensions
		/// </summary>
		public void restoreLayout(BWDialog dlg)
		{
			// A top pane takes precedence; containers are only used when no top pane is defined.
			if (topPane != null)
			{
				topPane.restoreLayout(this, dlg._ctrl);
			}
			else if (conts != null)
			{
				foreach (BWPortletContainer pc in conts)
				{
					pc.restoreLayout(this, dlg._ctrl);
				}
			}
		}

		/// <summary>
		/// Keeps the layout that the user left in the user's settings, under the dialog's and the
		/// pane's or portlet's id: the sizes of the panes and the view states of the portlets. The
		/// next create and addPortlets take them from there; BWXmlAppSettings.save writes them.
		/// </summary>
		public void storeLayout()
		{
			foreach (BWPortletPane p in panesOf(topPane != null ? new BWPortletPane[] { topPane } : conts))
			{
				if (p.dx != null && layoutPath(p.id, "dx") != null) BWXmlAppSettings.Default.setValue(p.dx, layoutPath(p.id, "dx"));
				if (p.dy != null && layoutPath(p.id, "dy") != null) BWXmlAppSettings.Default.setValue(p.dy, layoutPath(p.id, "dy"));
			}
			foreach (BWPortlet p in getAllPortlets())
			{
				if (layoutPath(p.Id, "vstate") != null) BWXmlAppSettings.Default.setValue(p.VState, layoutPath(p.Id, "vstate"));
			}
		}

		private string[] layoutPath(string id, string key)
		{
			if (_dialog == null || string.IsNullOrEmpty(_dialog.Id) || string.IsNullOrEmpty(id)) return null;
			return new string[] { "portal", _dialog.Id, id, key };
		}

		private T storedValue<T>(T def, string id, string key)
		{
			string[] path = layoutPath(id, key);
			return path != null ? BWXmlAppSettings.Default.getValue(def, path) : def;
		}

		// the given panes and all below them, each before its own
		private static IEnumerable<BWPortletPane> panesOf(IEnumerable<BWPortletPane> ps)
		{
			if (ps == null) yield break;
			foreach (BWPortletPane p in ps)
			{
				yield return p;
				BWPortletContainer c = p as BWPortletContainer;
				if (c != null) foreach (BWPortletPane cp in panesOf(c.panes)) yield return cp;
			}
		}

		// triggered by splitter changes
		public void invalidateLayout()
		{
			if (conts != null)
			{
				foreach (BWPortletContainer pc in conts)
				{
					pc.IsLayoutDirty = true;
				}
			}
		}

		/// <summary>
		/// create and return portal control
		/// </summary>
		public Control create(BWDialog dlg)
		{
			this._dialog = dlg;

			_tpCtrls = new List<Control>();
			foreach (BWPortletPane p in panesOf(topPane != null ? new BWPortletPane[] { topPane } : conts))
			{
				p.dx = storedValue(p.dx, p.id, "dx");
				p.dy = storedValue(p.dy, p.id, "dy");
			}
			BWPortletDeco pdec = dlg.Session._portletDeco;
			if (pdec == null)
				pdec = new BWPortletDeco();
			// A shared decoration from the session is reinitialised with this portal's style.
			pdec.init(this.style);

			portletDeco = pdec;
			pdec.OnConfigChanged += _cid;

			if (this.topPane != null)
			{
				_tpCtrls.Add(this.topPane.create(this, dlg._ctrl));
			}
			else if (this.conts != null)
			{
				foreach (BWPortletContainer c in this.conts)
				{
					_tpCtrls.Add(c.create(this, dlg._ctrl));
				}
			}


			// Assumes at least one root control was created; with neither a top pane nor
			// containers the list is empty and indexing throws.
			BWLog.dbg(string.Format("Register dialog root control: {0}", _tpCtrls[0].Handle));

			return dlg._ctrl;
		}

		public void onConfigChanged(BWPortletDeco pd)
		{
			if (conts != null)
			{
				foreach (BWPortletContainer c in conts)
					c.onConfigChanged(pd);
			}

			if (pd != null)
			{
				pd.init(this.style);

				foreach (BWPortlet p in getAllPortlets())
					p.onConfigChanged(pd);
			}

		}

		public void SuspendLayout()
		{
			if (this.topPane != null)
			{
				this.topPane._ctrl.SuspendLayout();
			}
			else if (this.conts != null)
			{
				foreach (BWPortletContainer c in this.conts)
				{
					c._ctrl.SuspendLayout();

					if (c.panes != null) {
						foreach (BWPortletPane p in c.panes) {
							p._ctrl.SuspendLayout();
						}
					}

				}
			}
		}
		
		/// <summary>
		/// Resumes in reverse nesting order to SuspendLayout: inner panes first, then their
		/// container.
		/// </summary>
		public void ResumeLayout(bool redraw)
		{
			if (this.topPane != null) {
				this.topPane._ctrl.ResumeLayout(redraw);
			}
			else if (this.conts != null)
			{
				foreach (BWPortletContainer c in this.conts)
				{
					if (c.panes != null) {
						foreach (BWPortletPane p in c.panes) {
							p._ctrl.ResumeLayout(redraw);
						}
					}
					c._ctrl.ResumeLayout(redraw);
				}
			}
		}

		public BWPortlet getPortlet(string id)
		{
			foreach (BWPortletPane p in PVDict.Values)
			{
				foreach (Control c in p._ctrl.Controls)
				{
					if (c.Tag is BWPortlet)
					{
						BWPortlet bp = c.Tag as BWPortlet;
						
						// This lookup compares ids case-sensitively, unlike the pane-specific
						// overload.
						if (bp.Id.Equals(id))
							return bp;

					}
				}
			}

			return null;
		}

		public BWPortlet getPortlet(BWPortletPane pp, string id)
		{
			foreach (Control c in pp._ctrl.Controls)
			{
				if (c.Tag is BWPortlet)
				{
					BWPortlet bp = c.Tag as BWPortlet;
					if( BWSysUtils.equalsIgnoreCase(bp.Id, id) )
						return bp;
				}
			}

			return null;
		}

		public BWPortlet[] getPortlets(string target)
		{
			BWPortletPane b;
			List<BWPortlet> v = new List<BWPortlet>();
			
			if (PVDict.TryGetValue(target, out b))
			{
				foreach( Control c in b._ctrl.Controls) 
				{
					if( c.Tag is BWPortlet )
						v.Add(c.Tag as BWPortlet);
				}
			}
			
			return v.ToArray();
		}

		public BWPortlet[] getAllPortlets()
		{
			List<BWPortlet> v = new List<BWPortlet>();
			
			foreach (BWPortletPane b in PVDict.Values)
			{
				foreach( Control c in b._ctrl.Controls ) 
				{
					if( c.Tag is BWPortlet )
						v.Add(c.Tag as BWPortlet);
				}
			}
			
			return v.ToArray();
		}

		public bool registerPane(BWPortletPane pp)
		{
			// Pane ids must be unique; a duplicate id makes Dictionary.Add throw.
			this.PVDict.Add(pp.id, pp);
			
			return true;
		}

		public bool removeAllPortlets()
		{
			foreach( string k in PVDict.Keys)
			{
				removePortlets(k);
			}
			
			return true;
		}

		/*
		 * removes not-sticky portlets that have their "target" attribute set to the given target.
		 */
		public bool removePortlets(string target)
		{
			BWPortletPane p;
			
			if (PVDict.TryGetValue(target, out p)) {
				List<Control> ck = null;
				int nsc = 0;				
				foreach (Control c in p._ctrl.Controls)
				{
					BWPortlet bp = c.Tag as BWPortlet;
					if( bp != null )
					{
						if (bp.Mode != BWPortlet.ViewMode.sticky)
						{
							if (ck == null) ck = new List<Control>();
							ck.Add(c);
						} else {
							nsc++;
						}
					}
				}

				// clear all
				if (nsc == 0)
				{
					if (ck != null)
						foreach (Control c in ck)
							BWCtrl.disposeCtrl(c);
					p._ctrl.Controls.Clear();
					BWResponseContext.Current.pushInvalidate(p._ctrl);
				}
				// just remove the ones from the list
				else if (ck != null) {
					p._ctrl.SuspendLayout();
					foreach (Control c in ck)
					{
						BWCtrl.disposeCtrl(c);
					}
					p._ctrl.ResumeLayout(true);
					p._ctrl.Update();
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		// collect all fitting portlets
		private int getControls(ref List<Control> lst, BWPortletPane pp, params string[] ids)
		{
			lst.Clear();
			foreach (string id in ids)
			{
                // Looks up child controls by their Name, matching the given ids; unknown ids are
                // skipped.
                Control c = pp._ctrl.Controls[id];

				if( c != null )
					lst.Add(c);
			}
			return lst.Count;
		}

		public bool removePortletIds(params string[] ids)
		{
			List<Control> lst = new List<Control>();

			bool UPDATE = true;

			foreach (BWPortletPane p in PVDict.Values)
			{
				int num = getControls(ref lst, p, ids);

				// nothing to do for the others
				if (num == 0) continue;

				if (UPDATE) p._ctrl.SuspendLayout();

				// finally remove from the panel
				foreach (Control k in lst)
					BWCtrl.disposeCtrl(k);

				if (UPDATE)
				{
					p._ctrl.ResumeLayout(true);
					p._ctrl.Update();
				}
			}

			return true;
		}

		/// <summary>
		/// update existing portlets (e.g. animated content in narrow pane)
		/// Also note that the dictionary holds the portlets per physical pane as they change over stack operations
		/// </summary>
		/// <param name="pp"></param>
		public void updatePortlets(List<BWPortlet> pp)
		{
			foreach( BWPortlet p in pp)
			{
				BWPortletPane pc = getPortletTarget(p, true);

				if( pc != null )
				{
					BWPortlet prev = getPortlet(pc, p.Id);

					if( prev != null )
					{
						prev.updateContent(p);
					}
				}
			}
		}

		/// <summary>
		/// add portlets to the portal preserving the order inside of one pane
		/// in case of duplicates, the ids will merely be updated.
		/// </summary>
		/// <param name="pp"></param>
		public void addPortlets(List<BWPortlet> pp)
		{
			// sort according to pane
			Dictionary<BWPortletPane, List<BWPortlet>> hm = new Dictionary<BWPortletPane, List<BWPortlet>>();

			foreach (BWPortlet p in pp)
			{
				p.VState = storedValue(p.VState, p.Id, "vstate");
				BWPortletPane pc = getPortletTarget(p, true);
				
				if( pc != null )
				{
					List<BWPortlet> lst;

					if( hm.TryGetValue(pc,out lst) )
					{
						lst.Add(p);
					}
					else
					{
						lst = new List<BWPortlet>();
						lst.Add(p);
						hm.Add(pc, lst);
					}
				}
			}

			foreach (BWPortletPane pc in hm.Keys)
			{
				List<BWPortlet> lst;
				if( hm.TryGetValue(pc,out lst))
				{
					pc._ctrl.SuspendLayout();
					
					foreach (BWPortlet p in lst)
					{
						// test if already present
						BWPortlet prev = getPortlet(pc, p.Id);

						if( prev != null )
						{
							if( p.updateExisting )
							{
								prev.updateContent(p);
							}
							else
							{
							    // get the pos and delete previous
                                int pos = pc._ctrl.Controls.IndexOf(prev._ctrl);
							    if(pos > -1)
							    {
                                    prev.dispose(true);
							        p.createControl(this, false, pos);
							    }
							}
						}
						else
						{
							p.createControl(this, false, -1);
						}
					}
					
					pc._ctrl.ResumeLayout(true);

					foreach (BWPortlet p in lst)
					{
						if (p._ctrl != null)
							p._ctrl.Visible = true;
					}
					
					pc._ctrl.Update();

					BWResponseContext.Current.pushInvalidate(pc._ctrl);
				}
			}
			
			// Post-initialisation runs for every portlet passed in, including those that were only
			// updated.
			foreach (BWPortlet p in pp)
			{
				CreateContext ctx = new CreateContext(p, p._ctrl, true, p.Session);
				p.postInitialize(ctx);
			}
		}

		public void addPortletsAtRuntime(params BWPortlet[] pa)
		{
			foreach (BWPortlet p in pa)
				addPortlet(p, true);
		}

		/// <summary>
		/// add a portlet during runtime.
		/// if the portlet exists (same id), it is first removed and than substituted with the new instance
		/// </summary>
		/// <param name="p"></param>
		public bool addPortlet(BWPortlet p, bool initVis)
		{
			BWPortletPane pc = getPortletTarget(p, true);

			if (pc != null)
			{
				
				BWPortlet prev = getPortlet(pc, p.Id);

				if (prev != null)
				{
					// The new portlet is inserted at the index of the one it replaces.
					int pos = prev._ctrl.Parent.Controls.IndexOf(prev._ctrl);

					prev._ctrl.Parent.SuspendLayout();
					prev.dispose(true);
					p.createControl(this, initVis, pos);
					p._ctrl.Parent.ResumeLayout(true);

					return true;
				}
			}

			// With no previous portlet it is appended; false means nothing was replaced.
			p.createControl(this, initVis, -1);

			return false;
		}

		/// <summary>
		/// remove a specific portlet
		/// </summary>
		/// <param name="target"></param>
		/// <param name="id"></param>
		public bool removePortlet(string target, string id)
		{
			BWPortletPane pc;
			if (PVDict.TryGetValue(target, out pc))
			{
				foreach (Control c in pc._ctrl.Controls)
				{
                    BWPortlet bp = c.Tag as BWPortlet;
                    if (bp != null)
					{
						if (BWSysUtils.equalsIgnoreCase(id, bp.Id))
						{
                            BWCtrl.disposeCtrl(c);
							return true;
						}
					}
				}
			}

			return false;
		}

		public bool tryGetPortletTarget(BWPortlet p, out BWPortletPane pp)
		{
	    	pp = null;

			foreach (string t in p.Targets)
			{
				if (PVDict.TryGetValue(t, out pp))
					return true;
			}

			// The default target is only consulted after none of the portlet's own targets matched
			// a registered pane.
			if( this.defaultTarget != null)
			{
				if (PVDict.TryGetValue(defaultTarget, out pp)) 
				{
					BWLog.warning("Portlet target fallback: " + p.Id+"->"+defaultTarget, null);
				}
			}

			return (pp != null);
		}

		/// <summary>
		/// returns the target pane for a given portlet
		/// </summary>
		/// <param name="p"></param>
		public BWPortletPane getPortletTarget(BWPortlet p, bool raise)
		{
	    	BWPortletPane pp;
	    	
			if (!tryGetPortletTarget(p, out pp))
			{
				if (raise)
				{
					// end location from provided target set not found
					string msg = string.Format("Invalid portlet target: {0} in: {1}", p.Target, p.Id);
					throw new Exception(msg);
				}

			}
			
			return pp;
		}

		/// <summary>
		/// the portlet was created from its control using a second step from preinitialization
		/// </summary>
		/// <param name="p"></param>
		public bool registerPortlet(BWPortlet p, Control c, int ci)
		{
			// A portlet can be registered once; a second attempt or an unresolved pane ends in
			// fatalError.
			if (p._ctrl == null)
			{
				p._ctrl = c;
				p._ctrl.Tag = p;
				p.WeakParent = _dialog;
				p._session = _dialog.Session;

				// fetch the container
				BWPortletPane pp = getPortletTarget(p, true);
				// and insert into its panel
				
				if( pp != null)
				{
					pp._ctrl.Controls.Add(p._ctrl);
					// An index of -1 leaves the control appended at the end.
					if (ci > -1)
						pp._ctrl.Controls.SetChildIndex(p._ctrl, ci);
					return true;
				}
			}

			BWSysUtils.fatalError("Portlet registration failed: " + p.Id);
			
			return false;
		}

		/// <summary>
		/// dispose down to control level
		/// </summary>
		public void Dispose() {

			if (portletDeco != null)
			{
				// Unsubscribing stops a shared decoration from calling back into a disposed
				// portal.
				portletDeco.OnConfigChanged -= _cid;
				portletDeco = null;
			}

			foreach( BWPortletPane pp in PVDict.Values)
			{
				pp.Dispose();
			}

			PVDict.Clear();
			this.topPane = null;
			this._dialog = null;
			

			if (_tpCtrls != null)
			{
				_tpCtrls.Clear();
				_tpCtrls = null;
			}
		}
	}
}
