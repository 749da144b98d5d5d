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

    static BWDialog openCounter(BWController ctrl, string url) {
        BWDialog old = ctrl.DlgContainer.CurrentDialog;
        BWSession s = ctrl.login(url, "demo", "demo", 0, null, null);
        s.startProcess("counter", null);
        waitFor(() => ctrl.DlgContainer.CurrentDialog != old);
        return ctrl.DlgContainer.CurrentDialog;
    }

    static void run(string[] args) {
        string url = args[0], dir = Path.GetFullPath(args.Length > 1 ? args[1] : "robot"), rec = Path.Combine(dir, "rec");
        Directory.CreateDirectory(dir);
        BWController ctrl = f.Controller;
        BWDialog d = openCounter(ctrl, url);
        BWRobot.Default.startRecord(rec);
        Console.WriteLine("recording to {0}.bra, RobotMode={1}", rec, BWController._globalDict["RobotMode"]);
        if (args.Length > 2) Thread.Sleep(int.Parse(args[2]) * 1000);
        else for (int i = 1; i <= 3; i++) {
            Control b = d.lookupElement("btnCount")._ctrl, lbl = d.lookupElement("lblCount")._ctrl;
            f.Invoke((MethodInvoker)(() => Win32.LeftClick(b.PointToScreen(new Point(b.Width / 2, b.Height / 2)))));
            waitFor(() => lbl.Text == "Pressed " + i + " times.");
        }
        BWRobot.Default.stopRecord();
        using (ZipInputStream z = new ZipInputStream(File.OpenRead(rec + ".bra"))) {
            StreamReader r = new StreamReader(z);
            for (ZipEntry e = z.GetNextEntry(); e != null; e = z.GetNextEntry())
                Console.WriteLine("  {0}: {1}", e.Name, r.ReadToEnd());
        }
        openCounter(ctrl, url); // a second session: its server count starts anew
        play(ctrl, dir, "new session");
        play(ctrl, dir, "same session again");
        f.Invoke((MethodInvoker)f.Close);
    }

    static void play(BWController ctrl, string dir, string title) {
        XmlDocument cfg = new XmlDocument();
        cfg.LoadXml("<robot><record>" + Path.Combine(dir, "rec") + "</record><result>" + Path.Combine(dir, "result")
            + "</result><realtime>true</realtime><logLevel>Diffs</logLevel></robot>");
        LogErrorEntry[] res = null;
        PlaybackReady ready = (c, errs) => { BWRobot.Default.dumpResult(errs); res = errs; };
        BWRobot.Default.OnPlaybackReady += ready;
        BWRobot.Default.play(null, new BWXmlConfig(cfg.DocumentElement), ctrl);
        Console.WriteLine("playing back ({0}), RobotMode={1}", title, BWController._globalDict["RobotMode"]);
        waitFor(() => res != null);
        BWRobot.Default.OnPlaybackReady -= ready;
        Console.WriteLine(res == null ? "  playback did not end" : res.Length == 0 ? "  all responses equal" : res.Length + " difference(s):");
        foreach (LogErrorEntry e in res ?? new LogErrorEntry[0])
            Console.Write(e.format());
        Console.WriteLine("  result: {0}-{1}.bpr", Path.Combine(dir, "result"), res == null ? 0 : res.Length);
    }
}
