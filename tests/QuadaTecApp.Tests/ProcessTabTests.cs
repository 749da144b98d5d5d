using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlnoLio;
using QuadaTecApp;
using Xunit;

// One main controller per process: the window tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProcessTabTests
{
	private static bool waitFor(Func<bool> cond)
	{
		return AppServer.waitFor(() => { Application.DoEvents(); return cond() && AppServer.idle(); });
	}

	private static void click(BWExtTab t, int x)
	{
		typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(t, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, t.Height / 2, 0) });
	}

	/// <summary>
	/// The main window's process tabs follow the stand-in's process events: each started process
	/// gets a tab with its name and icon, the newest selected; a modal popup disables its owner
	/// until it closes, and then the main window has the keys again (F7 gives handleFuncKey); Next
	/// and Back (B_PRV) change the step; a tab click selects its process (selectProcess);
	/// Ctrl+Shift+P, Cancel (B_CAN) and a tab's close button (cancelProcess) end processes, and each
	/// tab goes with its dialog.
	/// </summary>
	[Fact]
	public void TabsFollowTheProcessLifeCycle()
	{
		using (AppServer srv = new AppServer())
		{
			MainForm f = Program.boot();
			f.Show();
			BWController c = f.Controller;
			BWSession s = c.login(srv.Url, "demo", "demo", 0, null, null);
			BWExtTabContainer tabs = f.Controls.OfType<BWExtTabStrip>().Single().Tabs;
			Func<BWExtTab[]> all = () => tabs.Controls.Cast<Control>().SelectMany(x => x.Controls.OfType<BWExtTab>()).ToArray();
			Func<string> dlg = () => c.DlgContainer.CurrentDialog != null ? c.DlgContainer.CurrentDialog.Id : null;
			ToolStripItem[] tb = f.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).ToArray();

			string[] ids = { "hello", "counter", "wizard" };
			for (int i = 0; i < ids.Length; i++)
			{
				s.startProcess(ids[i], null);
				Assert.True(waitFor(() => all().Length == i + 1), ids[i]);
			}
			Assert.True(waitFor(() => dlg() == "dlgWizard1"), "step 1 " + dlg());
			Assert.Equal(new[] { "Hello", "Counter", "Wizard" }, all().Select(t => t.Text));
			Assert.All(all(), t => Assert.NotNull(t.BackgroundImage));
			Assert.True(all()[2].IsSelected);

			BWDialog wiz = c.DlgContainer.CurrentDialog;
			((Button)wiz.lookupElement("btnDetails")._ctrl).PerformClick();
			Assert.True(waitFor(() => dlg() == "dlgDetails"), "step 2 " + dlg());
			Assert.False(wiz._ctrl.Enabled);
			((Button)c.DlgContainer.CurrentDialog.lookupElement("btnClose")._ctrl).PerformClick();
			Assert.True(waitFor(() => wiz._ctrl.Enabled && c.DlgContainer.getDialog("dlgDetails") == null), "step 3 " + dlg());
			Control focus = null;
			BWSysUtils.getFocusedControl(f, ref focus);
			Message k = Message.Create(IntPtr.Zero, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.F7, IntPtr.Zero);
			Assert.True(focus != null && focus.PreProcessMessage(ref k), "F7 after the popup");
			Assert.True(waitFor(() => { lock (srv.Log) return srv.Log.ToString().Contains("'handleFuncKey', ['F7'"); }), "F7 sent");

			((Button)wiz.lookupElement("btnNext")._ctrl).PerformClick();
			Assert.True(waitFor(() => dlg() == "dlgWizard2"), "step 4 " + dlg());
			tb.Single(i => i.Name == "back").PerformClick();
			Assert.True(waitFor(() => dlg() == "dlgWizard1"), "step 5 " + dlg());

			click(all()[0], 10);
			Assert.True(waitFor(() => dlg() == "dlgHello" && all()[0].IsSelected && s.CurrentProc.ProcessID == "hello"), "step 6 " + dlg());
			Message m = new Message();
			typeof(Form).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(f, new object[] { m, Keys.Control | Keys.Shift | Keys.P });
			Assert.True(waitFor(() => all().Length == 2 && c.DlgContainer.getDialog("dlgHello") == null), "step 7 " + dlg());

			click(all()[0], 10);
			Assert.True(waitFor(() => dlg() == "dlgCounter" && s.CurrentProc.ProcessID == "counter"), "step 8 " + dlg());
			tb.Single(i => i.Name == "cancel").PerformClick();
			Assert.True(waitFor(() => all().Length == 1 && c.DlgContainer.getDialog("dlgCounter") == null), "step 9 " + dlg());

			BWExtTab last = all()[0];
			click(last, last.Width - 10);
			Assert.True(waitFor(() => all().Length == 0 && c.DlgContainer.Dialogs.Count == 0 && s.Procs.Count == 0), "step 10 " + dlg());

			f.Close();
			Assert.Null(c.MainSession);
			f.Dispose();
		}
	}
}
