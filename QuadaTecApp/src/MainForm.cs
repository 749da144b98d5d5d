using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AlnoLio;
using BWXmlRpcClient;

namespace QuadaTecApp
{
	/// <summary>
	/// The main window and the controller's UI: menu and toolbar (with the items that the server
	/// adds), the process tabs, the view that shows the dialogs, and a status bar with status text,
	/// progress and the connection.
	/// </summary>
	public class MainForm : Form, BWControllerUIIfc
	{
		private readonly MenuStrip _menu = new MenuStrip();
		private readonly ToolStripMenuItem _mFile = new ToolStripMenuItem("&Datei");
		private readonly ToolStripMenuItem _mProcesses = new ToolStripMenuItem("&Prozesse");
		private readonly ToolStripMenuItem _mLogout = new ToolStripMenuItem("&Abmelden");
		private readonly ToolStripMenuItem _mExit = new ToolStripMenuItem("&Beenden");
		private readonly ToolStrip _toolbar = new ToolStrip();
		private readonly ToolStripButton _tbBack = new ToolStripButton("Zurück");
		private readonly ToolStripButton _tbCancel = new ToolStripButton("Abbrechen");
		private readonly BWExtTabStrip _tabs = new BWExtTabStrip();
		private readonly BWControllerView _view = new BWControllerView();
		private readonly StatusStrip _status = new StatusStrip();
		private readonly ToolStripStatusLabel _stText = new ToolStripStatusLabel();
		private readonly ToolStripProgressBar _stProgress = new ToolStripProgressBar();
		private readonly ToolStripStatusLabel _stConn = new ToolStripStatusLabel();
		private readonly Dictionary<string, BWExtTab> _prcTabs = new Dictionary<string, BWExtTab>();
		private readonly BWController _ctrl;
		private bool _exiting;
		private int _inactive;
		private string _loginUrl;

		public BWController Controller { get { return _ctrl; } }

		public MainForm()
		{
			Text = "QuadaTec";
			ClientSize = new Size(900, 600);
			_mLogout.Click += (o, e) => logout();
			_mExit.Click += (o, e) => exit();
			_mFile.DropDownItems.AddRange(new ToolStripItem[] { _mProcesses, new ToolStripSeparator(), _mLogout, _mExit });
			_menu.Items.Add(_mFile);
			_tbBack.Name = "back";
			_tbCancel.Name = "cancel";
			_tbBack.Click += (o, e) => { BWPrcInfo pi = currentProcess(); if (pi != null && !pi.isModalPopup()) pi.back(_ctrl); };
			_tbCancel.Click += (o, e) => { BWPrcInfo pi = currentProcess(); if (pi != null && !pi.isModalPopup()) pi.cancel(_ctrl); };
			_toolbar.Items.AddRange(new ToolStripItem[] { _tbBack, _tbCancel, new ToolStripSeparator() });
			_tabs.Tabs.OnSelectRequest += selectTab;
			_tabs.Tabs.OnCloseRequest += closeTab;
			_stText.Spring = true;
			_stText.TextAlign = ContentAlignment.MiddleLeft;
			_stProgress.Visible = false;
			_status.Items.AddRange(new ToolStripItem[] { _stText, _stProgress, _stConn });
			_view.Dock = DockStyle.Fill;
			// A closed dialog that held the focus leaves none under Mono: the window takes it, so its keys keep working.
			_view.ControlRemoved += (o, e) => BeginInvoke((MethodInvoker)delegate { if (!ContainsFocus) Focus(); });
			Controls.Add(_view);
			Controls.Add(_tabs);
			Controls.Add(_toolbar);
			Controls.Add(_menu);
			Controls.Add(_status);
			MainMenuStrip = _menu;
			_ctrl = new BWController(this, _view);
			setConnectedState(false);
		}

