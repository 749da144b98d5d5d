// Stand-in for xmlrpcnet (CookComputing.XmlRpc): base of XML-RPC proxies. Invoke posts the methodCall
// of the method's [XmlRpcMethod] name with the arguments given (one param each) to Url and returns
// the answer as the method's return type.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;

namespace CookComputing.XmlRpc {
    /// <summary>
    /// Posts each call to Url and reads the answer back, offering only keep-alive, timeout, header
    /// and cookie settings; xmlrpcnet's proxy base also has credentials, user agent and web proxy
    /// settings, which this stub lacks.
    /// </summary>
    public class XmlRpcClientProtocol : Component {
        public string Url { get; set; }
        public bool KeepAlive { get; set; } = true;
        public int Timeout { get; set; } = 100000;
        public WebHeaderCollection Headers { get; } = new WebHeaderCollection();
        public CookieContainer CookieContainer { get; } = new CookieContainer();

        internal event EventHandler<XmlRpcRequestEventArgs> RequestEvent;
        internal event EventHandler<XmlRpcResponseEventArgs> ResponseEvent;

        public object Invoke(object clientObj, MethodInfo mi, params object[] parameters) {
            var attr = (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(mi, typeof(XmlRpcMethodAttribute));
            var body = new MemoryStream();
            new XmlRpcRequestSerializer().SerializeRequest(body, new XmlRpcRequest(attr != null ? attr.Method : mi.Name, parameters));
            byte[] req = body.ToArray();

            var wr = (HttpWebRequest)WebRequest.Create(Url);
            wr.Method = "POST";
            wr.ContentType = "text/xml";
            wr.KeepAlive = KeepAlive;
            wr.Timeout = wr.ReadWriteTimeout = Timeout < 0 ? System.Threading.Timeout.Infinite : Timeout;
            wr.CookieContainer = CookieContainer;
            foreach (string k in Headers)
                wr.Headers[k] = Headers[k];
            wr.ContentLength = req.Length;
            RequestEvent?.Invoke(this, new XmlRpcRequestEventArgs(new MemoryStream(req)));
            using (Stream s = wr.GetRequestStream())
                s.Write(req, 0, req.Length);

            byte[] resp;
            using (WebResponse r = GetWebResponse(wr))
            using (Stream s = r.GetResponseStream()) {
                var ms = new MemoryStream();
                s.CopyTo(ms);
                resp = ms.ToArray();
            }
            ResponseEvent?.Invoke(this, new XmlRpcResponseEventArgs(new MemoryStream(resp)));
            return new XmlRpcResponseDeserializer().DeserializeResponse(new MemoryStream(resp), mi.ReturnType).retVal;
        }

        protected virtual WebResponse GetWebResponse(WebRequest request) {
            return request.GetResponse();
        }
    }
}
