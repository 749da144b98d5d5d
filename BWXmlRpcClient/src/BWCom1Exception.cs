using CookComputing.XmlRpc;
using System;
using System.Net;

namespace BWXmlRpcClient {
    /// <summary>
    /// Failed server call: _code is the server fault code, or the client-side code taken from the
    /// cause (HTTP status, network failure, unreadable answer); _cmd is the call's name.
    /// </summary>
    public class BWCom1Exception : BWError {
        public Code _code;
        public string _cmd;

        public BWCom1Exception(HttpStatusCode statusCode)
            : base(string.Format("HTTP {0} {1}", (int)statusCode, statusCode), null) {
            _code = codeOf(statusCode);
        }

        public BWCom1Exception(string method, Code c, Exception inner)
            : base(string.Format("{0}: {1}{2}", method, c, inner != null ? " - " + inner.Message : ""), inner) {
            _cmd = method;
            _code = c;
        }

        public BWCom1Exception(string method, Exception inner)
            : this(method, codeOf(inner), inner) { }

        private static Code codeOf(HttpStatusCode s) {
            return s == HttpStatusCode.ProxyAuthenticationRequired ? Code.AUTH_CANCEL : Code.HTTP_ERROR;
        }

        private static Code codeOf(Exception x) {
            if (x is BWCom1Exception)
                return ((BWCom1Exception)x)._code;
            if (x is XmlRpcFaultException)
                return (Code)((XmlRpcFaultException)x).FaultCode;
            if (x is WebException) {
                HttpWebResponse r = ((WebException)x).Response as HttpWebResponse;
                return r != null ? codeOf(r.StatusCode) : Code.NETWORK_ERROR;
            }
            return Code.PROTOCOL_ERROR;
        }
    }
}
