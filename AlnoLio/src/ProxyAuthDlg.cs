/*
 * Builds a fixed-size dialog entirely in code, centered on the screen and without minimize or
 * maximize boxes: two labeled text boxes, a checkbox and two buttons. Each button's DialogResult
 * closes the form and becomes the value of ShowDialog, so nothing else in the form handles the
 * clicks.
 */
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace AlnoLio
{
	// Asks for the proxy user and password; callers read the controls tfUser, tfPasswd and cbStore.
	public class ProxyAuthDlg : Form
	{
		/// <summary>
		/// A null credential leaves the user box empty; the password box always starts empty, even
		/// when c holds a password.
		/// </summary>
		public ProxyAuthDlg(NetworkCredential c)
		{
			Text = "Proxy-Anmeldung";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new Size(300, 135);
			Controls.Add(new Label { Text = "Benutzer", Location = new Point(10, 13), AutoSize = true });
			Controls.Add(new TextBox { Name = "tfUser", Text = c != null ? c.UserName : "", Bounds = new Rectangle(90, 10, 200, 20) });
			Controls.Add(new Label { Text = "Passwort", Location = new Point(10, 43), AutoSize = true });
			Controls.Add(new TextBox { Name = "tfPasswd", UseSystemPasswordChar = true, Bounds = new Rectangle(90, 40, 200, 20) });
			Controls.Add(new CheckBox { Name = "cbStore", Text = "Anmeldedaten speichern", Bounds = new Rectangle(90, 68, 200, 20) });
			// AcceptButton and CancelButton below tie Enter to this button and Escape to the
			// cancel button, so both keys close the dialog with the matching result.
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(130, 100, 75, 25) };
			Button cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(215, 100, 75, 25) };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
