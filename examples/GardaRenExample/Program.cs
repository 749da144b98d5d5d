// GardaRen example: a PipeServer and a PipeClient on one pipe; each message "Code[:text[:key=value,...]]" goes client -> server,
// and the server broadcasts an AppServerResponsive reply for each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GardaRen;

class Program {
    /// <summary>
    /// The braces part is only added when the message carries arguments.
    /// </summary>
    static string Show(PipeMsg m) =>
        m.OpCode + " '" + m.Message + "'" + (m.Args.Count > 0 ? " {" + string.Join(", ", m.Args.Select(a => a.Key + "=" + a.Value)) + "}" : "");

    static int Main(string[] args) {
        if (args.Length < 1) { Console.WriteLine("usage: GardaRenExample <pipe-name> [Code[:text[:key=value,...]]]..."); return 2; }
        var done = new CountdownEvent(args.Length); // the greeting + one reply per message
        using (var server = new PipeServer(args[0]))
        using (var client = new PipeClient(args[0])) {
            server.OnClientMsg += m => {
                Console.WriteLine("server received: " + Show(m));
                // Every client message gets its own reply.
                server.emit(new PipeMsg(PipeMsg.Code.AppServerResponsive, "got " + m.OpCode));
            };
            // Only messages reaching the client count down; for a pipe name and two messages, Wait
            // needs three signals.
            client.OnServerMsg += m => { Console.WriteLine("client received: " + Show(m)); done.Signal(); };
            server.Start();
            // Without a connection the example ends with exit code 1 before anything is sent.
            if (!client.Start(3000)) { Console.WriteLine("client could not connect"); return 1; }
            foreach (string a in args.Skip(1)) {
                // The limit 3 keeps later colons in the argument part:
                // "AppServerResponsive:hi:a=1,b" gives the pairs a=1 and b with an empty value.
                string[] p = a.Split(new[] { ':' }, 3);
                var kv = p.Length > 2 ? p[2].Split(',').Select(s => s.Split(new[] { '=' }, 2)).Select(s => new KeyValuePair<string, string>(s[0], s.Length > 1 ? s[1] : "")).ToArray() : null;
                // An unknown code name makes Enum.Parse throw; with no third part the message has
                // no arguments.
                client.emit(new PipeMsg((PipeMsg.Code)Enum.Parse(typeof(PipeMsg.Code), p[0]), p.Length > 1 ? p[1] : "", kv));
            }
            // Exit code 0 needs every expected signal within 5000 milliseconds.
            bool all = done.Wait(5000);
            Console.WriteLine(all ? "done" : "timed out waiting for replies");
            return all ? 0 : 1;
        }
    }
}
