using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AlnoLio;
using Xunit;

// The client keeps one main controller and its statics per process: tests that log in run one
// after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BWChannelTests
{
	/// <summary>
	/// The session asks at login for the back channel of the given kind and compression, the
	/// stand-in offers it, and the reply that the stand-in queues for saveNote arrives on it and
	/// changes the dialog with no further request.
	/// </summary>
	private static void pushArrives(string channel, string compression, Type channelType)
	{
		using (AppServer srv = new AppServer("--channel", channel))
		{
			BWController ctrl = new BWController(new UIAdapter(), null);
			BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, "?BChannelType=" + channel + "&BChannelCompression=" + compression, null);
			Assert.NotNull(s);
			Assert.IsType(channelType, s.CometChannel);
			s.startProcess("notes", null);
			Assert.True(AppServer.waitFor(() => ctrl.DlgContainer.CurrentDialog != null));
			BWDialog d = ctrl.DlgContainer.CurrentDialog;
			d.lookupElement("edNote")._ctrl.Text = channel + " " + compression;
			Assert.True(AppServer.waitFor(AppServer.idle));
			((Button)d.lookupElement("btnSave")._ctrl).PerformClick();
			Control lbl = d.lookupElement("lblStatus")._ctrl;
			Assert.True(AppServer.waitFor(() => lbl.Text == "Saved on the server: " + channel + " " + compression, 30000), lbl.Text);
			ctrl.logout(BWSession.LogoutState.UserLogout);
		}
	}

	[Fact]
	public void CometStreamRaw() { pushArrives("stream", "none", typeof(BWCometChannel)); }

	[Fact]
	public void CometStreamGzipFrames() { pushArrives("stream", "gzip", typeof(BWCometChannel)); }

	[Fact]
	public void WebSocketBinaryFrames() { pushArrives("websocket", "gzip", typeof(BWWebSocketChannel)); }

	[Fact]
	public void LongPollGzip() { pushArrives("longpoll", "gzip", typeof(BWLongPollChannel)); }

	/// <summary>
	/// A raw comet stream is read in the charset that its content type names, and a stream that
	/// ends inside a compressed frame closes the channel as broken.
	/// </summary>
	[Fact]
	public void CometStreamTakesTheCharsetAndEndsOnACutFrame()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		byte[][] bodies = { Encoding.GetEncoding("iso-8859-1").GetBytes("Gr\u00fcn\0"), new byte[] { 100, 0, 0, 0, 1, 2, 3 } };
		new Thread(() =>
		{
			foreach (byte[] body in bodies)
				using (TcpClient c = l.AcceptTcpClient())
				{
					NetworkStream ns = c.GetStream();
					StreamReader r = new StreamReader(ns);
					while (r.ReadLine() != "") { }
					byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain; charset=iso-8859-1\r\nConnection: close\r\n\r\n");
					ns.Write(head, 0, head.Length);
					ns.Write(body, 0, body.Length);
				}
		}) { IsBackground = true }.Start();
		Uri u = new Uri("http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/comet/1");
		string data = null;
		int closed = 0;
		BWChannelFactory.create(u, null, BWChannelType.stream, BWCompression.Mode.none, 5000, null, (d, tm, rt) => data = d, r => closed = r);
		Assert.True(AppServer.waitFor(() => closed != 0));
		Assert.Equal("Gr\u00fcn", data);
		closed = 0;
		BWChannelFactory.create(u, null, BWChannelType.stream, BWCompression.Mode.gzip, 5000, null, null, r => closed = r);
		Assert.True(AppServer.waitFor(() => closed != 0));
		Assert.Equal((int)BWCometChannel.CloseReason.connectionBroken, closed);
		l.Stop();
	}
}
