using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using AlnoLio;
using Xunit;

public class PortalTests
{
    static ToolStrip titleBar(BWElement portlet) { return (ToolStrip)portlet._ctrl.Controls[0]; }

    static ToolStripItem sysButton(BWElement portlet, string cmd)
    {
        return titleBar(portlet).Items.Cast<ToolStripItem>().First(i => i.Text == cmd);
    }

    // The replies are applied on this thread (the portal's controls have handles), so it pumps.
    static bool waitFor(System.Func<bool> cond)
    {
        return AppServer.waitFor(() => { Application.DoEvents(); return cond(); });
    }

    // the layout that a test left in the shared app settings
    static void clearLayout()
    {
        XmlNode n = XMLUtils.selectNode(BWXmlAppSettings.Default.DocElement, "portal");
        if (n != null) n.ParentNode.RemoveChild(n);
    }

    static BWDialog open(BWSession s, BWController ctrl)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(AppServer.Root, "stubs", "appserver", "scenario", "dialogs", "portal.xml"));
        Assert.True(s.Dispatcher.dispatchResponse("<response><cmd name='openDialog' ph='1'>" + doc.DocumentElement.OuterXml + "</cmd></response>", null));
        return ctrl.DlgContainer.CurrentDialog;
    }

    /// <summary>
    /// The portal's layout (a pane's size, the portlets' states) is read from the app settings when
    /// the dialog opens, a change of state is written back, and the next opening shows it.
    /// </summary>
    [Fact]
    public void LayoutIsKeptInTheAppSettingsAndRestored()
    {
        BWController ctrl = new BWController(null, null);
        BWSession s = new BWSession(ctrl, "http://127.0.0.1:1/", "u", "p", 0, null, 7);
        ctrl.addSession(s);
        Form f = new Form { ClientSize = new System.Drawing.Size(900, 500) };
        ctrl.View.Dock = DockStyle.Fill;
        f.Controls.Add(ctrl.View);
        clearLayout();
        BWXmlAppSettings.Default.setValue("300", "portal", "dlgPortal", "left", "dx");
        BWXmlAppSettings.Default.setValue(BWPortlet.ViewState.min, "portal", "dlgPortal", "pInfo", "vstate");
        try
        {
            BWDialog d = open(s, ctrl);
            BWPortlet nav = (BWPortlet)d.lookupElement("pNav"), main = (BWPortlet)d.lookupElement("pMain"), info = (BWPortlet)d.lookupElement("pInfo");
            Assert.Equal("Navigation", titleBar(nav).Items["title"].Text);
            Assert.Equal(new[] { "pMain", "pInfo" }, d._portal.getPortlets("top").Select(p => p.Id));
            Assert.Equal(300, ((SplitContainer)nav._ctrl.Parent.Parent).SplitterDistance);
            Assert.Equal(BWPortlet.ViewState.min, info.VState);
            Assert.True(info._ctrl.Height < main._ctrl.Height / 4);
            Assert.NotNull(sysButton(info, "maximizePortlet"));

            s.Dispatcher.dispatchResponse("<response><cmd id='pMain' name='maximize'/></response>", null);
            Assert.Equal("max", BWXmlAppSettings.Default.getValue("", "portal", "dlgPortal", "pMain", "vstate"));
            s.Dispatcher.dispatchResponse("<response><cmd name='closeDialog' ph='1'/></response>", null);

            d = open(s, ctrl);
            Assert.Equal(BWPortlet.ViewState.max, ((BWPortlet)d.lookupElement("pMain")).VState);
            Assert.Equal(BWPortlet.ViewState.min, ((BWPortlet)d.lookupElement("pInfo")).VState);
            Assert.Equal(300, ((SplitContainer)d.lookupElement("pNav")._ctrl.Parent.Parent).SplitterDistance);
        }
        finally
        {
            clearLayout();
            f.Dispose();
        }
    }

    /// <summary>
    /// A check menu item bound to "QuadaTecApp.Settings@path" shows the app settings' value and
    /// writes its own there, so it is saved with the window's settings.
    /// </summary>
    [Fact]
    public void BoundMenuItemKeepsItsValueInTheAppSettings()
    {
        BWXmlAppSettings.Default.setValue(true, "view", "testbind");
        XmlDocument d = new XmlDocument();
        d.LoadXml("<mci xmlns='" + BWXmlNamespace.EXTENDED_HTML + "' id='miTest' label='Test' bind='QuadaTecApp.Settings@view,testbind'/>");
        ToolStripMenuItem item = (ToolStripMenuItem)BWMenuElement.create(d.DocumentElement).createItem(new MenuStrip().Items, null);
        Assert.True(item.Checked);
        item.Checked = false;
        Assert.False(BWXmlAppSettings.Default.getValue(true, "view", "testbind"));
    }

    /// <summary>
    /// Against the stand-in: the title bar's buttons and perspective menu send their commands, and
    /// the server's replies (setTitle, close, maximize, setBusyLock) reach the portlets.
    /// </summary>
    [Fact]
    public void TitleBarCommandsReachTheServerAndItsCommandsThePortlets()
    {
        using (AppServer srv = new AppServer())
        {
            BWController ctrl = new BWController(null, null);
            Form f = new Form { ClientSize = new System.Drawing.Size(900, 500) };
            ctrl.View.Dock = DockStyle.Fill;
            f.Controls.Add(ctrl.View);
            BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            s.startProcess("portal", null);
            Assert.True(AppServer.waitFor(() => ctrl.DlgContainer.CurrentDialog != null));
            BWDialog d = ctrl.DlgContainer.CurrentDialog;
            BWPortlet nav = (BWPortlet)d.lookupElement("pNav"), main = (BWPortlet)d.lookupElement("pMain"), info = (BWPortlet)d.lookupElement("pInfo");

            ToolStripDropDownButton persp = titleBar(nav).Items.OfType<ToolStripDropDownButton>().Single();
            // A click on a menu entry is the menu's ItemClicked (Mono's PerformClick raises only Click).
            typeof(ToolStrip).GetMethod("OnItemClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(persp.DropDown, new object[] { new ToolStripItemClickedEventArgs(persp.DropDownItems["tree"]) });
            Assert.True(waitFor(() => nav.Title == "Navigation: tree"), nav.Title);

            ToolStripItem min = sysButton(main, "minimizePortlet");
            min.PerformClick();
            Assert.Equal(BWPortlet.ViewState.min, main.VState);
            Assert.Equal("maximizePortlet", min.Text);
            min.PerformClick();
            Assert.Equal(BWPortlet.ViewState.normal, main.VState);
            Assert.Equal("minimizePortlet", min.Text);

            BWPortlet log = (BWPortlet)d.lookupElement("pLog");
            Assert.True(AppServer.waitFor(AppServer.idle));
            ((ToolStripItem)titleBar(log).Items["btnLock"]).PerformClick();
            Assert.True(waitFor(() => info.VState == BWPortlet.ViewState.max), info.VState.ToString());
            Assert.False(main.getCtrlElements()[0]._ctrl.Enabled);
            sysButton(log, "closePortlet").PerformClick();
            Assert.True(waitFor(() => d.lookupElement("pLog") == null));

            ctrl.logout(BWSession.LogoutState.UserLogout);
            clearLayout();
            f.Dispose();
        }
    }
}
