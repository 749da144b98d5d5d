using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Starts the application-server stand-in (stubs/appserver) on a free loopback port for a test, and
/// stops it again.
/// </summary>
public sealed class AppServer : IDisposable
{
    public static readonly string Root = findRoot();
    public readonly string Url;
    /// <summary>The stand-in's log of the calls it got.</summary>
    public readonly System.Text.StringBuilder Log = new System.Text.StringBuilder();
    private readonly Process _p;

    public AppServer(params string[] args)
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        string dir = Path.Combine(Root, "stubs", "appserver");
        _p = Process.Start(new ProcessStartInfo("python3",
            $"\"{Path.Combine(dir, "appserver.py")}\" --port {port} {string.Join(" ", args)} \"{Path.Combine(dir, "scenario")}\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        _p.OutputDataReceived += (o, e) => { lock (Log) Log.AppendLine(e.Data); };
        _p.BeginOutputReadLine();
        _p.BeginErrorReadLine();
        for (int i = 0; i < 100; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        throw new InvalidOperationException("stand-in did not start");
    }

    private static string findRoot()
    {
        string d = Path.GetDirectoryName(typeof(AppServer).Assembly.Location);
        while (d != null && !File.Exists(Path.Combine(d, "ThinClient.slnx"))) d = Path.GetDirectoryName(d);
        return d;
    }

    public static bool waitFor(Func<bool> cond, int ms = 20000)
    {
        for (int t = 0; t < ms && !cond(); t += 50) Thread.Sleep(50);
        return cond();
    }

    /// <summary>
    /// No session of the main controller waits for the answer to a user command, so a click is
    /// not dropped as one made while the previous one still runs.
    /// </summary>
    public static bool idle()
    {
        AlnoLio.BWController c = AlnoLio.BWController._globalDict["MainController"] as AlnoLio.BWController;
        return c == null || c.Sessions.TrueForAll(x => !x.IsInTransaction);
    }

    public void Dispose()
    {
        if (!_p.HasExited) _p.Kill();
        _p.Dispose();
    }
}
