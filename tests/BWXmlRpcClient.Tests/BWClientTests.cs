/*
 * Drives the XML-RPC client from BWClientFactory against a loopback HttpListener that records each
 * request and answers by method name. The tests check the methodCall XML written for login and
 * execCmd, and that the Request-ID header carries the call's Guid. They also cover how structs map
 * to wire member names and how faults become BWCom1Exception, thrown or passed to OnRpcError.
 * Finally they check that the wire log leaves the login body out.
 */
using BWXmlRpcClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

public class BWClientTests
{
    // Loopback XML-RPC endpoint: records each request body and Request-ID header, answers reply(body).
    sealed class Server : IDisposable
    {
        readonly HttpListener _l = new HttpListener();
        public readonly List<string> Bodies = new List<string>(), RequestIds = new List<string>();
        public readonly string Url;

        /// <summary>
        /// reply turns a request body into the inner XML of methodResponse; the listener thread
        /// wraps it in the XML declaration and root element.
        /// </summary>
        public Server(Func<string, string> reply)
        {
            // Each server asks FreePort for its own port, so the tests in this class do not share
            // an endpoint.
            int port = FreePort();
            Url = "http://127.0.0.1:" + port + "/RPC2";
            // The prefix covers the whole port, while Url adds the /RPC2 path the client posts to.
            _l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _l.Start();
            // The background thread serves one request at a time; GetContext throws once Dispose
            // closes the listener, and the catch ends the loop.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    try { c = _l.GetContext(); } catch { return; }
                    string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                    // Both lists grow under one lock, so RequestIds[i] belongs to Bodies[i]; a
                    // request without the header adds null.
                    lock (Bodies) { Bodies.Add(body); RequestIds.Add(c.Request.Headers["Request-ID"]); }
                    byte[] b = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?>\n<methodResponse>" + reply(body) + "</methodResponse>");
                    c.Response.ContentType = "text/xml";
                    // The length is the UTF-8 byte count, not the string length.
                    c.Response.ContentLength64 = b.Length;
                    c.Response.OutputStream.Write(b, 0, b.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system pick an unused loopback port. The port is read
            // back and released for the HttpListener or, in the fault test, for a client with
            // nothing listening.
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return port;
        }

        public void Dispose() { _l.Close(); }
    }

    /// <summary>
    /// Ok wraps one value in the params/param/value shape of a successful methodResponse.
    /// </summary>
    static string Ok(string value) => "<params>\n<param>\n<value>" + value + "</value>\n</param>\n</params>";

    /// <summary>
    /// Reply matches substrings, so bws.execCmdBundle must be tested before bws.execCmd, whose name
    /// is contained in it. Any other method gets the process-list struct used by
    /// getAvailableProcesses.
    /// </summary>
    static string Reply(string body) =>
        body.Contains("bws.login") ? Ok("<int>7</int>") :
        body.Contains("bws.execCmdBundle") ? Ok("<base64>ZnJhdw==</base64>") :
        body.Contains("bws.execCmd") ? Ok("<string>&lt;r/&gt;</string>") :
        body.Contains("bws.getServerState") ? Ok("<struct><member><name>state</name><value><int>-10</int></value></member>" +
            "<member><name>statusText</name><value><string>Update</string></value></member>" +
            "<member><name>progress</name><value><int>40</int></value></member></struct>") :
        Ok("<struct><member><name>classes</name><value><array><data><value><struct>" +
            "<member><name>id</name><value><string>P1</string></value></member>" +
            "<member><name>name</name><value>Orders</value></member></struct></value></data></array></value></member></struct>");

    [Fact]
    public void LoginAndExecCmdSendTheMethodCallAndReturnTheReply()
    {
        using (var srv = new Server(Reply))
        using (IBWClient cli = BWClientFactory.create(srv.Url, false, 5000, string.Empty))
        {
            // login returns the int 7 from the reply; the body check below shows its first three
            // arguments sent as string, string and i4.
            Assert.Equal(7, cli.login("anna", "secret", 1, "", "spec", "shell", "cid", "fk"));
            Guid g = Guid.NewGuid();
            // The reply holds the escaped text "&lt;r/&gt;", which execCmd returns unescaped as
            // "<r/>".
            Assert.Equal("<r/>", cli.execCmd(g, 3000, 7, "openDialog", "a", 5));

            Assert.Contains("<methodCall><methodName>bws.login</methodName><params><param><value><string>anna</string></value></param>" +
                "<param><value><string>secret</string></value></param><param><value><i4>1</i4></value></param>", srv.Bodies[0]);
            // execCmd sends the session 7 and the command as their own params and its trailing
            // arguments "a" and 5 as one array param; neither the Guid nor 3000 appears in the
            // body.
            Assert.Contains("<methodName>bws.execCmd</methodName><params><param><value><i4>7</i4></value></param>" +
                "<param><value><string>openDialog</string></value></param><param><value><array><data>" +
                "<value><string>a</string></value><value><i4>5</i4></value></data></array></value></param></params>", srv.Bodies[1]);
            // The Guid travels instead in the Request-ID header of that same request, the second
            // on this server.
            Assert.Equal(g.ToString(), srv.RequestIds[1]);
        }
    }

