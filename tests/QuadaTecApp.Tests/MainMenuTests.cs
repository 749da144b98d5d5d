using System.Linq;
using System.Windows.Forms;
using AlnoLio;
using QuadaTecApp;
using Xunit;

public class MainMenuTests
{
    /// <summary>
    /// The server's setMenuItems, dispatched as the server sends it, reaches the main window's menu
    /// items inside their drop-down: an added item is disabled and enabled, a check item checked and
    /// unchecked, and a removed item is gone.
    /// </summary>
    [Fact]
    public void SetMenuItemsReachesDropDownItems()
    {
        using (AppServer srv = new AppServer())
        using (MainForm f = Program.boot())
        {
            BWSession s = f.Controller.login(srv.Url, "demo", "demo", 0, null, null);
            const string ns = " xmlns='http://www.norrelix-net.com/2001/ixsalix/ehtml'";
            System.Func<string, ToolStripMenuItem> item = id => f.MainMenuStrip.Items.OfType<ToolStripMenuItem>()
                .SelectMany(m => m.DropDownItems.OfType<ToolStripMenuItem>()).FirstOrDefault(i => i.Name == id);
            System.Action<string> cmd = x => { s.Dispatcher.dispatchResponse("<response><cmd name='setMenuItems' menu='Srv'>" + x + "</cmd></response>", null); Application.DoEvents(); };
            cmd("<add><mi" + ns + " id='mainMi' label='From the server'/><mci" + ns + " id='mainMc' label='Flag'/></add>");
            Assert.NotNull(item("mainMi"));
            cmd("<disable><id>mainMi</id></disable><check><id>mainMc</id></check>");
            Assert.False(item("mainMi").Enabled);
            Assert.True(item("mainMc").Checked);
            cmd("<enable><id>mainMi</id></enable><uncheck><id>mainMc</id></uncheck>");
            Assert.True(item("mainMi").Enabled);
            Assert.False(item("mainMc").Checked);
            cmd("<remove><id>mainMi</id></remove>");
            Assert.Null(item("mainMi"));
            Assert.NotNull(item("mainMc"));
            f.Controller.logout(BWSession.LogoutState.UserClose);
        }
    }
}