		/// <summary>
		/// The window's bounds and state as the last run left them.
		/// </summary>
		public void restoreView()
		{
			Rectangle r = BWXmlAppSettings.Default.getViewBounds(Rectangle.Empty);
			if (!r.IsEmpty)
			{
				StartPosition = FormStartPosition.Manual;
				Bounds = r;
			}
			FormWindowState st = BWXmlAppSettings.Default.getViewState(FormWindowState.Normal);
			WindowState = st == FormWindowState.Minimized ? FormWindowState.Normal : st;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (WindowState == FormWindowState.Normal) BWXmlAppSettings.Default.storeView(this);
			else
			{
				BWXmlAppSettings.Default.setViewState(WindowState);
				BWXmlAppSettings.Default.save();
			}
			_exiting = true;
			if (_ctrl.MainSession != null) _ctrl.logout(BWSession.LogoutState.UserClose);
			base.OnFormClosing(e);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			Control focus = null;
			BWSysUtils.getFocusedControl(this, ref focus);
			if (BWHotKeyHook.process(this, focus ?? ActiveControl, keyData)) return true;
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void ui(MethodInvoker d)
		{
			if (IsDisposed) return;
			if (InvokeRequired) BeginInvoke(d);
			else d();
		}

		private void uiSync(MethodInvoker d)
		{
			if (IsDisposed) return;
			if (InvokeRequired) base.Invoke(d);
			else d();
		}

		private void setConnectedState(bool connected)
		{
			_mProcesses.Enabled = connected;
			_mLogout.Enabled = connected;
			_tbBack.Enabled = connected;
			_tbCancel.Enabled = connected;
		}

		#region login
		/// <summary>
		/// Asks for server, user, password and language and logs in on a worker thread, so that the
		/// window shows the server's update progress meanwhile; a failed login asks again with the
		/// server and user that were typed.
		/// </summary>
		public void showLogin(string url = null, string user = null)
		{
			if (_exiting || IsDisposed) return;
			url = url ?? BWXmlAppSettings.Default.getValue(BWConfig.Com.getValue("http://127.0.0.1:8090/", "xmlrpc", "server"), "login", "url");
			user = user ?? BWXmlAppSettings.Default.getValue(string.Empty, "login", "user");
			using (LoginDlg d = new LoginDlg(url, user))
			{
				if (d.ShowDialog(this) != DialogResult.OK)
				{
					exit();
					return;
				}
				setBusy("Anmeldung an " + d.Url + " ...");
				string u = d.Url, us = d.User, pw = d.Password;
				BWLang.Code lang = d.Lang;
				new Thread(() => login(u, us, pw, lang)) { IsBackground = true }.Start();
			}
		}

		/// <summary>
		/// The security token of the start's -token= argument goes with the login; the trusted and
		/// slave sessions log in with it.
		/// </summary>
		private void login(string url, string user, string passwd, BWLang.Code lang)
		{
			string token;
			BWRuntime.getArgDict().TryGetValue("-token", out token);
			BWSession s = _ctrl.login(url, user, passwd, (int)lang, null, token);
			ui(delegate
			{
				setIdle();
				if (s == null)
				{
					showLogin(url, user);
					return;
				}
				_loginUrl = url;
				updateUserData(passwd, user, false, false);
				setConnectedState(true);
				s.OnPrcBusy += setPrcBusy;
				fillProcessMenu(s);
			});
		}

		/// <summary>
		/// The Processes menu lists the processes that the server offers; choosing one starts it.
		/// </summary>
		private void fillProcessMenu(BWSession s)
		{
			_mProcesses.DropDownItems.Clear();
			ClassList cl = s.getAvailableProcesses("*");
			if (cl == null || cl.Classes == null) return;
			foreach (ClassInfo ci in cl.Classes)
			{
				ToolStripMenuItem mi = new ToolStripMenuItem(ci.Name) { Name = "prc_" + ci.ID, ToolTipText = ci.Description };
				string id = ci.ID;
				mi.Click += (o, e) => s.startProcess(id, null);
				_mProcesses.DropDownItems.Add(mi);
			}
		}

		private void logout()
		{
			new Thread(() => _ctrl.logout(BWSession.LogoutState.UserLogout)) { IsBackground = true }.Start();
		}

		private void exit()
		{
			_exiting = true;
			_ctrl.exit();
		}
		#endregion

		#region process tabs
		private static string tabKey(Hashtable args)
		{
			return args["gsid"] + "_" + args[BWPrcInfo.EVT_PARAM_PH];
		}

		private BWPrcInfo currentProcess()
		{
			BWExtTab t = _tabs.Tabs.getTab(x => x.IsSelected);
			if (t != null) return t.CurrentProcess;
			return _ctrl.CurrentSession != null ? _ctrl.CurrentSession.CurrentProc : null;
		}

		private bool selectTab(BWExtTab t)
		{
			BWPrcInfo pi = t.CurrentProcess;
			if (pi == null) return false;
			pi.select(_ctrl);
			pi.activate(_ctrl);
			return true;
		}

		/// <summary>
		/// A process that is busy (a command of it pending at the server, or busy inside) shows the
		/// wait mark on its tab.
		/// </summary>
		private void setPrcBusy(BWPrcInfo pi, bool state, TabBusyLevel level)
		{
			ui(delegate { if (pi != null) _tabs.Tabs.setBusy(state, level, t => t != null && t.CurrentProcess == pi); });
		}

		private bool closeTab(BWExtTab t)
		{
			if (t.CurrentProcess != null && !t.CurrentProcess.isModalPopup()) t.CurrentProcess.closeRequest(_ctrl);
			return false;
		}

		/// <summary>
		/// Process events: a tab for each process that is a tab item (named and iconed after it), the
		/// current one selected and in the title; a finished process's tab goes. A changed command
		/// shows the process's current step, an error its name and details, and the server's
		/// session events the session's start and end in the status bar. The process's data:
		/// dataAvailable offers it to save as a file, requestData asks for a file to send.
		/// </summary>
		public void triggerEvent(string name, Hashtable args)
		{
			ui(delegate
			{
				string key = tabKey(args);
				BWExtTab t;
				_prcTabs.TryGetValue(key, out t);
				switch (name)
				{
					case BWPrcInfo.EVT_PROCESS_CREATED:
					case BWPrcInfo.EVT_PROCESS_STARTED:
					case BWPrcInfo.EVT_PROCESS_UPDATED:
					case BWPrcInfo.EVT_COMMAND_CHANGED:
						BWSession s = _ctrl.getSessionByGlobalID(int.Parse(args["gsid"].ToString()));
						// A client process (BWClientProcess) hands itself on; the server's are the session's.
						BWPrcInfo pi = args["Instance"] as BWPrcInfo;
						if (pi == null && s != null) pi = s.getProcess(int.Parse(args[BWPrcInfo.EVT_PARAM_PH] as string ?? "-1"));
						if (pi == null || !pi.isTabItem()) return;
						if (t == null)
						{
							t = new BWExtTab(pi.DspName);
							_prcTabs[key] = t;
							_tabs.Tabs.add(t);
						}
						t.CurrentProcess = pi;
						t.Text = pi.DspName;
						if (!string.IsNullOrEmpty(pi.IconSrc) && s != null) t.BackgroundImage = pi.getImage(s);
						if (!pi.IsCurrent) break;
						_tabs.Tabs.select(true, x => x == t);
						setTitle(pi.DspName);
						showStep(pi);
						break;
					case BWPrcInfo.EVT_PROCESS_FINISHED:
						if (t != null)
						{
							_prcTabs.Remove(key);
							_tabs.Tabs.removeAll(x => x == t);
							t.Dispose();
						}
						if (_prcTabs.Count == 0) setTitle(null);
						showStep(currentProcess());
						break;
					case BWPrcInfo.EVT_ERROR:
						setProcError(args[BWPrcInfo.EVT_PARAM_ERR_NAME] + ": " + args[BWPrcInfo.EVT_PARAM_ERR_DET]);
						break;
					case BWPrcInfo.EVT_SESSION_STARTED:
						setProcStatus("Sitzung " + args[BWPrcInfo.EVT_PARAM_SID] + " gestartet (" + args[BWPrcInfo.EVT_PARAM_DISP_NAME] + ")");
						break;
					case BWPrcInfo.EVT_SESSION_FINISHED:
						setProcStatus("Sitzung " + args[BWPrcInfo.EVT_PARAM_SID] + " beendet");
						break;
					case BWPrcInfo.EVT_DATA_AVAILABLE:
						offerProcessData(new BWPrcInfo(args));
						break;
					case BWPrcInfo.EVT_REQUEST_DATA:
						requestProcessData(new BWPrcInfo(args));
						break;
				}
			});
		}

		/// <summary>
		/// The status bar shows the selected process's current step, nothing for none.
		/// </summary>
		private void showStep(BWPrcInfo pi)
		{
			setProcStatus(pi != null && pi.CurrentStep.Length > 0 ? pi.DspName + ": " + pi.CurrentStep : string.Empty);
		}
		#endregion

		#region process data
		/// <summary>
		/// A file up to this size goes to the server in one setProcessData, a larger one in chunks of
		/// this size with sendFileChunk.
		/// </summary>
		public const int CHUNK_SIZE = 256 * 1024;

		private static string fileFilter(int dataFmt)
		{
			string all = "Alle Dateien (*.*)|*.*";
			if (dataFmt == (int)BWProcData.Code.PDF) return "PDF-Dateien (*.pdf)|*.pdf|" + all;
			return dataFmt >= (int)BWProcData.Code.XML_USER && dataFmt <= (int)BWProcData.Code.XML_PRODUCTSTATE ? "XML-Dateien (*.xml)|*.xml|" + all : all;
		}

		/// <summary>
		/// dataAvailable: the event's Data names the data (its id); it is fetched with getProcessData
		/// and offered to save as a file.
		/// </summary>
		private void offerProcessData(BWPrcInfo pi)
		{
			BWSession s = _ctrl.getSessionByGlobalID(pi.GSID);
			if (s == null) return;
			string id = Encoding.UTF8.GetString(pi.Data);
			DataStruct d = s.getProcessData(pi.ProcessHandle, pi.DataFmt, string.Empty, id);
			if (d == null || d.Data == null)
			{
				setProcError("Keine Daten vom Server: " + id);
				return;
			}
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Title = "Daten speichern";
				dlg.Filter = fileFilter(pi.DataFmt);
				dlg.FileName = string.IsNullOrEmpty(d.ID) ? id : d.ID;
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				try
				{
					File.WriteAllBytes(dlg.FileName, d.Data);
					setProcStatus(string.Format("Gespeichert: {0} ({1} Bytes)", dlg.FileName, d.Data.Length));
				}
				catch (Exception x)
				{
					setProcError("Nicht gespeichert: " + x.Message);
				}
			}
		}

