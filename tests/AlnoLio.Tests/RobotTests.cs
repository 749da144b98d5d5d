using System.IO;
using System.Windows.Forms;
using System.Xml;
using AlnoLio;
using Xunit;

/// <summary>
/// The robot traces every session of the process: its test runs alone, after the others.
/// </summary>
[CollectionDefinition("robot", DisableParallelization = true)]
public class RobotCollection { }

[Collection("robot")]
public class RobotTests
{
    /// <summary>
    /// Runs act and waits until the robot has seen the reply holding mark (the client is idle
    /// again).
    /// </summary>
    static void andReply(System.Action act, string mark)
    {
        string res = null;
        LogRobotEndCmdDelegate seen = (g, r) => res = r;
        BWLog.OnRobotEndCmdLog += seen;
        act();
        Assert.True(AppServer.waitFor(() => res != null && res.Contains(mark)), res);
        BWLog.OnRobotEndCmdLog -= seen;
    }

    static BWDialog openCounter(BWController ctrl, string url)
    {
        BWSession s = ctrl.login(url, "demo", "demo", 0, null, null);
        andReply(() => s.startProcess("counter", null), "dlgCounter");
        return ctrl.DlgContainer.CurrentDialog;
    }

    static LogErrorEntry[] play(BWController ctrl, string dir)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<robot><record>" + Path.Combine(dir, "rec") + "</record><result>" + Path.Combine(dir, "result")
            + "</result><realtime>false</realtime><logLevel>Diffs</logLevel></robot>");
        LogErrorEntry[] res = null;
        PlaybackReady ready = (cfg, errs) => { BWRobot.Default.dumpResult(errs); res = errs; };
        BWRobot.Default.OnPlaybackReady += ready;
        BWRobot.Default.play(null, new BWXmlConfig(doc.DocumentElement), ctrl);
        Assert.True(AppServer.waitFor(() => res != null));
        BWRobot.Default.OnPlaybackReady -= ready;
        return res;
    }

    /// <summary>
    /// A click on Count is recorded with the server's reply; played back in a new session (the
    /// same reply) it compares equal, played back again there (the server counts on) it reports the
    /// changed reply, in the result file too.
    /// </summary>
    [Fact]
    public void RecordPlayCompare()
    {
        string dir = Path.Combine(Path.GetTempPath(), "robot-" + System.Guid.NewGuid());
        Directory.CreateDirectory(dir);
        using (AppServer srv = new AppServer())
        {
            BWController ctrl = new BWController(null, null);
            BWRobot robot = BWRobot.Default;
            BWDialog d = openCounter(ctrl, srv.Url);
            robot.startRecord(Path.Combine(dir, "rec"));
            Assert.Equal("record", BWController._globalDict["RobotMode"]);
            andReply(((Button)d.lookupElement("btnCount")._ctrl).PerformClick, "Pressed 1 times.");
            robot.stopRecord();
            ctrl.logout(BWSession.LogoutState.UserLogout);

            openCounter(ctrl, srv.Url);
            Assert.Empty(play(ctrl, dir));
            Assert.True(File.Exists(Path.Combine(dir, "result-0.bpr")));

            LogErrorEntry e = Assert.Single(play(ctrl, dir));
            Assert.Contains("Pressed 1 times.", e._corg);
            Assert.Contains("Pressed 2 times.", e._ccur);
            Assert.Equal("count()", e._triggerCmd);
            Assert.Equal(e._corg.IndexOf("1 times"), e._pos);
            Assert.True(File.Exists(Path.Combine(dir, "result-1.bpr")));
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
        Directory.Delete(dir, true);
    }
}