    [Fact]
    public void StructsAreWrittenAndReadByTheirWireNames()
    {
        using (var srv = new Server(Reply))
        using (IBWClient cli = BWClientFactory.create(srv.Url, true, 5000, string.Empty))
        {
            ServerState st = cli.getServerState();
            // The struct members state, statusText and progress fill State, StatusText and
            // Progress; the state -10 reads as SERVER_BUSY_UPDATING.
            Assert.Equal(BWError.Code.SERVER_BUSY_UPDATING, (BWError.Code)st.State);
            Assert.Equal("Update (40)", st.StatusText + " (" + st.Progress + ")");

            ClassList cl = cli.getAvailableProcesses(7, "*");
            // The struct inside the classes array fills ID and Name; name has no type tag and
            // still reads as a string.
            Assert.Equal("P1 Orders", cl.Classes[0].ID + " " + cl.Classes[0].Name);

            var cmd = new CmdStruct { Method = "click", Args = new object[] { "btn" } };
            // The base64 reply comes back as its decoded bytes. The CmdStruct goes out as an array
            // holding one struct with members named method and args.
            Assert.Equal(new byte[] { 0x66, 0x72, 0x61, 0x77 }, cli.execCmdBundle(Guid.NewGuid(), -1, 7, cmd));
            // Bodies[2] is this server's third request, after getServerState and
            // getAvailableProcesses.
            Assert.Contains("<array><data><value><struct><member><name>method</name><value><string>click</string></value></member>" +
                "<member><name>args</name><value><array><data><value><string>btn</string></value></data></array></value></member>" +
                "</struct></value></data></array>", srv.Bodies[2]);
        }
    }

    [Fact]
    public void FaultsThrowOnExecAndGoToOnRpcErrorOnCallbackCalls()
    {
        // The fault code -3 is what the client reports as SESSION_INVALID.
        string fault = "<fault><value><struct><member><name>faultCode</name><value><int>-3</int></value></member>" +
                       "<member><name>faultString</name><value><string>unknown sid</string></value></member></struct></value></fault>";
        using (var srv = new Server(b => fault))
        using (IBWClient cli = BWClientFactory.create(srv.Url, false, 5000, string.Empty))
        {
            // execCmd throws the fault as BWCom1Exception, with _cmd naming the call that failed.
            var x = Assert.Throws<BWCom1Exception>(() => cli.execCmd(Guid.NewGuid(), 3000, 9, "refresh"));
            Assert.Equal(BWCom1Exception.Code.SESSION_INVALID, x._code);
            Assert.Equal("execCmd", x._cmd);

            var errors = new List<BWCom1Exception>();
            // With a handler on OnRpcError, startProcess and isCloseable do not throw: each hands
            // its exception to the handler and returns -1 and true.
            cli.OnRpcError += errors.Add;
            Assert.Equal(-1, cli.startProcess(9, "P1"));
            Assert.True(cli.isCloseable(9));
            Assert.Equal("SESSION_INVALID startProcess, SESSION_INVALID isCloseable", string.Join(", ", errors.ConvertAll(e => e._code + " " + e._cmd)));
        }
        // FreePort's port has no listener, so every call fails while connecting.
        using (IBWClient down = BWClientFactory.create("http://127.0.0.1:" + Server.FreePort() + "/", false, 5000, string.Empty))
        {
            Assert.Equal(BWError.Code.NETWORK_ERROR, Assert.Throws<BWCom1Exception>(() => down.getServerState())._code);
            Assert.Throws<BWCom1Exception>(() => down.execCmd(Guid.NewGuid(), 100, 9, "refresh"));
            // execCmd was given 100 ms, and after its failed request Timeout reads 5000 again, the
            // value passed to create.
            Assert.Equal(5000, ((BWClient)down).Timeout); // the exec call's timeout ends with its failed request
        }
    }

    [Fact]
    public void WireLogBlanksTheLoginBody()
    {
        // A file path as the last argument to create makes the client log each request and
        // response there.
        string log = Path.GetTempFileName();
        try
        {
            using (var srv = new Server(Reply))
            using (IBWClient cli = BWClientFactory.create(srv.Url, false, 5000, log))
            {
                cli.login("anna", "secret", 1, "", "spec", "shell", "cid", "fk");
                cli.execCmd(Guid.NewGuid(), 3000, 7, "openDialog");
            }
            string text = File.ReadAllText(log);
            // The login request is logged as a placeholder line, so its password never reaches the
            // file, while the execCmd request and its reply are logged in full.
            Assert.Contains("=== REQUEST ===>>>\n(request with credentials not logged)\n<<<=== RESPONSE ===\n", text);
            Assert.DoesNotContain("secret", text);
            Assert.Contains("<methodName>bws.execCmd</methodName>", text);
            Assert.Contains("<value><string>&lt;r/&gt;</string></value>", text);
        }
        finally { File.Delete(log); }
    }
}
