using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using AlnoLio;
using Xunit;

public class WidgetCommandTests
{
    const string NS = "http://www.norrelix-net.com/2001/ixsalix/ehtml";

    /// <summary>
    /// A controller with a session and its view in a window; server replies go through the
    /// session's dispatcher as the client gets them.
    /// </summary>
    sealed class Client : System.IDisposable
    {
        public readonly BWController Ctrl = new BWController(null, null);
        public readonly BWSession Ses;
        readonly Form _f = new Form { ClientSize = new System.Drawing.Size(900, 500) };

        public Client()
        {
            Ses = new BWSession(Ctrl, "http://127.0.0.1:1/", "u", "p", 0, null, 7);
            Ctrl.addSession(Ses);
            Ctrl.View.Dock = DockStyle.Fill;
            _f.Controls.Add(Ctrl.View);
            _f.Show();
        }

        public void reply(string cmds) { Assert.True(Ses.Dispatcher.dispatchResponse("<response>" + cmds + "</response>", null)); }

        public void open(string dialogFile, int ph)
        {
            XmlDocument d = new XmlDocument();
            d.Load(Path.Combine(AppServer.Root, "stubs", "appserver", "scenario", "dialogs", dialogFile));
            reply("<cmd name='openDialog' ph='" + ph + "'>" + d.DocumentElement.OuterXml + "</cmd>");
        }

        public T ctl<T>(string id) where T : Control { return (T)Ctrl.View.Controls.Find(id, true)[0]; }

        public void Dispose() { Ctrl.DlgContainer.closeDialogs(); _f.Dispose(); }
    }

    /// <summary>
    /// A command's root picks the dialog: "" the current one (here a popup), "root" the root
    /// dialog, else the dialog of that id; a dotted id is a path below the dialog.
    /// </summary>
    [Fact]
    public void DispatcherFindsTheElementByRootAndPath()
    {
        using (Client c = new Client())
        {
            c.reply("<cmd name='openDialog' ph='1'><dialog xmlns='" + NS + "' id='dA'><label id='lbl'>a</label>"
                + "<toolbar id='tb'><tbbutton id='b1'><val>one</val></tbbutton></toolbar></dialog></cmd>");
            c.reply("<cmd name='openDialog' ph='1' owner='root'><dialog xmlns='" + NS + "' id='dB'><label id='lbl'>b</label></dialog></cmd>");
            DialogContainer dc = c.Ctrl.DlgContainer;
            Assert.Equal("dA", dc.RootDialog.Id);
            Assert.Equal("dB", dc.CurrentDialog.Id);
            Control la = dc.getDialog("dA").lookupElement("lbl")._ctrl, lb = dc.getDialog("dB").lookupElement("lbl")._ctrl;

            c.reply("<cmd id='lbl' root='' name='setContent'>current</cmd>");
            Assert.Equal("current", lb.Text);
            c.reply("<cmd id='lbl' root='root' name='setContent'>root</cmd>");
            Assert.Equal("root", la.Text);
            c.reply("<cmd id='lbl' root='dB' name='setContent'>by id</cmd><cmd id='lbl' root='dX' name='setContent'>none</cmd>");
            Assert.Equal("by id", lb.Text);
            Assert.Equal("root", la.Text);

            c.reply("<cmd id='tb.b1' root='dA' name='setText'><text>two</text></cmd>");
            Assert.Equal("two", ((ToolStrip)dc.getDialog("dA").lookupElement("tb")._ctrl).Items["b1"].Text);
        }
    }