		/// <summary>
		/// requestData: the user picks a file, which is sent to the process on a worker thread.
		/// </summary>
		private void requestProcessData(BWPrcInfo pi)
		{
			BWSession s = _ctrl.getSessionByGlobalID(pi.GSID);
			if (s == null) return;
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Title = "Datei senden";
				dlg.Filter = fileFilter(pi.DataFmt);
				if (dlg.ShowDialog(this) != DialogResult.OK) return;
				string path = dlg.FileName;
				int ph = pi.ProcessHandle, fmt = pi.DataFmt;
				setBusy("Senden: " + path);
				new Thread(() =>
				{
					bool ok;
					try { ok = sendProcessFile(s, ph, path, fmt, setProcProgress); }
					catch (Exception x) { BWLog.warning("File not sent: " + path, x); ok = false; }
					setIdle();
					if (ok) setProcStatus(string.Format("Gesendet: {0} ({1} Bytes)", path, new FileInfo(path).Length));
					else setProcError("Nicht gesendet: " + path);
				}) { IsBackground = true }.Start();
			}
		}

		/// <summary>
		/// Sends a file to the process: up to CHUNK_SIZE in one setProcessData, a larger one in
		/// chunks with sendFileChunk (one file handle, each chunk's offset and length, the last one
		/// marked ready). progress gets the percentage sent. False when the server refused a part.
		/// </summary>
		public static bool sendProcessFile(BWSession s, int hPrc, string path, int dataFmt, Action<int> progress)
		{
			long total = new FileInfo(path).Length;
			if (total <= CHUNK_SIZE) return s.setProcessData(hPrc, File.ReadAllBytes(path), dataFmt) >= 0;
			string hFile = Guid.NewGuid().ToString("N");
			byte[] buf = new byte[CHUNK_SIZE];
			using (FileStream fs = File.OpenRead(path))
			{
				int offset = 0, n;
				while ((n = fs.Read(buf, 0, buf.Length)) > 0)
				{
					byte[] chunk = buf;
					if (n < buf.Length) Array.Resize(ref chunk, n);
					if (s.sendFileChunk(hPrc, hFile, path, offset, n, total.ToString(), offset + n >= total, chunk) < 0) return false;
					offset += n;
					if (progress != null) progress((int)(100L * offset / total));
				}
			}
			return true;
		}
		#endregion

