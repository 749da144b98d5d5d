using System;
using System.Collections.Generic;

namespace BWXmlRpcClient {
    /// <summary>
    /// Error codes shared by client and server (server values: Success, LOGIN_FAILED, SESSION_INVALID,
    /// SERVER_BUSY_UPDATING; the rest are raised on the client side).
    /// </summary>
    public class BWError : Exception {
        public enum Code {
            Success = 0,
            LOGIN_FAILED = -2,
            SESSION_INVALID = -3,
            SERVER_BUSY_UPDATING = -10,
            MALFORMED_URI = -101,
            NETWORK_ERROR = -102,
            AUTH_CANCEL = -103,
            HTTP_ERROR = -104,
            PROTOCOL_ERROR = -105
        }

        // Code name -> { title, detail text }; a null detail leaves the caller's own detail.
        private static readonly Dictionary<string, string[]> TEXTS = new Dictionary<string, string[]> {
            { "LOGIN_FAILED", new[] { "Anmeldung fehlgeschlagen", "Benutzername oder Passwort ist falsch." } },
            { "SESSION_INVALID", new[] { "Sitzung ungültig", "Die Sitzung ist dem Server nicht (mehr) bekannt." } },
            { "SERVER_BUSY_UPDATING", new[] { "Server wird aktualisiert", "Bitte versuchen Sie es später erneut." } },
            { "MALFORMED_URI", new[] { "Ungültige Serveradresse", "Die Adresse des Servers ist fehlerhaft." } },
            { "AUTH_CANCEL", new[] { "Proxy-Anmeldung abgebrochen", "Der Proxy-Server verlangt eine Anmeldung." } },
            { "NETWORK_ERROR", new[] { "Netzwerkfehler", null } },
            { "HTTP_ERROR", new[] { "HTTP-Fehler", null } },
        };

        protected BWError(string msg, Exception inner) : base(msg, inner) { }

        /// <summary>
        /// Looks msg (a Code name) up: par[0] gets the title (bit 0x1), par[1] the detail text
        /// (bit 0x2); 0 and par unchanged when msg is unknown.
        /// </summary>
        public static int getErrorTitleAndText(string msg, ref string[] par) {
            string[] t;
            if (msg == null || !TEXTS.TryGetValue(msg, out t))
                return 0;
            par[0] = t[0];
            if (t[1] == null)
                return 0x1;
            par[1] = t[1];
            return 0x3;
        }
    }
}
