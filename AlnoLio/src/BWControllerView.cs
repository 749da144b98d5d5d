using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace AlnoLio
{
	/// <summary>
	/// The main content area, and the target of the server's commands that name no element: the
	/// dialog-level commands openDialog and closeDialog, and processEvent, which carries the process
	/// events of BWPrcInfo.
	/// </summary>
	public class BWControllerView : Control
	{
		public BWControllerUIIfc UIController { get; set; }
		public BWController Controller { get; set; }

		private BWSession sessionOf(XmlNode cmd)
		{
			int gsid = XMLUtils.getAttrNum(cmd, "gsid", -1);
			return Controller.getSessionByGlobalID(gsid) ?? Controller.CurrentSession;
		}

		/// <summary>
		/// &lt;cmd name="openDialog" ph="hPrc" [owner="dialog id"]&gt;&lt;dialog ...&gt;&lt;/cmd&gt;: a modal dialog, or one with an
		/// owner, opens as a popup window of its process; any other becomes the process's root
		/// dialog in the view.
		/// </summary>
		public void cmd_openDialog(XmlNode cmd, XmlNodeList cmdParams)
		{
			XmlNode dn = XMLUtils.findNode(cmdParams, "dialog");
			BWSession s = sessionOf(cmd);
			if (dn == null || s == null) return;
			BWDialog dlg = BWSysUtils.deserialize<BWDialog>(typeof(BWDialog), dn);
			if (dlg == null) return;
			dlg._dom = dn;
			dlg._hPrc = XMLUtils.getAttrNum(cmd, "ph", -1);
			dlg._container = Controller.DlgContainer;
			BWPrcInfo pi = s.getProcess(dlg._hPrc);
			string owner = XMLUtils.getAttrVal(cmd, "owner", null);
			if (dlg.modal || owner != null) openPopup(s, dlg, pi, owner);
			else openRoot(s, dlg, pi);
		}

		private void openRoot(BWSession s, BWDialog dlg, BWPrcInfo pi)
		{
			DialogContainer dc = Controller.DlgContainer;
			BWDialog prev = pi != null ? pi.Dialog : Array.Find(dc.Dialogs.ToArray(), d => d._hPrc == dlg._hPrc && d._form == null);
			SuspendLayout();
			CreateContext ctx = new CreateContext(null, this, true, s);
			Control c = dlg.createInContext(ctx);
			c.Dock = DockStyle.Fill;
			ctx.applyControls();
			dc.mapDialog(dlg);
			if (pi != null) pi.refDlg(dlg, false);
			else if (prev != null) prev.dispose(true);
			dlg.activate();
			ResumeLayout(true);
			dlg.postInitialize(ctx);
		}

		private void openPopup(BWSession s, BWDialog dlg, BWPrcInfo pi, string owner)
		{
			DialogContainer dc = Controller.DlgContainer;
			BWDialog od = dc.getActiveOwnerDialog(owner ?? "root") ?? dc.RootDialog;
			Form f = new Form();
			f.Text = dlg.Title ?? dlg.Id;
			f.StartPosition = FormStartPosition.CenterParent;
			f.ShowInTaskbar = false;
			CreateContext ctx = new CreateContext(null, f, true, s);
			Control c = dlg.createInContext(ctx);
			f.ClientSize = c.Size;
			c.Dock = DockStyle.Fill;
			ctx.applyControls();
			dlg._form = f;
			dlg._owner = od;
			f.FormClosed += (o, e) => { if (dlg._form != null) { dlg._form = null; dlg.close(); } };
			dc.mapDialog(dlg);
			if (pi != null) pi.registerPopupDlg(dlg.Id, dlg);
			if (dlg.modal && od != null && od._ctrl != null) od._ctrl.Enabled = false;
			Form of = od != null && od._ctrl != null ? od._ctrl.FindForm() : FindForm();
			if (of != null) f.Show(of); else f.Show();
			dlg.activate();
			dlg.postInitialize(ctx);
		}

		/// <summary>
		/// &lt;cmd name="closeDialog" ph="hPrc" [dlg="dialog id"]/&gt;: closes that dialog, or every dialog of
		/// the process of the command's session (another session's process may have the same handle).
		/// </summary>
		public void cmd_closeDialog(XmlNode cmd, XmlNodeList cmdParams)
		{
			DialogContainer dc = Controller.DlgContainer;
			string id = XMLUtils.getAttrVal(cmd, "dlg", null);
			if (id != null)
			{
				dc.closeDialog(id);
				return;
			}
			int ph = XMLUtils.getAttrNum(cmd, "ph", -1);
			BWSession s = sessionOf(cmd);
			foreach (BWDialog d in dc.Dialogs.ToArray())
			{
				if (d._hPrc == ph && d.Session == s) d.close();
			}
		}

		/// <summary>
		/// &lt;cmd name="processEvent" event="processCreated"&gt;&lt;Handle&gt;1&lt;/Handle&gt;...&lt;/cmd&gt;: one of BWPrcInfo's
		/// process events, its parameters as child elements. The session's process list follows
		/// it (commandChanged carries the process's parameters with its CurrentStep), and the UI
		/// controller is told.
		/// </summary>
		public void cmd_processEvent(XmlNode cmd, XmlNodeList cmdParams)
		{
			string name = XMLUtils.getAttrVal(cmd, "event", null);
			BWSession s = sessionOf(cmd);
			if (name == null || s == null) return;
			Hashtable args = new Hashtable();
			foreach (XmlNode n in cmdParams)
			{
				if (n is XmlElement) args[n.LocalName] = n.InnerText.Trim();
			}
			args["gsid"] = s.GlobalID.ToString();
			int ph = int.Parse(args[BWPrcInfo.EVT_PARAM_PH] as string ?? "-1");
			BWPrcInfo pi = s.getProcess(ph);
			switch (name)
			{
				case BWPrcInfo.EVT_PROCESS_CREATED:
				case BWPrcInfo.EVT_PROCESS_STARTED:
				case BWPrcInfo.EVT_PROCESS_UPDATED:
				case BWPrcInfo.EVT_COMMAND_CHANGED:
					if (pi == null && ph > -1)
					{
						pi = new BWPrcInfo(args);
						s.Procs.Add(pi);
					}
					else if (pi != null)
					{
						object tag = pi.Tag;
						pi.assign(new BWPrcInfo(args));
						if (tag != null && !args.ContainsKey("tag")) pi.Tag = tag;
					}
					if (pi != null && (pi.IsCurrent || s._currentProcess == null))
					{
						s._currentProcess = pi;
						BWLog.processChange(pi);
						pi.activate(Controller);
					}
					break;
				case BWPrcInfo.EVT_PROCESS_FINISHED:
					if (s._currentProcess == pi) s._currentProcess = null;
					s.processFinished(ph);
					break;
			}
			UIController.triggerEvent(name, args);
		}

		/// <summary>
		/// The main window's toolbar, as a dialog toolbar's setToolbarItems: &lt;add&gt; toolbar items,
		/// ids in &lt;remove&gt;, &lt;enable&gt;, &lt;disable&gt;, &lt;check&gt;, &lt;uncheck&gt;, and &lt;property name= value=&gt;.
		/// </summary>
		public void cmd_setToolbarItems(XmlNode cmd, XmlNodeList cmdParams)
		{
			BWSession s = sessionOf(cmd);
			string[] ids;
			foreach (XmlNode n in XMLUtils.selectNodes(cmd, "add", "*"))
			{
				BWToolbarElement e = BWToolbar.createItem(n, s);
				if (e != null) UIController.addToolbarItem(e.item);
			}
			if (XMLUtils.trySelectNodeVals(cmd, out ids, "remove", "id")) UIController.removeToolbarItems(ids);
			if (XMLUtils.trySelectNodeVals(cmd, out ids, "enable", "id")) UIController.setToolbarItemsEnabled(true, ids);
			if (XMLUtils.trySelectNodeVals(cmd, out ids, "disable", "id")) UIController.setToolbarItemsEnabled(false, ids);
			if (XMLUtils.trySelectNodeVals(cmd, out ids, "check", "id")) UIController.setToolbarItemsChecked(true, ids);
			if (XMLUtils.trySelectNodeVals(cmd, out ids, "uncheck", "id")) UIController.setToolbarItemsChecked(false, ids);
			foreach (XmlNode n in XMLUtils.selectNodes(cmd, "property"))
			{
				string name = XMLUtils.getAttrVal(n, "name"), value = XMLUtils.getAttrVal(n, "value");
				if (name != null && XMLUtils.trySelectNodeVals(n, out ids, "id")) UIController.setToolbarItemsProperty(name, value, ids);
			}
		}

		/// <summary>
		/// The main window's menu "menu": &lt;add&gt; menu items (mi, mci, msub, msep), ids in &lt;remove&gt;,
		/// &lt;enable&gt;, &lt;disable&gt;, &lt;check&gt; and &lt;uncheck&gt;.
		/// </summary>
		public void cmd_setMenuItems(XmlNode cmd, XmlNodeList cmdParams)
		{
			BWSession s = sessionOf(cmd);
			string menu = XMLUtils.getAttrVal(cmd, "menu", string.Empty);
			string[] ids;
			foreach (XmlNode n in XMLUtils.selectNodes(cmd, "add", "*"))
			{
				BWMenuElement e = BWMenuElement.create(n);
				if (e != null) UIController.addMenuItem(e, menu, s);
			}
			if (XMLUtils.trySelectNodeVals(cmd, out ids, "remove", "id")) UIController.removeMenuItems(ids);
			if (XMLUtils.trySelectNodeVals(cmd, out ids, "enable", "id")) UIController.setMenuItemsEnabled(true, ids);
			if (XMLUtils.trySelectNodeVals(cmd, out ids, "disable", "id")) UIController.setMenuItemsEnabled(false, ids);
			if (XMLUtils.trySelectNodeVals(cmd, out ids, "check", "id")) UIController.setMenuItemsChecked(true, ids);
			if (XMLUtils.trySelectNodeVals(cmd, out ids, "uncheck", "id")) UIController.setMenuItemsChecked(false, ids);
		}
	}
}
