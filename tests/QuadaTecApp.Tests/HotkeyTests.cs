using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AlnoLio;
using QuadaTecApp;
using Xunit;

public class HotkeyTests
{
    /// <summary>
    /// F7 coming to the booted main window (its key message, as the window system hands it on)
    /// sends handleFuncKey with the key and the focused element's id; the stand-in's reply shows
    /// both in the dialog.
    /// </summary>
    [Fact]
    public void F7SendsHandleFuncKeyWithFocusedId()
    {
        using (AppServer srv = new AppServer())
        using (MainForm f = Program.boot())
        {
            BWDialog d = startKeys(f, srv);
            f.ActiveControl = d.lookupElement("edKeysName")._ctrl;
            Message m = Message.Create(IntPtr.Zero, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.F7, IntPtr.Zero);
            Assert.True(f.PreProcessMessage(ref m));
            Control lbl = d.lookupElement("lblKeysStatus")._ctrl;
            Assert.True(AppServer.waitFor(() => lbl.Text == "Function key F7 on edKeysName"), lbl.Text);
            f.Controller.logout(BWSession.LogoutState.UserClose);
        }
    }

    /// <summary>
    /// Ctrl+P, as the main window passes it to the hotkey hook, puts the dotted id path of the
    /// active element (below the dialog) on the clipboard.
    /// </summary>
    [Fact]
    public void CtrlPPutsElementPathOnClipboard()
    {
        using (AppServer srv = new AppServer())
        using (MainForm f = Program.boot())
        {
            BWDialog d = startKeys(f, srv);
            f.ActiveControl = d.lookupElement("edKeysNote")._ctrl;
            Clipboard.SetText("-");
            Assert.True(BWHotKeyHook.process(f, null, Keys.Control | Keys.P));
            Assert.Equal("grpKeys.edKeysNote", Clipboard.GetText());
            f.Controller.logout(BWSession.LogoutState.UserClose);
        }
    }

    /// <summary>
    /// A global &lt;key&gt; of the dialog's XML fires when the main window (accelerators installed at
    /// boot) gets the key down: its method goes to the stand-in with the element's id and value.
    /// </summary>
    [Fact]
    public void AcceleratorFromKeyXmlFiresItsMethod()
    {
        using (AppServer srv = new AppServer())
        using (MainForm f = Program.boot())
        {
            BWDialog d = startKeys(f, srv);
            d.lookupElement("edKeysName")._ctrl.Text = "Anna";
            KeyEventArgs e = new KeyEventArgs(Keys.Control | Keys.S);
            keyDown(f, e);
            Assert.True(e.Handled);
            Control lbl = d.lookupElement("lblKeysStatus")._ctrl;
            Assert.True(AppServer.waitFor(() => lbl.Text == "Ctrl+S on edKeysName: Anna"), lbl.Text);
            f.Controller.logout(BWSession.LogoutState.UserClose);
        }
    }

    /// <summary>
    /// A key of the dialog's XML that is not global fires only on its own control's key-down, not in
    /// the main window's pass; the key press goes no further (no new line in the editor).
    /// </summary>
    [Fact]
    public void ControlKeyFiresOnItsControlOnly()
    {
        using (AppServer srv = new AppServer())
        using (MainForm f = Program.boot())
        {
            BWDialog d = startKeys(f, srv);
            Control ed = d.lookupElement("edKeysNote")._ctrl;
            ed.Text = "x";
            KeyEventArgs e = new KeyEventArgs(Keys.Control | Keys.Return);
            keyDown(f, e);
            Assert.False(e.Handled);
            keyDown(ed, e);
            Assert.True(e.SuppressKeyPress);
            Control lbl = d.lookupElement("lblKeysStatus")._ctrl;
            Assert.True(AppServer.waitFor(() => lbl.Text == "Ctrl+Return on edKeysNote: x"), lbl.Text);
            f.Controller.logout(BWSession.LogoutState.UserClose);
        }
    }

    /// <summary>
    /// F1 on a field with a help id opens the help window with the config's title and the toolbar
    /// images of the program's resource assembly, at the field's page under the config's help uri.
    /// </summary>
    [Fact]
    public void F1OpensHelpWindowAtFieldPage()
    {
        using (AppServer srv = new AppServer())
        using (MainForm f = Program.boot())
        {
            BWDialog d = startKeys(f, srv);
            Assert.True(BWHotKeyHook.process(f, d.lookupElement("edKeysName")._ctrl, Keys.F1));
            BWHelpDlg h = BWHelpDlg.Default;
            Assert.True(h.Visible);
            Assert.Equal("QuadaTec Hilfe", h.Text);
            ToolStrip ts = h.Controls.OfType<ToolStrip>().Single();
            Assert.All(ts.Items.OfType<ToolStripItem>().Where(i => !(i is ToolStripSeparator)), i => Assert.NotNull(i.Image));
            Uri u = (Uri)typeof(BWHelpDlg).GetField("_initUri", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(h);
            Assert.Equal(new Uri(Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "help", "keys.html")), u);
            h.Close();
            f.Controller.logout(BWSession.LogoutState.UserClose);
        }
    }

    // The key-down event as the window system raises it on that control.
    private static void keyDown(Control c, KeyEventArgs e)
    {
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { e });
    }

    private static BWDialog startKeys(MainForm f, AppServer srv)
    {
        BWSession s = f.Controller.login(srv.Url, "demo", "demo", 0, null, null);
        s.startProcess("keys", null);
        Assert.True(AppServer.waitFor(() => f.Controller.DlgContainer.CurrentDialog != null));
        return f.Controller.DlgContainer.CurrentDialog;
    }
}
