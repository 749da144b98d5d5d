using System.Net.Security;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IdentityModel.Selectors;
using System.Security.Cryptography.X509Certificates;
using System.Security;

namespace AlnoLio {
    /// <summary>
    /// Manages certificates especially user specific and server certificates.
    /// </summary>
    public class BWCert
    {
        #region ExtCerts (static block)
        /// <summary>
        /// Special server certificates added by hard only by developer since it is an unsecure mean.
        /// </summary>
        public static Dictionary<string, X509Certificate> ExtCerts; 
        /// <summary>
        /// Loaded once per process; certificate files added to the extension folder later are only
        /// picked up after a restart.
        /// </summary>
        static BWCert() {
            ExtCerts = new Dictionary<string, X509Certificate>();
            string p = BWCtrlTypeRegistry.getCallingPath(BWSubsys.Default.getValue("extensions\\certs", new string[] { "system", "extensions", "certs" }));
            if (Directory.Exists(p) == true) {
                // One try covers the whole loop, so an unreadable file or a duplicate hash stops
                // loading every file after it; the ones already added stay in ExtCerts.
                try {
                    // Add certs from extension folder to static DB BWCert::ExtCerts.
                    string[] a = Directory.GetFiles(p, "*.cer");
                    foreach (string f in a)
                    {
                        X509Certificate c = X509Certificate.CreateFromCertFile(f);
                        // Keyed by the certificate hash string, the same key
                        // validate(X509Certificate) looks up, so the two must keep using
                        // GetCertHashString.
                        ExtCerts.Add( c.GetCertHashString(), c);
                    }
                }
                catch (System.Exception ex) {
                    BWLog.error("Invalid user certificate", ex);
                }
            }
        }
        /// <summary>
        /// Gets the current policy from subsystem configuration.
        /// </summary>
        /// <returns>The proper policy.</returns>
        public static X509ChainStatusFlags getUserCertsPolicy() {
            // The configured value is parsed as X509ChainStatusFlags names, e.g. "UntrustedRoot,
            // PartialChain"; an unknown name throws here and so fails every caller, including the
            // SSL callback.
            X509ChainStatusFlags flags = (X509ChainStatusFlags)System.Enum.Parse(
                typeof(X509ChainStatusFlags),
                BWSubsys.Default.getValue("NoError", new string[] { "system", "usercerts" }));
            return flags;
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether we handle user certs or not
        /// </summary>
        /// <value><c>true</c> if we handle user certs; otherwise, <c>false</c>.</value>
        public static bool handleUserCerts() {
            // Any policy other than NoError counts as handling user certificates.
            return (getUserCertsPolicy() != X509ChainStatusFlags.NoError);
        }
        /// <summary>
        /// Tests the validity of a X509Certificate
        /// </summary>
        /// <param name="cer">The X509Certificate.</param>
        /// <returns>true if certificate is valid, otherwise false</returns>
        private static bool validateChain(X509Certificate cer) {
            X509Certificate2 cert =  cer as X509Certificate2;
            // Wraps a plain X509Certificate so the validator, which takes only X509Certificate2,
            // can check it.
            if (cert == null) cert = new X509Certificate2(cer);
            try {
                // Any validator exception means invalid; the reason is not kept.
                X509CertificateValidator.PeerOrChainTrust.Validate(cert);
            }
            catch {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Validates a specified Certificate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="cer">The X509Certificate.</param>
        /// <param name="chain">The chain.</param>
        /// <param name="errors">Communicate the SSL policy.</param>
        /// <returns>true if validation succeeded, otherwise false</returns>
        public static bool validate(
            object sender, 
            X509Certificate cer,
            X509Chain chain,
            SslPolicyErrors errors)
        {
            X509ChainStatusFlags policy = getUserCertsPolicy();

            // A name mismatch is always rejected.
            if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0) return false;
            // Only the exact value RemoteCertificateChainErrors takes this path; any other
            // combination of flags falls through to validateChain.
            if (errors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                // Only the first chain status is compared, so a second chain problem in later
                // entries is not checked against the policy.
                X509ChainStatusFlags chainErrFlags = chain.ChainStatus[0].Status;
                // Accepted only when every error flag is allowed by policy, e.g. policy
                // UntrustedRoot|PartialChain with error UntrustedRoot passes, error NotTimeValid
                // does not.
                if ((policy & chainErrFlags) == chainErrFlags) {
                    // Even an allowed chain error still requires the certificate to be in the user
                    // store or in ExtCerts.
                    bool val = BWCert.validate(cer);
                    if (!val) BWLog.fatalError("Untrusted certificate: " + cer.Issuer, new SecurityException());
                    return val;
                }
                else {
                    return false;
                }
            }
            // With no errors, or any other error combination, the peer-or-chain validator decides.
            return validateChain(cer);
        }
        /// <summary>
        /// Validates a specified certificate.
        /// </summary>
        /// <param name="cer">The X509Certificate.</param>
        /// <returns>true if validation succeeded, otherwise false</returns>
        public static bool validate(X509Certificate cer) {
            X509Certificate2 cert = cer as X509Certificate2;
            if (cert == null) cert = new X509Certificate2(cer);
            // The user store is checked first, then ExtCerts by hash.
            if (findByThumbPrint(cert.Thumbprint) != null) return true;
            string certHash = cert.GetCertHashString();
            return ExtCerts.ContainsKey(certHash);
        }
        /// <summary>
        /// Installs a specified certificate file. 
        /// It is expected to contain a pair of public and private key with the proper Extended Key Usage and an embedded password.
        /// </summary>
        /// <param name="certPathName">Full path name of the cert file containing encrypted extended X509 certificate</param>
        /// <param name="passwd">The passwd to access certificate's private key and to import into personal store.</param>
        /// <returns>true if successful, otherwise false</returns>
        public static bool userInstall( string certPathName, string passwd) {
            // PersistKeySet keeps the private key after this object goes away so the installed
            // certificate stays usable; Exportable lets it be exported again.
            return userInstall(new X509Certificate2( certPathName, passwd, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
        }
        /// <summary>
        /// Installs a certificate whereby user is asked to specify a private key password in a modal dialog form.
        /// </summary>
        /// <param name="owner">Represents a top-level window.</param>
        /// <param name="data">Contains encrypted extended X509 certificate.</param>
        /// <param name="d">Called with the result of the installation.</param>
        /// <returns>true if successful, otherwise false</returns>
        public static bool userInstall( IWin32Window owner, byte[] data, BWCertInstalledDelegate d) {
            bool res = false;
            BWCertInstallDlg dlg = new BWCertInstallDlg();
            // A cancelled dialog still calls d with false.
            if ( dlg.ShowDialog(owner) == DialogResult.OK) {
                try {
                    // A wrong password or bad data throws here and ends as false.
                    res = userInstall( new X509Certificate2(
                        data,
                        dlg.Password,
                        X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet
                    ));
                } catch (System.Exception) {
                }
            }
            // The callback runs synchronously before returning, with the same value that is
            // returned.
            if (d != null) d(res);
            return res;
        }
        /// <summary>
        /// Installs a certificate into the current user's store if it was imported with the proper flags.
        /// </summary>
        /// <param name="cert">The X509Certificate2.</param>
        /// <returns>true if successful, otherwise false</returns>
        public static bool userInstall( X509Certificate2 cert) {
            try {
                // Without a store name this opens the current user's personal store.
                X509Store store = new X509Store(StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Add(cert);
                store.Close();
                return true;
            } catch (System.Exception) {
            }
            return false;
        }
        /// <summary>
        /// Finds specified by thumb print certificate in the current user's store.
        /// </summary>
        /// <param name="thumbPrint">The thumb print.</param>
        /// <returns>X509Certificate2 or null if not found.</returns>
        public static X509Certificate2 findByThumbPrint( string thumbPrint) {
            try {
                X509Store store = new X509Store(StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection fcollect = store.Certificates.Find( X509FindType.FindByThumbprint, thumbPrint, false);
                // An empty result throws on index 0 and is turned into null below.
                return fcollect[0];
            } catch (System.Exception) {
            }
            return null;
        }
        /// <summary>
        /// Removes a specified certificate by thumb print from the current user's store.
        /// </summary>
        /// <param name="thumbPrint">The thumb print.</param>
        /// <returns>true if successful, otherwise false</returns>
        public static bool removeByThumbPrint( string thumbPrint) {
            try {
                X509Store store = new X509Store(StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                X509Certificate2Collection fcollect = store.Certificates.Find( X509FindType.FindByThumbprint, thumbPrint, false);
                // Removes only the first match; a missing thumbprint throws and gives false.
                store.Remove(fcollect[0]);
                store.Close();
                return true;
            } catch (System.Exception) {
            }
            return false;
        }
        /// <summary>
        /// Ouputs a list of certificates to console.
        /// </summary>
        public static void userList() {
            try {
                X509Store store = new X509Store(StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                foreach (X509Certificate2 cert in store.Certificates) {
                    System.Console.WriteLine(cert);
                }
                store.Close();
            } catch (System.Exception) {
            }
        }
    }
}
