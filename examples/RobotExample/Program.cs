// Robot example: plays the part of the UI recorder tool (handed in by its install; not in this project) against the started
// client and the application-server stand-in. It boots the client's main window, logs in, opens the Counter process and
// records three clicks on Count (or, given a number of seconds, the clicks a user makes meanwhile); it logs in a second session
// and plays the recording back twice: in the new session the server answers as recorded, in the second run its count has
// moved on.
// Each comparison is printed and written to a .bpr result.
// Usage: RobotExample <server-url> [folder=robot] [seconds]
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using AlnoLio;
using ICSharpCode.SharpZipLib.Zip;
using QuadaTecApp;

class Example {
    static MainForm f;

    [STAThread]
    static void Main(string[] args) {
        if (args.Length < 1) { Console.WriteLine("usage: RobotExample <server-url> [folder=robot] [seconds]"); return; }
        f = Program.boot();
        f.Shown += (o, e) => new Thread(() => run(args)) { IsBackground = true }.Start();
        Application.Run(f);
    }

    static bool waitFor(Func<bool> cond) {
        for (int t = 0; t < 10000 && !cond(); t += 50) Thread.Sleep(50);
        return cond();
    }

    // Runs act and waits until the robot has seen a reply holding mark: the client is idle again (input is blocked until then).
    static void andReply(Action act, string mark) {
        string res = null;
        LogRobotEndCmdDelegate seen = (g, r) => res = r;
        BWLog.OnRobotEndCmdLog += seen;
        act();
        waitFor(() => res != null && res.Contains(mark));
        BWLog.OnRobotEndCmdLog -= seen;
    }

    static BWDialog openCounter(BWController ctrl, string url) {
        BWSession s = ctrl.login(url, "demo", "demo", 0, null, null);
        andReply(() => s.startProcess("counter", null), "dlgCounter");
        return ctrl.DlgContainer.CurrentDialog;
    }

    static void run(string[] args) {
        string url = args[0], dir = Path.GetFullPath(args.Length > 1 ? args[1] : "robot"), rec = Path.Combine(dir, "rec");
        Directory.CreateDirectory(dir);
        BWController ctrl = f.Controller;
        BWRobot robot = BWRobot.Default; // from here on the sessions' commands and responses reach the robot
        BWDialog d = openCounter(ctrl, url);
        robot.startRecord(rec);
        Console.WriteLine("recording to {0}.bra, RobotMode={1}", rec, BWController._globalDict["RobotMode"]);
        if (args.Length > 2) Thread.Sleep(int.Parse(args[2]) * 1000);
        else for (int i = 1; i <= 3; i++) {
            Control b = d.lookupElement("btnCount")._ctrl;
            andReply(() => f.Invoke((MethodInvoker)(() => Win32.LeftClick(b.PointToScreen(new Point(b.Width / 2, b.Height / 2))))),
                "Pressed " + i + " times.");
        }
        robot.stopRecord();
        using (ZipInputStream z = new ZipInputStream(File.OpenRead(rec + ".bra"))) {
            StreamReader r = new StreamReader(z);
            for (ZipEntry e = z.GetNextEntry(); e != null; e = z.GetNextEntry())
                Console.WriteLine("  {0}: {1}", e.Name, r.ReadToEnd());
        }
        openCounter(ctrl, url); // a second session: its server count starts anew
        play(robot, ctrl, dir, "new session");
        play(robot, ctrl, dir, "same session again");
        f.Invoke((MethodInvoker)f.Close);
    }

    static void play(BWRobot robot, BWController ctrl, string dir, string title) {
        XmlDocument cfg = new XmlDocument();
        cfg.LoadXml("<robot><record>" + Path.Combine(dir, "rec") + "</record><result>" + Path.Combine(dir, "result")
            + "</result><realtime>true</realtime><logLevel>Diffs</logLevel></robot>");
        LogErrorEntry[] res = null;
        PlaybackReady ready = (c, errs) => { robot.dumpResult(errs); res = errs; };
        robot.OnPlaybackReady += ready;
        robot.play(null, new BWXmlConfig(cfg.DocumentElement), ctrl);
        Console.WriteLine("playing back ({0}), RobotMode={1}", title, BWController._globalDict["RobotMode"]);
        waitFor(() => res != null);
        robot.OnPlaybackReady -= ready;
        Console.WriteLine(res == null ? "  playback did not end" : res.Length == 0 ? "  all responses equal" : res.Length + " difference(s):");
        foreach (LogErrorEntry e in res ?? new LogErrorEntry[0])
            Console.Write(e.format());
        Console.WriteLine("  result: {0}-{1}.bpr", Path.Combine(dir, "result"), res == null ? 0 : res.Length);
    }
}
