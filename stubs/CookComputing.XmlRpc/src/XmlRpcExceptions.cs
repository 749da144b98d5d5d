// Stand-in for xmlrpcnet (CookComputing.XmlRpc): the exceptions the callers catch.
using System;

namespace CookComputing.XmlRpc {
    public class XmlRpcException : Exception {
        public XmlRpcException(string msg, Exception inner = null) : base(msg, inner) { }
    }

    /// <summary>A &lt;fault&gt; answer of the server.</summary>
    public class XmlRpcFaultException : XmlRpcException {
        public int FaultCode { get; }
        public string FaultString { get; }
        public XmlRpcFaultException(int code, string text)
            : base(string.Format("Server returned a fault exception: [{0}] {1}", code, text)) {
            FaultCode = code;
            FaultString = text;
        }
    }

    /// <summary>The answer is not a methodResponse, or its value does not fit the expected type.</summary>
    public class XmlRpcInvalidXmlRpcException : XmlRpcException {
        public XmlRpcInvalidXmlRpcException(string msg, Exception inner = null) : base(msg, inner) { }
    }
}
