using System.Windows.Forms;
using AlnoLio;
using Xunit;

public class ScriptTests
{
    /// <summary>
    /// The scenario's script dialog compiles its C# script; a click runs the script's function,
    /// which copies the editor's text into a label through IDoc and sends a command whose reply
    /// changes another label. The JScript elements, which Mono can't compile, don't stop the dialog.
    /// </summary>
    [Fact]
    public void CSharpScriptFunctionChangesElementsThroughIDoc()
    {
        using (AppServer srv = new AppServer())
        {
            BWController ctrl = new BWController(new UIAdapter(), null);
            BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            s.startProcess("scripts", null);
            Assert.True(AppServer.waitFor(() => ctrl.DlgContainer.CurrentDialog != null && !s.IsInTransaction));
            BWDialog d = ctrl.DlgContainer.CurrentDialog;
            Assert.True(d._scripts[0].isValid());

            d.lookupElement("edText")._ctrl.Text = "Anna";
            Assert.True(AppServer.waitFor(AppServer.idle));
            ((Button)d.lookupElement("btnCs")._ctrl).PerformClick();
            Assert.Equal("C#: Anna", d.lookupElement("lblCopy")._ctrl.Text);
            Control lbl = d.lookupElement("lblServer")._ctrl;
            Assert.True(AppServer.waitFor(() => lbl.Text == "Server: Anna (von btnCs)"), lbl.Text);
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
    }
}
