using System;

namespace BWXmlRpcClient {
    /// <summary>
    /// Failed call of a BWClientBase transport; Code is the server fault code or INTERNAL_SERVER_ERROR.
    /// </summary>
    public class BWException : Exception {
        public enum ErrorCodes {
            INTERNAL_SERVER_ERROR = -500
        }

        public ErrorCodes Code { get; }

        public BWException(ErrorCodes c, string method, Exception inner)
            : base(string.Format("{0}: {1}", method, c), inner) {
            Code = c;
        }
    }
}