		#region BWControllerUIIfc
		public void setIdle()
		{
			ui(delegate { Cursor = Cursors.Default; _stText.Text = "Bereit"; _stProgress.Visible = false; });
		}

		public void setBusy(string cmnt)
		{
			ui(delegate { Cursor = Cursors.WaitCursor; _stText.Text = cmnt; });
		}

		/// <summary>
		/// The server ended the session or no longer knows it: the window says so, then the logout
		/// of what is left brings the login back. Deferred, so that the controller has finalized the
		/// session first.
		/// </summary>
		public void sessionDied()
		{
			if (IsDisposed) return;
			BeginInvoke((MethodInvoker)delegate
			{
				if (_exiting) return;
				_stConn.Text = "Sitzung beendet";
				MessageBox.Show(this, "Die Sitzung wurde vom Server beendet oder ist ihm nicht mehr bekannt.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				logout();
			});
		}

		public void setComBusy(bool busy)
		{
			ui(delegate { UseWaitCursor = busy; });
		}

		public void setProcStatus(string status) { ui(delegate { _stText.Text = status; _stText.ForeColor = SystemColors.ControlText; }); }

		public void setProcProgress(int perc)
		{
			ui(delegate
			{
				_stProgress.Visible = perc >= 0 && perc < 100;
				_stProgress.Value = Math.Max(0, Math.Min(100, perc));
			});
		}

		public void setProcError(string error) { ui(delegate { _stText.Text = error; _stText.ForeColor = Color.Red; }); }

		public void addToolbarItem(ToolStripItem i)
		{
			ui(delegate
			{
				if (!_toolbar.Items.ContainsKey(i.Name)) _toolbar.Items.Add(i);
			});
		}

		/// <summary>
		/// The items of these ids at every level (Mono's Find(id, true) doesn't search drop-downs).
		/// </summary>
		private void eachItem(ToolStripItemCollection col, string[] ids, Action<ToolStripItem> a)
		{
			foreach (ToolStripItem i in new ArrayList(col))
			{
				if (Array.IndexOf(ids, i.Name) >= 0) a(i);
				if (i is ToolStripDropDownItem) eachItem(((ToolStripDropDownItem)i).DropDownItems, ids, a);
			}
		}

		public void setToolbarItemsEnabled(bool enabled, params string[] ids) { ui(delegate { eachItem(_toolbar.Items, ids, i => i.Enabled = enabled); }); }

		public void setToolbarItemsChecked(bool state, params string[] ids)
		{
			ui(delegate { eachItem(_toolbar.Items, ids, i => { if (i is ToolStripButton) ((ToolStripButton)i).Checked = state; }); });
		}

		public void setToolbarItemsProperty(string name, string value, params string[] ids)
		{
			ui(delegate { eachItem(_toolbar.Items, ids, i => BWSysUtils.setProperty(name, value, i)); });
		}

		public void removeToolbarItems(params string[] ids) { ui(delegate { eachItem(_toolbar.Items, ids, i => _toolbar.Items.Remove(i)); }); }

		/// <summary>
		/// A server menu item goes into the top-level menu named subKey, made when it is missing.
		/// </summary>
		public void addMenuItem(BWMenuElement elem, string subKey, BWSession s)
		{
			ui(delegate
			{
				ToolStripMenuItem sub = _menu.Items[subKey] as ToolStripMenuItem;
				if (sub == null)
				{
					sub = new ToolStripMenuItem(subKey) { Name = subKey };
					_menu.Items.Add(sub);
				}
				elem.Session = s;
				elem.createItem(sub.DropDownItems, null);
			});
		}

		public void setMenuItemsEnabled(bool enabled, params string[] ids) { ui(delegate { eachItem(_menu.Items, ids, i => i.Enabled = enabled); }); }

		public void setMenuItemsChecked(bool check, params string[] ids)
		{
			ui(delegate { eachItem(_menu.Items, ids, i => { if (i is ToolStripMenuItem) ((ToolStripMenuItem)i).Checked = check; }); });
		}

		public void removeMenuItems(params string[] ids)
		{
			ui(delegate { eachItem(_menu.Items, ids, i => { if (i.OwnerItem is ToolStripMenuItem) ((ToolStripMenuItem)i.OwnerItem).DropDownItems.Remove(i); else _menu.Items.Remove(i); }); });
		}

		public void showStatus(string status) { setProcStatus(status); }

		public void showError(string error)
		{
			ui(delegate { MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Error); });
		}