    /// <summary>
    /// The list keeps the server's order until it is sorted, takes added items, and takes new
    /// content with a new header after a sort; the tree adds nodes under a parent and shows an
    /// image the server gives a node.
    /// </summary>
    [Fact]
    public void ListAndTreeTakeTheirCommands()
    {
        using (Client c = new Client())
        {
            c.open("widgets_lists.xml", 1);
            ListView lv = c.ctl<ListView>("w2List");
            string names() => string.Join(",", lv.Items.Cast<ListViewItem>().Select(i => i.Name));
            Assert.Equal("p1,p2,p3,p4", names());
            c.reply("<cmd id='w2List' name='addItems'><items><li id='p5'><lc>Emil</lc><lc>Essen</lc><lc>19</lc></li></items></cmd>");
            Assert.Equal("p1,p2,p3,p4,p5", names());
            c.reply("<cmd id='w2List' name='sort'><idx>2</idx><ascend>false</ascend></cmd>");
            Assert.Equal("p3,p1,p4,p5,p2", names());
            c.reply("<cmd id='w2List' name='setContent'><lhead><lc>Word</lc></lhead><lbody><ldata><li id='x2'><lc>b</lc></li><li id='x1'><lc>a</lc></li></ldata></lbody></cmd>");
            Assert.Equal("x2,x1", names());

            TreeView tv = c.ctl<TreeView>("w2Tree");
            c.reply("<cmd id='w2Tree' name='addItems'><items><ti id='bean'>Bean</ti></items><parentNodeId>veg</parentNodeId></cmd>");
            Assert.Equal(new[] { "leek", "bean" }, tv.Nodes["veg"].Nodes.Cast<TreeNode>().Select(n => n.Name).ToArray());
            c.reply("<cmd id='w2Tree' name='setItemsImage'><items><id>fruit</id></items><img src='images/widgets_dot.png'/></cmd>");
            Assert.False(string.IsNullOrEmpty(tv.Nodes["fruit"].ImageKey));
            c.reply("<cmd id='w2Tree' name='replaceItems'><items><ti id='veg'>Veg</ti><tdata><ti id='kale'>Kale</ti></tdata></items></cmd>");
            Assert.Equal(new[] { "kale" }, tv.Nodes["veg"].Nodes.Cast<TreeNode>().Select(n => n.Name).ToArray());
        }
    }

    /// <summary>
    /// The choice selects an item by id; the notebook inserts a page the server sends and fills
    /// a page on request; the compound adds and removes controls and focuses its first one.
    /// </summary>
    [Fact]
    public void ChoiceNotebookAndCompoundTakeTheirCommands()
    {
        using (Client c = new Client())
        {
            c.open("widgets_values.xml", 1);
            ComboBox cb = c.ctl<ComboBox>("w1Choice");
            c.reply("<cmd id='w1Choice' name='selectItem'><id>gamma</id></cmd>");
            Assert.Equal(2, cb.SelectedIndex);

            c.open("widgets_containers.xml", 2);
            TabControl tc = c.ctl<TabControl>("w3Book");
            c.reply("<cmd id='w3Book' name='insertPage'><idx>1</idx><bookpage xmlns='" + NS + "' id='pgNew'><booktab label='New'/></bookpage><select/></cmd>");
            Assert.Equal(new[] { "pgOne", "pgNew", "pgTwo", "pgLazy" }, tc.TabPages.Cast<TabPage>().Select(p => p.Name).ToArray());
            Assert.Equal(1, tc.SelectedIndex);
            c.reply("<cmd id='w3Book' name='setPageContent'><id>pgLazy</id><bookpage xmlns='" + NS + "' id='pgLazy'><label id='lz'>sent</label></bookpage></cmd>");
            Assert.Equal("sent", tc.TabPages["pgLazy"].Controls["lz"].Text);

            Control comp = c.ctl<Control>("w3Comp");
            c.reply("<cmd id='w3Comp' name='addControls'><controls><button xmlns='" + NS + "' id='w3CBtn' value='Added'/></controls></cmd>"
                + "<cmd id='w3Comp' name='removeControls'><controls><id>w3CEd2</id></controls></cmd>"
                + "<cmd id='w3Comp' name='setFocus'/>");
            Assert.Equal(new[] { "w3CLabel", "w3CEd", "w3CBtn" }, comp.Controls.Cast<Control>().Select(x => x.Name).ToArray());
            Assert.Same(comp.Controls["w3CEd"], comp.FindForm().ActiveControl);
        }
    }

