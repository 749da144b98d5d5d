using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AlnoLio;
using Xunit;

public class CmdQueueTests
{
    /// <summary>
    /// Holds the queue's worker until the test lets it go, as a slow server call would.
    /// </summary>
    class Hold : BWCmdEntry
    {
        public readonly ManualResetEvent Entered = new ManualResetEvent(false), Go = new ManualResetEvent(false);
        public Hold() : base(null, null, null, "hold", 0, CmdMode.Request, EntryMode.serialized) { }
        public override bool process()
        {
            Entered.Set();
            Go.WaitOne(10000);
            return true;
        }
    }

    static BWCmdEntry entry(BWSession s, object sender, string method, BWCmdEntry.EntryMode mode, params object[] args)
    {
        return new BWCmdEntry(s, sender, null, method, 0, BWCmdEntry.CmdMode.User, mode, args);
    }

    /// <summary>
    /// While a command runs, what waits behind it is merged (consolidated: the latest arguments),
    /// dropped (unique: an equal one waits) or kept (serialized); then it all goes to the stand-in
    /// as one bundle.
    /// </summary>
    [Fact]
    public void WaitingCommandsMergeDropAndGoAsOneBundle()
    {
        using (AppServer srv = new AppServer())
        {
            BWController ctrl = new BWController(null, null);
            BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            // The queue reuses its bundle list, so the entries are copied when the bundle is sent.
            List<BWCmdEntry[]> bundles = new List<BWCmdEntry[]>();
            LogBeginCUDelegate log = cu => { if (cu._subEntries != null) lock (bundles) bundles.Add(cu._subEntries.ToArray()); };
            BWLog.OnCUBeginLog += log;
            BWLog.changeLogLevel(LogLevel.bml, true);
            try
            {
                Hold hold = new Hold();
                s.postCmd(hold);
                Assert.True(hold.Entered.WaitOne(10000));
                object sender = new object();
                for (int i = 1; i <= 3; i++) s.postCmd(entry(s, sender, "widgets_qScroll", BWCmdEntry.EntryMode.consolidated, i));
                s.postCmd(entry(s, sender, "widgets_countA", BWCmdEntry.EntryMode.unique));
                s.postCmd(entry(s, sender, "widgets_countA", BWCmdEntry.EntryMode.unique));
                s.postCmd(entry(s, sender, "widgets_countB", BWCmdEntry.EntryMode.serialized));
                s.postCmd(entry(s, sender, "widgets_countB", BWCmdEntry.EntryMode.serialized));
                hold.Go.Set();

                Assert.True(AppServer.waitFor(() => { lock (bundles) return bundles.Count > 0; }));
                BWCmdEntry[] bundle = bundles[0];
                Assert.Equal(new[] { "widgets_qScroll", "widgets_countA", "widgets_countB", "widgets_countB" },
                    bundle.Select(e => e.Method).ToArray());
                Assert.Equal(new object[] { 3 }, bundle[0].Args);
                Assert.True(AppServer.waitFor(() => !s.IsComActive && !s.IsInTransaction));
            }
            finally
            {
                BWLog.changeLogLevel(LogLevel.bml, false);
                BWLog.OnCUBeginLog -= log;
                ctrl.logout(BWSession.LogoutState.UserLogout);
            }
        }
    }
}
