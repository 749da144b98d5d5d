using AlnoLio;
using BWXmlRpcClient;
using Xunit;

public class SessionTests
{
    class UI : UIAdapter
    {
        public BWError.Code LoginError = BWError.Code.Success;
        public override void handleLoginError(BWError.Code e) { LoginError = e; }
    }

    /// <summary>
    /// A login with one of the stand-in's trusted tokens lets a trusted login give a second session
    /// beside the main one, which the controller can switch to; without a token the server refuses it.
    /// </summary>
    [Fact]
    public void TrustedLoginGivesSecondSession()
    {
        using (AppServer srv = new AppServer())
        {
            UI ui = new UI();
            BWController ctrl = new BWController(ui, null);
            BWSession main = ctrl.login(srv.Url, "demo", "demo", 0, null, "demo-token");
            BWSession second = ctrl.loginTrusted(srv.Url);
            Assert.NotNull(second);
            Assert.NotEqual(main.SessionID, second.SessionID);
            Assert.True(second.Connected);
            Assert.Equal(new[] { main, second }, ctrl.Sessions);
            Assert.Same(main, ctrl.MainSession);
            Assert.True(ctrl.selectSession(second));
            Assert.Same(second, ctrl.CurrentSession);
            ctrl.logout(BWSession.LogoutState.UserLogout);

            main = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            Assert.Null(ctrl.loginTrusted(srv.Url));
            Assert.Equal(BWError.Code.LOGIN_FAILED, ui.LoginError);
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
    }

    /// <summary>
    /// A process started for another host runs in a slave session on that host, made once beside the
    /// main session; the main session gets no process.
    /// </summary>
    [Fact]
    public void MethodWithHostRunsInSlaveSession()
    {
        using (AppServer srv = new AppServer())
        using (AppServer slaveSrv = new AppServer())
        {
            BWController ctrl = new BWController(null, null);
            BWSession main = ctrl.login(srv.Url, "demo", "demo", 0, null, "demo-token");
            string host = new System.Uri(slaveSrv.Url).Authority;
            main.startProcess("hello", host);
            Assert.True(AppServer.waitFor(() => ctrl.Sessions.Count == 2 && ctrl.Sessions[1].Procs.Count == 1));
            BWSession slave = ctrl.Sessions[1];
            Assert.Same(main, slave.MasterSession);
            Assert.Equal(slaveSrv.Url, slave.Uri);
            main.startProcess("counter", host);
            Assert.True(AppServer.waitFor(() => slave.Procs.Count == 2));
            Assert.Equal(2, ctrl.Sessions.Count);
            Assert.Empty(main.Procs);
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
    }

    /// <summary>
    /// A load balancer's answer names the real server: the login goes there, with the session cookie
    /// that the real server set when the client announced itself.
    /// </summary>
    [Fact]
    public void LoginGoesToRealServerThatBalancerNames()
    {
        using (AppServer real = new AppServer())
        using (AppServer balancer = new AppServer("--real-server", real.Url))
        {
            BWController ctrl = new BWController(null, null);
            BWSession s = ctrl.login(balancer.Url, "demo", "demo", 0, null, null);
            Assert.Equal(real.Url, s.Uri);
            Assert.StartsWith("BWSESSION=", s.getResourceParam("sessionCookie", null));
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
    }
}
