using System;
using System.Windows.Forms;
using AlnoLio;
using Xunit;

public class ExtensionTests
{
    /// <summary>
    /// The stand-in's extcmd with a type reaches the extcmd_ method of the plug-in that the shipped
    /// Subsys config names and the build put into extensions/plugins; the plug-in's event, with its
    /// config parameter, goes back to the server, whose reply changes the dialog. An extcmd without
    /// a type runs the update service's command, which reports the (absent) service's version.
    /// </summary>
    [Fact]
    public void ExtcmdReachesPluginAndUpdateService()
    {
        using (AppServer srv = new AppServer())
        {
            BWController ctrl = new BWController(null, null);
            BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            s.startProcess("extensions", null);
            Assert.True(AppServer.waitFor(() => ctrl.DlgContainer.CurrentDialog != null));
            BWDialog d = ctrl.DlgContainer.CurrentDialog;

            Assert.True(AppServer.waitFor(AppServer.idle));
            ((Button)d.lookupElement("btnPlugin")._ctrl).PerformClick();
            Control lbl = d.lookupElement("lblPlugin")._ctrl;
            Assert.True(AppServer.waitFor(() => lbl.Text.StartsWith("Plug-in: QuadaTec on " + Environment.MachineName + ", version ")), lbl.Text);

            Assert.True(AppServer.waitFor(AppServer.idle));
            ((Button)d.lookupElement("btnVersion")._ctrl).PerformClick();
            Control ver = d.lookupElement("lblVersion")._ctrl;
            Assert.True(AppServer.waitFor(() => ver.Text == "Version number received: ''"), ver.Text);
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
    }
}
