// Stand-in for xmlrpcnet (CookComputing.XmlRpc): a call (remote method name and its arguments, one param each) and its answer.
namespace CookComputing.XmlRpc {
    public class XmlRpcRequest {
        public string method;
        public object[] args;
        public XmlRpcRequest(string methodName, object[] parameters) {
            method = methodName;
            args = parameters ?? new object[0];
        }
    }

    public class XmlRpcResponse {
        public object retVal;
        public XmlRpcResponse(object v) { retVal = v; }
    }
}
