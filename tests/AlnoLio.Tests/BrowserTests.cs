using System.Windows.Forms;
using AlnoLio;
using Xunit;

public class BrowserTests
{
    /// <summary>
    /// The scenario's browser dialog: the server's back and forward find no history (Mono's browser
    /// has no engine), so both fallback methods reach the server, one after the other; a page
    /// script's call through window.external (ScriptObj) reaches the server and its reply is applied.
    /// </summary>
    [Fact]
    public void BrowserFallbacksAndScriptBridgeReachTheServer()
    {
        using (AppServer srv = new AppServer())
        {
            BWController ctrl = new BWController(new UIAdapter(), null);
            BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            s.startProcess("browser", null);
            Assert.True(AppServer.waitFor(() => ctrl.DlgContainer.CurrentDialog != null && !s.IsInTransaction));
            BWDialog d = ctrl.DlgContainer.CurrentDialog;
            Control lbl = d.lookupElement("lblBrowser")._ctrl;

            Assert.True(AppServer.waitFor(AppServer.idle));
            ((Button)d.lookupElement("btnNav")._ctrl).PerformClick();
            Assert.True(AppServer.waitFor(() => lbl.Text == "Kein Verlauf: vor (2)"), lbl.Text);

            ScriptObj page = (ScriptObj)((WebBrowser)d.lookupElement("web")._ctrl).ObjectForScripting;
            Assert.Equal(true, page.processCommand("browserNoHistory(Seite)"));
            Assert.True(AppServer.waitFor(() => lbl.Text == "Kein Verlauf: Seite (3)"), lbl.Text);
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
    }
}
