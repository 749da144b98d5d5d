/*
 * Checks, with no server, that a dialog in an openDialog reply becomes WinForms controls in the
 * controller's view, that a later setContent command addressed by element id changes a label, and
 * that closeDialog removes the dialog and empties the view. Replies go straight to the session's
 * dispatcher, not over HTTP.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml;
using AlnoLio;
using Xunit;

public class DialogTests
{
    /// <summary>
    /// A server reply opens a scenario dialog through the registry and the element model, and a
    /// later command, dispatched as the server sends it, changes a widget.
    /// </summary>
    [Fact]
    public void ScenarioDialogBecomesControlsAndTakesServerCommands()
    {
        BWController ctrl = new BWController(null, null);
        BWSession s = new BWSession(ctrl, "http://127.0.0.1:1/", "u", "p", 0, null, 7);
        ctrl.addSession(s);
        Form f = new Form { ClientSize = new System.Drawing.Size(500, 300) };
        ctrl.View.Dock = DockStyle.Fill;
        f.Controls.Add(ctrl.View);
        XmlDocument doc = new XmlDocument();
        doc.Load(Path.Combine(AppServer.Root, "stubs", "appserver", "scenario", "dialogs", "hello.xml"));

        // The dialog file's root element is wrapped in an openDialog command, the way a server
        // reply carries it.
        Assert.True(s.Dispatcher.dispatchResponse("<response><cmd name='openDialog' ph='1'>" + doc.DocumentElement.OuterXml + "</cmd></response>", null));

        BWDialog d = ctrl.DlgContainer.CurrentDialog;
        Assert.Equal("dlgHello", d.Id);
        Control lbl = ctrl.View.Controls.Find("lblGreeting", true)[0];
        Control ed = ctrl.View.Controls.Find("edName", true)[0];
        Control btn = ctrl.View.Controls.Find("btnHello", true)[0];
        Assert.IsAssignableFrom<LinkLabel>(lbl);
        Assert.IsAssignableFrom<TextBox>(ed);
        Assert.IsAssignableFrom<Button>(btn);
        Assert.Equal("Type your name and press Hello.", lbl.Text);
        Assert.Equal("Hello", btn.Text);
        Assert.Equal(new System.Drawing.Rectangle(250, 40, 90, 24), btn.Bounds);
        // The control's Tag holds the same element object the dialog returns for that id.
        Assert.Same(d.lookupElement("edName"), ed.Tag);

        s.Dispatcher.dispatchResponse("<response><cmd id='lblGreeting' name='setContent'>Hello, Anna!</cmd></response>", null);
        Assert.Equal("Hello, Anna!", lbl.Text);

        s.Dispatcher.dispatchResponse("<response><cmd name='closeDialog' ph='1'/></response>", null);
        Assert.Null(ctrl.DlgContainer.CurrentDialog);
        // Once the only dialog closes, the view has no controls left.
        Assert.Empty(ctrl.View.Controls);
        f.Dispose();
    }
}
