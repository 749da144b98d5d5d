using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using AlnoLio;
using BWXmlRpcClient;
using Xunit;

/// <summary>
/// Session edges against the stand-in: communication errors, session death, inactivity lock,
/// proxy credentials.
/// </summary>
public class SessionEdgeTests
{
	class UI : UIAdapter
	{
		public int Died, Inactive;
		public override void sessionDied() { Died++; }
		public override void setInactive() { Inactive++; }
	}

	/// <summary>
	/// The open form with this title (a message box, a dialog), or null after the wait.
	/// </summary>
	static Form form(string title, int ms = 10000)
	{
		Form f = null;
		AppServer.waitFor(() =>
		{
			try { f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == title && x.Visible); }
			catch (InvalidOperationException) { }
			return f != null;
		}, ms);
		return f;
	}

	static void answer(string title, DialogResult r, Action<Form> fill = null)
	{
		Form f = form(title);
		Assert.True(f != null, "no window " + title);
		f.Invoke((MethodInvoker)delegate
		{
			if (fill != null) fill(f);
			f.DialogResult = r;
		});
	}

	static BWDialog hello(BWController ctrl, BWSession s)
	{
		s.startProcess("hello", null);
		Assert.True(AppServer.waitFor(() => ctrl.DlgContainer.CurrentDialog != null));
		return ctrl.DlgContainer.CurrentDialog;
	}

	static void sayHello(BWDialog d, string name)
	{
		d.lookupElement("edName")._ctrl.Text = name;
		Assert.True(AppServer.waitFor(AppServer.idle));
		((Button)d.lookupElement("btnHello")._ctrl).PerformClick();
	}

	/// <summary>
	/// A command the server answers with an HTTP error brings handleComError's dialog: Cancel (and
	/// not ending the main session) drops the command; Retry sends it again and takes the reply.
	/// </summary>
	[Fact]
	public void ComErrorCancelDropsRetrySends()
	{
		using (AppServer srv = new AppServer("--fail sayHello:2 --fail-with 500"))
		{
			BWSubsys.USE_GUI_STATE = false;
			BWController ctrl = new BWController(new UI(), null);
			BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
			BWDialog d = hello(ctrl, s);
			Control lbl = d.lookupElement("lblGreeting")._ctrl;
			string before = lbl.Text;

			sayHello(d, "Anna");
			answer("HTTP-Fehler", DialogResult.Cancel);
			answer("Bitte bestätigen", DialogResult.Cancel);
			Assert.Null(form("HTTP-Fehler", 1500));
			Assert.Equal(before, lbl.Text);

			sayHello(d, "Bea");
			answer("HTTP-Fehler", DialogResult.Retry);
			Assert.True(AppServer.waitFor(() => lbl.Text == "Hello, Bea!"), lbl.Text);
			Assert.True(s.Connected);
			ctrl.logout(BWSession.LogoutState.UserLogout);
		}
	}

	/// <summary>
	/// A session that the server has ended dies, and the UI is told: through the back channel
	/// (COMM_LOST), and, without one, through the next command (SESSION_INVALID).
	/// </summary>
	[Fact]
	public void EndedSessionDies()
	{
		using (AppServer srv = new AppServer("--session-seconds 1"))
		{
			UI ui = new UI();
			BWController ctrl = new BWController(ui, null);
			BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
			Assert.True(AppServer.waitFor(() => ui.Died == 1 && !s.Connected));

			s = ctrl.login(srv.Url, "demo", "demo", 0, "?BChannelType=none", null);
			Thread.Sleep(1500);
			Assert.True(s.Connected);
			s.startProcess("hello", null);
			Assert.True(AppServer.waitFor(() => ui.Died == 2 && !s.Connected));
		}
	}

	/// <summary>
	/// After the idle time the watchdog locks (setInactive); reactivate refuses a wrong password
	/// and takes the right one, which starts the watchdog again.
	/// </summary>
	[Fact]
	public void InactivityLockAndReactivate()
	{
		using (AppServer srv = new AppServer())
		{
			UI ui = new UI();
			BWController ctrl = new BWController(ui, null);
			BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
			BWActivityWatchdog.Default.stop();
			BWActivityWatchdog.Default.start(ctrl, 1);
			Assert.True(AppServer.waitFor(() => ui.Inactive == 1, 3000));

			Assert.False(s.reactivate("wrong"));
			Thread.Sleep(1500);
			Assert.Equal(1, ui.Inactive);
			Assert.True(s.reactivate("demo"));
			Assert.True(AppServer.waitFor(() => ui.Inactive == 2, 3000));
			BWActivityWatchdog.Default.start(ctrl, 300);
			ctrl.logout(BWSession.LogoutState.UserLogout);
		}
	}

	/// <summary>
	/// Through a proxy that wants credentials: the login asks for them (ProxyAuthDlg), stores them
	/// (AlnoLio_Auth), they read back, and a command that meets the proxy's 407 again uses the
	/// stored ones without asking.
	/// </summary>
	[Fact]
	public void ProxyCredentialsStoredAndUsed()
	{
		string bca = Path.Combine(BWRuntime.ResourceDir, "AlnoLio_Auth.bca");
		IWebProxy old = WebRequest.DefaultWebProxy;
		using (AppServer srv = new AppServer("--proxy-auth pu:ppw"))
		{
			try
			{
				File.Delete(bca);
				BWAuth.ProxyCredential = null;
				WebRequest.DefaultWebProxy = new WebProxy(srv.Url, true);
				BWController ctrl = new BWController(new UI(), null);
				Thread t = new Thread(() => answer("Proxy-Anmeldung", DialogResult.OK, f =>
				{
					f.Controls["tfUser"].Text = "pu";
					f.Controls["tfPasswd"].Text = "ppw";
					((CheckBox)f.Controls["cbStore"]).Checked = true;
				}));
				t.Start();
				BWSession s = ctrl.login("http://appserver.test/", "demo", "demo", 0, null, null);
				t.Join();
				Assert.NotNull(s);

				BWXmlCryptedUserConfig c = new BWXmlCryptedUserConfig("AlnoLio_Auth");
				Assert.Equal("pu", c.getValue(string.Empty, "proxy", "user"));
				Assert.Equal("ppw", c.getValue(string.Empty, "proxy", "password"));

				WebRequest.DefaultWebProxy.Credentials = null;
				hello(ctrl, s);
				Assert.Same(BWAuth.ProxyCredential, WebRequest.DefaultWebProxy.Credentials);
				ctrl.logout(BWSession.LogoutState.UserLogout);
			}
			finally
			{
				WebRequest.DefaultWebProxy = old;
				File.Delete(bca);
			}
		}
	}
}