		public void setTitle(string title) { ui(delegate { Text = string.IsNullOrEmpty(title) ? "QuadaTec" : "QuadaTec - " + title; }); }

		public void setLogo(Image logo)
		{
			ui(delegate
			{
				try { Icon = Icon.FromHandle(new Bitmap(logo).GetHicon()); }
				catch (Exception x) { BWLog.warning("logo not shown", x); }
			});
		}

		public void setConnected(string uri) { ui(delegate { _stConn.Text = "Verbunden: " + uri; _stConn.ForeColor = SystemColors.ControlText; }); }

		public void showConnectionInfo(string uri, long sid) { ui(delegate { _stConn.Text = uri + " (Sitzung " + sid + ")"; }); }

		public void showConnectionError(string error) { ui(delegate { _stConn.Text = error; _stConn.ForeColor = Color.Red; }); }

		/// <summary>
		/// Says why the login failed; the login thread waits until the message is closed.
		/// </summary>
		public void handleLoginError(BWError.Code error)
		{
			string[] par = new string[] { "Anmeldung fehlgeschlagen", error.ToString() };
			BWError.getErrorTitleAndText(error.ToString(), ref par);
			uiSync(delegate
			{
				setIdle();
				showConnectionError(par[0]);
				MessageBox.Show(this, par[1], par[0], MessageBoxButtons.OK, MessageBoxIcon.Warning);
			});
		}

