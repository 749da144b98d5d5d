/*
 * Shows a fixed-size password prompt with a masked text box and OK and Abbrechen buttons. Enter
 * presses OK and Escape presses Abbrechen. Password reads the text box directly, so the caller
 * reads it once the dialog has returned.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AlnoLio
{
	// Asks for the private key password of a certificate to install.
	public class BWCertInstallDlg : Form
	{
		private TextBox _tfPasswd = new TextBox { UseSystemPasswordChar = true, Bounds = new Rectangle(90, 10, 200, 20) };

		public BWCertInstallDlg()
		{
			Text = "Zertifikat installieren";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new Size(300, 75);
			Controls.Add(new Label { Text = "Passwort", Location = new Point(10, 13), AutoSize = true });
			Controls.Add(_tfPasswd);
			// Each button's DialogResult closes a dialog shown with ShowDialog and hands that
			// value back as its result.
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(130, 42, 75, 25) };
			Button cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(215, 42, 75, 25) };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public string Password { get { return _tfPasswd.Text; } }
	}
}
