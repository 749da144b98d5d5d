/*
 * Builds the login dialog in code: labelled rows for server, user, password and language, OK and
 * cancel buttons, and a button that installs a certificate file through BWCert. The caller shows
 * it modally and then reads Url, User, Password and Lang. A static helper builds the smaller
 * unlock dialog for a locked session.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AlnoLio;

namespace QuadaTecApp
{
	/// <summary>
	/// The login: server address, user, password and language; and the install of a certificate
	/// that the server's certificate is checked against.
	/// </summary>
	public class LoginDlg : Form
	{
		private readonly TextBox _url = new TextBox();
		private readonly TextBox _user = new TextBox();
		private readonly TextBox _pw = new TextBox { UseSystemPasswordChar = true };
		private readonly ComboBox _lang = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

		public string Url { get { return _url.Text.Trim(); } }
		public string User { get { return _user.Text.Trim(); } }
		/// <summary>
		/// The password is not trimmed, unlike Url and User, so leading or trailing spaces stay
		/// part of it.
		/// </summary>
		public string Password { get { return _pw.Text; } }
		/// <summary>
		/// The drop-down list holds only BWLang.Code values and DE_DE is preselected, so
		/// SelectedItem unboxes to one of them.
		/// </summary>
		public BWLang.Code Lang { get { return (BWLang.Code)_lang.SelectedItem; } }

		public LoginDlg(string url, string user)
		{
			Text = "Anmeldung";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(360, 170);
			_url.Text = url;
			_user.Text = user;
			foreach (BWLang.Code c in Enum.GetValues(typeof(BWLang.Code))) _lang.Items.Add(c);
			_lang.SelectedItem = BWLang.Code.DE_DE;
			row(0, "Server:", _url);
			row(1, "Benutzer:", _user);
			row(2, "Passwort:", _pw);
			row(3, "Sprache:", _lang);
			Button ok = new Button { Text = "Anmelden", DialogResult = DialogResult.OK, Bounds = new Rectangle(180, 135, 85, 25) };
			Button cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(270, 135, 80, 25) };
			Button cert = new Button { Text = "Zertifikat...", Bounds = new Rectangle(10, 135, 90, 25) };
			// This button has no DialogResult, so a click runs the install and leaves the login
			// dialog open.
			cert.Click += (o, e) => installCertificate();
			Controls.Add(ok);
			Controls.Add(cancel);
			Controls.Add(cert);
			AcceptButton = ok;
			CancelButton = cancel;
			// Focus goes to the user box when the constructor got a null or empty user, otherwise
			// straight to the password.
			Shown += (o, e) => (string.IsNullOrEmpty(user) ? _user : _pw).Focus();
		}

		/// <summary>
		/// Installs a certificate file (PKCS#12; BWCertInstallDlg asks for its password) in the
		/// user's store, where BWCert's validation of the server's certificate finds it.
		/// </summary>
		private void installCertificate()
		{
			using (OpenFileDialog d = new OpenFileDialog { Title = "Zertifikat installieren", Filter = "Zertifikate (*.pfx;*.p12)|*.pfx;*.p12|Alle Dateien (*.*)|*.*" })
			{
				if (d.ShowDialog(this) != DialogResult.OK) return;
				// The whole file is read into memory and passed to BWCert.userInstall; the
				// callback's bool chooses which message is shown.
				BWCert.userInstall(this, File.ReadAllBytes(d.FileName), ok => MessageBox.Show(this,
					ok ? "Das Zertifikat ist installiert." : "Das Zertifikat wurde nicht installiert.", Text));
			}
		}

		/// <summary>
		/// Places row i: for i = 2 the label sits at y 73 and the control at y 70, x 95 to 350
		/// within the 360-wide client area.
		/// </summary>
		private void row(int i, string label, Control c)
		{
			Controls.Add(new Label { Text = label, Bounds = new Rectangle(10, 13 + i * 30, 80, 20) });
			c.Bounds = new Rectangle(95, 10 + i * 30, 255, 22);
			// The control's Name is the label without its trailing colon, so "Passwort:" names the
			// box "Passwort".
			c.Name = label.TrimEnd(':');
			Controls.Add(c);
		}

		/// <summary>
		/// Asks the locked session's user for the password; null when cancelled.
		/// </summary>
		public static string askPassword(IWin32Window owner, string user)
		{
			using (Form f = new Form { Text = "Sperre", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, ClientSize = new Size(300, 100) })
			{
				TextBox pw = new TextBox { UseSystemPasswordChar = true, Bounds = new Rectangle(10, 35, 280, 22), Name = "Passwort" };
				Button ok = new Button { Text = "Entsperren", DialogResult = DialogResult.OK, Bounds = new Rectangle(120, 65, 85, 25) };
				// The cancel button reads Abmelden; its Cancel result, like Escape or closing the
				// window, makes the method return null.
				Button cancel = new Button { Text = "Abmelden", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(210, 65, 80, 25) };
				f.Controls.Add(new Label { Text = "Die Anwendung ist gesperrt. Passwort für " + user + ":", Bounds = new Rectangle(10, 10, 280, 20) });
				f.Controls.AddRange(new Control[] { pw, ok, cancel });
				f.AcceptButton = ok;
				f.CancelButton = cancel;
				// A confirmed empty entry returns an empty string rather than null, so the caller
				// can tell an empty password from a cancel.
				return f.ShowDialog(owner) == DialogResult.OK ? pw.Text : null;
			}
		}
	}
}
