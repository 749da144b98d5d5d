// Stand-in for xmlrpcnet (CookComputing.XmlRpc): sees each request and response body of a proxy it is attached to.
using System;
using System.IO;

namespace CookComputing.XmlRpc {
    public class XmlRpcLogger {
        public void Attach(XmlRpcClientProtocol proxy) {
            proxy.RequestEvent += (s, e) => OnRequest(s, e);
            proxy.ResponseEvent += (s, e) => OnResponse(s, e);
        }
        protected virtual void OnRequest(object sender, XmlRpcRequestEventArgs e) { }
        protected virtual void OnResponse(object sender, XmlRpcResponseEventArgs e) { }
    }

    public class XmlRpcRequestEventArgs : EventArgs {
        public Stream RequestStream { get; }
        public XmlRpcRequestEventArgs(Stream s) { RequestStream = s; }
    }

    public class XmlRpcResponseEventArgs : EventArgs {
        public Stream ResponseStream { get; }
        public XmlRpcResponseEventArgs(Stream s) { ResponseStream = s; }
    }
}
