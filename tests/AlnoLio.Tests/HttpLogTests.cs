using System.Collections.Generic;
using AlnoLio;
using Xunit;

public class HttpLogTests
{
    /// <summary>
    /// With the debug log's http level, the HTTP requests that the client makes itself are written
    /// with their answers: the set-up requests of the login and the long poll.
    /// </summary>
    [Fact]
    public void HttpLevelLogsOwnRequestsAndAnswers()
    {
        using (AppServer srv = new AppServer())
        {
            List<string> log = new List<string>();
            LogEventDelegate h = (l, m) => { lock (log) log.Add(m); };
            BWLog.OnLogEvent += h;
            BWLog.changeLogLevel(LogLevel.http, true);
            BWController ctrl = new BWController(new UIAdapter(), null);
            try
            {
                Assert.NotNull(ctrl.login(srv.Url, "demo", "demo", 0, null, null));
                Assert.True(AppServer.waitFor(() => { lock (log) return log.Exists(m => m.StartsWith("[RES] " + srv.Url + " text/xml")); }));
                lock (log)
                {
                    Assert.Contains("[REQ] HEAD: " + srv.Url + "init?getRealServer=true&resetConnection=false\n", log);
                    Assert.Contains(log, m => m.StartsWith("[RES] " + srv.Url + "initClientConnection?"));
                    Assert.Contains("[REQ] POST: " + srv.Url + "\n", log);
                }
            }
            finally
            {
                BWLog.changeLogLevel(LogLevel.http, false);
                BWLog.OnLogEvent -= h;
                ctrl.logout(BWSession.LogoutState.UserLogout);
            }
        }
    }
}
