/*
 * Supplies proxy credentials for web requests. A stored proxy user and password are loaded from an
 * encrypted user config when the type initializes; when a request meets proxy authentication,
 * handleProxyAuthXcpt picks credentials for the default proxy, first from the store, then from the
 * caller, and finally from a dialog whose input can be saved back.
 */
using System;
using System.Text;
using System.Net;

namespace AlnoLio
{
    public class BWAuth
    {
        static private bool _proxyUsed = false;
        static private string _authHeader = null;
        public static BWXmlCryptedUserConfig Config = new BWXmlCryptedUserConfig("AlnoLio_Auth");
        public static NetworkCredential ProxyCredential = null;
        static BWAuth()
        {
            IWebProxy proxy;
            if (WebRequest.DefaultWebProxy != null)
                proxy = WebRequest.DefaultWebProxy;
            String user, passwd;
            // ProxyCredential is set only when both stored values are non-empty.
            user = Config.getValue(string.Empty, new string[] {"proxy", "user"});
            passwd = Config.getValue(string.Empty, new string[] {"proxy", "password"});
            if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(passwd))
                ProxyCredential = new NetworkCredential(user, passwd);
        }

        public static string createAuthHeader(string user, string password) 
        {
            // Basic scheme: "user:password" encoded as ISO-8859-1 bytes, then Base64, so "a" and
            // "b" give "Basic YTpi".
            string authInfo = user + ":" + password;
            byte[] authencoded =Encoding.GetEncoding("ISO-8859-1").GetBytes(authInfo);
            authInfo = Convert.ToBase64String(authencoded);
            return "Basic " + authInfo;
        }

        public static void setAuthHeaders(WebHeaderCollection col)
        {
            // The header is added only after the dialog has been accepted and a header value
            // exists.
            if (_proxyUsed)
                if (_authHeader != null)
	                col.Add("Proxy-Authorization", _authHeader);
        }

        public static ICredentials createAuthCredentials(string user, string passwd, bool save)
        {
            // Saving also replaces ProxyCredential, so the next stored-credential lookup uses the
            // new values.
            if (save)
            {
                Config.setValue(user, new string[] { "proxy", "user" });
                Config.setValue(passwd, new string[] { "proxy", "password" });
                ProxyCredential = new NetworkCredential(user, passwd);
                Config.save();
            }
            return new NetworkCredential(user, passwd);
        }

        public static bool handleProxyAuthXcpt(string user, string passwd)
        {
            // An empty user or password counts as no caller credentials.
            if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(passwd))
                return handleProxyAuthXcpt(new NetworkCredential(user, passwd));
            else
                return handleProxyAuthXcpt((NetworkCredential)null);
        }

        public static bool handleProxyAuthXcpt(NetworkCredential userCredential)
        {
            // Runs on the main view's UI thread, where the dialog below can be shown (Mono's
            // WinForms breaks on a dialog of a second UI thread).
            BWController c = BWController._globalDict["MainController"] as BWController;
            if (c != null && c.View.InvokeRequired)
                return (bool)c.View.Invoke(new Func<bool>(() => handleProxyAuthXcpt(userCredential)));
            NetworkCredential credential = null;
            ICredentials current = WebRequest.DefaultWebProxy.Credentials;
            // Decision order: with no proxy credentials yet, stored ones are tried before the
            // caller's; if the stored ones are already in place, the caller's come next; other
            // current credentials, or no candidate, lead to the dialog.
            if (current == null)
            {
                if (ProxyCredential != null)
                {
                    credential = ProxyCredential;
                }
                else if (userCredential != null)
                {
                    credential = userCredential;
                }
            }
            else if (current == ProxyCredential)
            {
                credential = userCredential;
            }
            if (credential != null)
            {
                WebRequest.DefaultWebProxy.Credentials = credential;
                // True means new credentials were put on the default proxy without asking the
                // user.
                return true;
            }
            // This dialog depends on the control names tfUser, tfPasswd and cbStore.
            ProxyAuthDlg dlg = new ProxyAuthDlg(ProxyCredential);
            // The dialog receives ProxyCredential; OK applies the typed values, saving them when
            // cbStore is checked, and Cancel returns false.
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _proxyUsed = true;
                WebRequest.DefaultWebProxy.Credentials = createAuthCredentials(dlg.Controls["tfUser"].Text,
                    dlg.Controls["tfPasswd"].Text,
                    ((System.Windows.Forms.CheckBox)dlg.Controls["cbStore"]).Checked);
                return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Credential policy that always sends credentials.
    /// Based on ICredentialPolicy.
    /// </summary>
    public class MyCredentialPolicy : ICredentialPolicy
    {
        /// <summary>
        /// Returns true for every URI, request and module, so credentials are always offered.
        /// </summary>
        public bool ShouldSendCredential(Uri challengeUri, WebRequest request, NetworkCredential credential, IAuthenticationModule authenticationModule)
        {
            return true;
        }
    }
}
