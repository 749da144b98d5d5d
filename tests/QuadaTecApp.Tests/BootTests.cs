using AlnoLio;
using QuadaTecApp;
using Xunit;

public class BootTests
{
    /// <summary>
    /// Main's boot steps give the main window with its registered controller, the configs beside
    /// the program and the type registry; its controller logs in to the stand-in and fills the
    /// window's view.
    /// </summary>
    [Fact]
    public void BootThenLogin()
    {
        using (AppServer srv = new AppServer())
        {
            MainForm f = Program.boot();
            Assert.Same(f.Controller, BWController._globalDict["MainController"]);
            Assert.True(f.Controller.View.Parent == f);
            Assert.Equal("http://127.0.0.1:8090/", BWConfig.Com.getValue("", "xmlrpc", "server"));
            Assert.NotNull(BWCtrlTypeRegistry.Instance.byXmlName("dialog"));

            BWSession s = f.Controller.login(srv.Url, "demo", "demo", (int)BWLang.Code.DE_DE, null, null);
            Assert.NotNull(s);
            Assert.True(s.Connected);
            Assert.NotNull(s.CometChannel);
            f.Controller.logout(BWSession.LogoutState.UserClose);
            f.Dispose();
        }
    }
}
