using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlnoLio;
using QuadaTecApp;
using Xunit;

public class ClientProcessTests
{
    /// <summary>
    /// A window that a page of the scenario's browser opens becomes a client process: once its
    /// browser has navigated, it has a process tab in the main window and the server is told
    /// clientProcessCreated; its tab shows its browser, the server process's tab its dialog again.
    /// Mono's browser has no engine, so the test plays its part: it calls the sink's NewWindow3 and
    /// navigates the automation object that it gets (under Mono the browser itself) there.
    /// </summary>
    [Fact]
    public void ScriptWindowBecomesClientProcessWithTab()
    {
        using (AppServer srv = new AppServer())
        {
            MainForm f = Program.boot();
            BWSession s = f.Controller.login(srv.Url, "demo", "demo", 0, null, null);
            s.startProcess("browser", null);
            Assert.True(AppServer.waitFor(() => f.Controller.DlgContainer.CurrentDialog != null && !s.IsInTransaction));
            BWDialog d = f.Controller.DlgContainer.CurrentDialog;

            Uri u = new Uri(srv.Url + "popup.html");
            object disp = null;
            bool cancel = false;
            DWebBrowserEvents2 sink = new ExtendedWebBrowser.WebBrowserEvents((ExtendedWebBrowser)d.lookupElement("web")._ctrl);
            sink.NewWindow3(ref disp, ref cancel, 0, srv.Url, u.ToString());
            WebBrowser b = (WebBrowser)disp;
            call(b, typeof(WebBrowser), "OnNavigating", new WebBrowserNavigatingEventArgs(u, ""));
            call(b, typeof(WebBrowser), "OnNavigated", new WebBrowserNavigatedEventArgs(u));
            Control lbl = d.lookupElement("lblBrowser")._ctrl;
            Assert.True(AppServer.waitFor(() => { Application.DoEvents(); return lbl.Text == "Client-Prozess " + BWClientProcess.PROC_ID_OFFSET; }), lbl.Text);

            BWExtTabContainer tabs = f.Controls.OfType<BWExtTabStrip>().Single().Tabs;
            click(tabs.getTab(t => t.Text == "Client Browser-Process"));
            Assert.Same(f.Controller.View, b.Parent);
            click(tabs.getTab(t => t.Text == "Browser"));
            Assert.True(AppServer.waitFor(() => { Application.DoEvents(); return d._ctrl.Parent == f.Controller.View; }));
            f.Controller.logout(BWSession.LogoutState.UserClose);
            f.Dispose();
        }
    }

    private static void click(Control tab)
    {
        call(tab, typeof(Control), "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 3, 3, 0));
    }

    private static void call(Control c, Type t, string name, EventArgs e)
    {
        t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
    }
}