		public bool needsButtonRenderPatch() { return false; }

		/// <summary>
		/// Keeps the server address as given (a load balancer's, not the real server's) and the user
		/// for the next start; the password is not kept.
		/// </summary>
		public void updateUserData(string passwd, string user, bool auto, bool restart)
		{
			BWSession s = _ctrl.MainSession;
			if (s != null) BWXmlAppSettings.Default.setValue(_loginUrl ?? s.Uri, "login", "url");
			BWXmlAppSettings.Default.setValue(user, "login", "user");
			BWXmlAppSettings.Default.save();
		}

		public void loggedOut()
		{
			ui(delegate
			{
				clearSession();
				_stConn.Text = "Abgemeldet";
				if (!_exiting && Visible) showLogin();
			});
		}

		private void clearSession()
		{
			foreach (BWExtTab t in _prcTabs.Values) t.Dispose();
			_prcTabs.Clear();
			_tabs.Tabs.clear();
			_mProcesses.DropDownItems.Clear();
			setConnectedState(false);
			setTitle(null);
		}

		/// <summary>
		/// The inactivity lock: the window is locked until the user's password reactivates the
		/// session; cancelling logs out.
		/// </summary>
		public void setInactive()
		{
			ui(delegate
			{
				BWSession s = _ctrl.MainSession;
				if (s == null || Interlocked.Exchange(ref _inactive, 1) == 1) return;
				_view.Enabled = false;
				try
				{
					while (true)
					{
						string pw = LoginDlg.askPassword(this, s.User);
						if (pw == null)
						{
							logout();
							return;
						}
						if (s.reactivate(pw)) return;
						MessageBox.Show(this, "Das Passwort ist falsch.", "Sperre", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
				finally
				{
					_view.Enabled = true;
					_inactive = 0;
				}
			});
		}
		#endregion
	}
}
