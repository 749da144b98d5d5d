using System.Windows.Forms;
using AlnoLio;
using BWXmlRpcClient;
using Xunit;

public class ControllerTests
{
    /// <summary>
    /// Keeps the last error passed to handleLoginError, starting from Success.
    /// </summary>
    class UI : UIAdapter
    {
        public BWError.Code LoginError = BWError.Code.Success;
        public override void handleLoginError(BWError.Code e) { LoginError = e; }
    }

    /// <summary>
    /// Against the stand-in: a wrong password is refused, the right one logs in, a started
    /// process opens its dialog, and a click sends the editor's text and takes the reply.
    /// </summary>
    [Fact]
    public void LoginStartProcessClickAndReply()
    {
        using (AppServer srv = new AppServer())
        {
            UI ui = new UI();
            BWController ctrl = new BWController(ui, null);
            // A refused login returns null, and the reason arrives only through handleLoginError.
            Assert.Null(ctrl.login(srv.Url, "demo", "wrong", 0, null, null));
            Assert.Equal(BWError.Code.LOGIN_FAILED, ui.LoginError);

            BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            Assert.NotNull(s);
            Assert.Same(s, ctrl.MainSession);
            s.startProcess("hello", null);
            Assert.True(AppServer.waitFor(() => ctrl.DlgContainer.CurrentDialog != null));
            BWDialog d = ctrl.DlgContainer.CurrentDialog;
            // The started process is the session's only one, and it owns the dialog now shown.
            Assert.Equal(1, s.Procs.Count);
            Assert.Same(d, s.Procs[0].Dialog);

            d.lookupElement("edName")._ctrl.Text = "Anna";
            // Waits until no session is inside a transaction, so the click is not dropped as one
            // made while an earlier command still runs.
            Assert.True(AppServer.waitFor(AppServer.idle));
            ((Button)d.lookupElement("btnHello")._ctrl).PerformClick();
            Control lbl = d.lookupElement("lblGreeting")._ctrl;
            // On timeout, the label's current text becomes the failure message.
            Assert.True(AppServer.waitFor(() => lbl.Text == "Hello, Anna!"), lbl.Text);

            ctrl.logout(BWSession.LogoutState.UserLogout);
            // Logging out disconnects the session and closes its dialog.
            Assert.False(s.Connected);
            Assert.Null(ctrl.DlgContainer.CurrentDialog);
        }
    }
}
