using System;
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
}