    /// <summary>
    /// A list item the server disables shows disabled and takes none of the user's checks and
    /// selections (no event is raised for them); enabled again it looks as before and takes them.
    /// </summary>
    [Fact]
    public void DisabledListItemRefusesTheUsersCheckAndSelection()
    {
        using (Client c = new Client())
        {
            c.open("widgets_lists.xml", 1);
            ListView lv = c.ctl<ListView>("w2List");
            ListViewItem carla = lv.Items["p3"];
            int fore = carla.SubItems[1].ForeColor.ToArgb(), raised = 0;
            // Counted as the list's own handlers see them: its event filter keeps them from put-backs.
            lv.ItemChecked += (o, e) => raised += ((BWCtrl)lv.Tag)._inEvtFilter ? 0 : 1;
            lv.ItemSelectionChanged += (o, e) => raised += ((BWCtrl)lv.Tag)._inEvtFilter ? 0 : 1;
            string cmd = "<cmd id='w2List' name='setItemsEnabled'><items><id>p3</id></items><enabled>{0}</enabled></cmd>";
            c.reply(string.Format(cmd, "false"));
            Assert.Equal(System.Drawing.SystemColors.GrayText.ToArgb(), carla.SubItems[1].ForeColor.ToArgb());
            carla.Checked = true;
            carla.Selected = true;
            Assert.False(carla.Checked || carla.Selected || raised > 0);

            c.reply(string.Format(cmd, "true"));
            Assert.Equal(fore, carla.SubItems[1].ForeColor.ToArgb());
            carla.Checked = true;
            Assert.True(carla.Checked && raised == 1);
        }
    }

    /// <summary>
    /// Against the stand-in: an item chosen in a combo cell of the data grid, with the mouse or with
    /// the keys of its open list, stays in the cell, and the grid's validate event sends it.
    /// </summary>
    [Fact]
    public void GridComboChoiceStaysAndIsValidated()
    {
        using (AppServer srv = new AppServer())
        using (Form f = new Form { ClientSize = new System.Drawing.Size(900, 500) })
        {
            BWController ctrl = new BWController(null, null);
            f.Controls.Add(ctrl.View);
            f.Show();
            BWSession s = ctrl.login(srv.Url, "demo", "demo", 0, null, null);
            s.startProcess("helpers", null);
            // The replies are applied on this thread (the controls have handles), so it pumps.
            System.Func<System.Func<bool>, bool> waitFor = cond => AppServer.waitFor(() => { Application.DoEvents(); return cond(); });
            Assert.True(waitFor(() => ctrl.DlgContainer.CurrentDialog != null && AppServer.idle()));
            BWDialog d = ctrl.DlgContainer.CurrentDialog;
            DataGridView g = (DataGridView)d.lookupElement("hpGrid")._ctrl;
            g.CurrentCell = g[1, 0];
            Assert.True(g.BeginEdit(false));
            ((ComboBox)g.EditingControl).SelectedItem = "mittel";
            Control lbl = d.lookupElement("hpStatus")._ctrl;
            Assert.True(waitFor(() => lbl.Text == "Grid cell row 0, column 1: mittel"), lbl.Text);
            Assert.Equal("mittel", g[1, 0].Value);

            // By keyboard: Up and Return, as the window system gives them to the grid while the list is open.
            Assert.True(g.IsCurrentCellInEditMode, "edit");
            ((ComboBox)g.EditingControl).DroppedDown = true;
            foreach (Keys k in new[] { Keys.Up, Keys.Return })
                typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(g, new object[] { Message.Create(g.Handle, 0x100 /* WM_KEYDOWN */, (System.IntPtr)k, System.IntPtr.Zero) });
            Assert.True(waitFor(() => lbl.Text == "Grid cell row 0, column 1: klein"), lbl.Text);
            Assert.Equal(new System.Drawing.Point(1, 0), g.CurrentCellAddress);
            // Return on the focused combo box with its list open only closes the list.
            ComboBox cb = (ComboBox)g.EditingControl;
            cb.DroppedDown = true;
            Message r = Message.Create(cb.Handle, 0x100 /* WM_KEYDOWN */, (System.IntPtr)Keys.Return, System.IntPtr.Zero);
            Assert.True(cb.PreProcessMessage(ref r));
            Assert.True(!cb.DroppedDown && g.IsCurrentCellInEditMode && g.CurrentCellAddress.Y == 0);
            ctrl.logout(BWSession.LogoutState.UserLogout);
        }
    }
}
