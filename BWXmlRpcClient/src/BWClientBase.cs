/*
 * Provides a transport-neutral XML-RPC client. Each public method builds an XmlRpcRequest and
 * passes it to doInvoke. doInvoke serializes the request into a reused memory stream, passes the
 * bytes to the abstract xfer and deserializes the returned stream as the expected type. Every
 * failure becomes a BWException, after up to CountRetry retries spaced RetryTimeout milliseconds
 * apart and counted in the CurrentRetry property. Derived classes supply xfer and setSessionCookie
 * and raise the comet and log events through propagateCometData and propagateLogData.
 */
using CookComputing.XmlRpc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace BWXmlRpcClient {

    public abstract class BWClientBase : IBWClient {

        public event RpcErrorDelegate OnRpcError;
        public event RpcXmlCometDataDelegate OnRpcXmlCometData;
        public event RpcLogDataDelegate OnRpcLogData;

        public void propagateCometData(String xml) {
            if (OnRpcXmlCometData != null)
                OnRpcXmlCometData(xml);
        }
        public void propagateLogData(String msg) {
            if (OnRpcLogData != null)
                OnRpcLogData(msg);
        }

        /// <summary>
        /// Set by each exec method before its request and never reset, so these hold the last exec
        /// call's values; they are Guid.Empty and -1 until the first exec call.
        /// </summary>
        protected Guid _rGuid = Guid.Empty;
        protected int _rTimeout = -1;
        /// <summary>
        /// Keys read in this class: CountRetry, CurrentRetry, RetryTimeout and sessionCookie.
        /// </summary>
        protected Dictionary<string, object> _props = new Dictionary<string, object>();

        protected MemoryStream _ms = new MemoryStream();
        protected XmlRpcRequestSerializer _reqs = new XmlRpcRequestSerializer();
        protected XmlRpcResponseDeserializer _resds = new XmlRpcResponseDeserializer();

        public BWClientBase() { }

        /// <summary>
        /// Emptying _ms first stops the previous request's bytes from being sent again. A success
        /// resets CurrentRetry to 0. A server fault keeps its fault code, a BWException from xfer
        /// keeps its code, and anything else becomes INTERNAL_SERVER_ERROR. Each branch hands a
        /// throwing delegate to reInvoke, which runs it only once the retries are used up.
        /// </summary>
        protected virtual T doInvoke<T>(XmlRpcRequest req) {
            _ms.Position = 0;
            _ms.SetLength(0);
            try {
                _reqs.SerializeRequest(_ms, req);
                using (Stream dataStream = xfer(_ms.ToArray())) {
                    XmlRpcResponse resp = _resds.DeserializeResponse(dataStream, typeof(T));
                    setProperty("CurrentRetry", 0);
                    return (T)resp.retVal;
                }
            } catch (XmlRpcFaultException xrfe) {
                return reInvoke<T>(req, () => { throw new BWException((BWException.ErrorCodes)xrfe.FaultCode, req.method, xrfe); });
            } catch (BWException e) {
                return reInvoke<T>(req, () => { throw new BWException(e.Code, req.method, e.InnerException); });
            } catch (Exception e) {
                return reInvoke<T>(req, () => { throw new BWException(BWException.ErrorCodes.INTERNAL_SERVER_ERROR, req.method, e); });
            }
        }

        /// <summary>
        /// Example: with CountRetry 2, the first failure sleeps, sets CurrentRetry to 1 and
        /// retries, and the second failure sets it to 2 and retries. On the third failure 2 &gt; 2
        /// is false, so the counter goes back to 0 and the exception is thrown, after three
        /// attempts in total. With the default CountRetry of 0, the first failure throws at once.
        /// </summary>
        protected T reInvoke<T>(XmlRpcRequest req, MethodInvoker d) {
            int countRetry = getProperty<int>("CountRetry", 0);
            int currentRetry = getProperty<int>("CurrentRetry", 0);
            if (countRetry > currentRetry) {
                int retryTimeout = getProperty<int>("RetryTimeout", 100);
                try {
                    // Sleep throws for a negative value other than -1, and that is ignored so the
                    // retry happens at once; -1 makes it wait indefinitely.
                    System.Threading.Thread.Sleep(retryTimeout);
                } catch (Exception) {
                    //ignore
                }
                setProperty("CurrentRetry",++currentRetry);
                // Each further failure comes back here with the raised counter, and the exception
                // that finally escapes is the one built for the last attempt.
                return doInvoke<T>(req);
            }
            else {
                // Resetting before throwing lets the next request start with the full number of
                // retries.
                setProperty("CurrentRetry", 0);
                d.Invoke();
                return default(T);
            }
        }

        /// <summary>
        /// Sends the serialized request bytes and returns a readable stream of the response, which
        /// doInvoke disposes after deserializing.
        /// </summary>
        protected abstract Stream xfer(byte[] reqData);

        /// <summary>
        /// For use on outgoing requests: adds the sessionCookie property as a raw Cookie header,
        /// and adds nothing when the property is missing or empty.
        /// </summary>
        protected void applySessionCookie(WebRequest req) {
            string sessCookie = getProperty<string>("sessionCookie", null);
            if (!String.IsNullOrEmpty(sessCookie))
                req.Headers.Add("Cookie", sessCookie);
        }

        public int reconnect(int sid, string securityToken) {
            return doInvoke<int>(new XmlRpcRequest("bws.reconnect", new object[] { sid, securityToken }));
        }

        public int login(string user, string passwd, int lang, string token,
                         string clientSpec, string shellProcID, string clientID, string foreignKey) {
            return doInvoke<int>(new XmlRpcRequest("bws.login", new object[] { user, passwd, lang, token, clientSpec, shellProcID, clientID, foreignKey }));
        }

        public int trustedLogin(string securityToken, int lang, string clientSpec, string shellProcID,
                                string clientID, string foreignKey) {
            return doInvoke<int>(new XmlRpcRequest("bws.trustedLogin", new object[] { securityToken, lang, clientSpec, shellProcID, clientID, foreignKey }));
        }

        public int logout(int sid, bool force) {
            return doInvoke<int>(new XmlRpcRequest("bws.logout", new object[] { sid, force }));
        }

        public object execCmd(Guid g, int timeout, int sid, string cmd, params object[] args) {
            // The guid and timeout are not RPC parameters here; they are only recorded in fields.
            _rTimeout = timeout;
            _rGuid = g;
            return doInvoke<object>(new XmlRpcRequest("bws.execCmd", new object[] { sid, cmd,  args }));
        }

        public object execStateCmd(Guid g, int timeout, int sid, string stateID, string cmd, params object[] args) {
            _rTimeout = timeout;
            _rGuid = g;
            return doInvoke<object>(new XmlRpcRequest("bws.execStateCmd", new object[] { sid, stateID, cmd, args }));
        }

        public object execCmdBundle(Guid g, int timeout,int sid, params CmdStruct[] cmds) {
            _rTimeout = timeout;
            _rGuid = g;
            return doInvoke<object>(new XmlRpcRequest("bws.execCmdBundle", new object[] { sid, cmds }));
        }

        public object execStateCmdBundle(Guid g, int timeout, int sid, string stateID, params CmdStruct[] cmds) {
            _rTimeout = timeout;
            _rGuid = g;
            return doInvoke<object>(new XmlRpcRequest("bws.execStateCmdBundle", new object[] { sid, stateID, cmds }));
        }

        public ClassList getAvailableProcesses(int sid, string searchPattern) {
            return doInvoke<ClassList>(new XmlRpcRequest("bws.getAvailableProcesses", new object[] { sid, searchPattern }));
        }

        public InstanceList getRunningProcesses(int sid) {
            return doInvoke<InstanceList>(new XmlRpcRequest("bws.getRunningProcesses", new object[] { sid }));
        }

        public ClassInfo getProcessClassInfo(int sid, string prcID) {
            return doInvoke<ClassInfo>(new XmlRpcRequest("bws.getProcessClassInfo", new object[] { sid, prcID }));
        }

        public InstanceInfo getProcessInstanceInfo(int sid, int prcHndl) {
            return doInvoke<InstanceInfo>(new XmlRpcRequest("bws.getProcessInstanceInfo", new object[] { sid, prcHndl }));
        }

        public int startProcess(int sid, string processName) {
            return doInvoke<int>(new XmlRpcRequest("bws.startProcess", new object[] { sid, processName }));
        }

        public int setProcessData(int sid, int prcHndl, byte[] data, int dataFormat) {
            return doInvoke<int>(new XmlRpcRequest("bws.setProcessData", new object[] { sid, prcHndl, data, dataFormat }));
        }

        public DataStruct getProcessData(int sid, int prcHndl, int dataFormat, string subtype, string id) {
            return doInvoke<DataStruct>(new XmlRpcRequest("bws.getProcessData", new object[] { sid, prcHndl, dataFormat, subtype, id }));
        }

        public int killProcess(int sid, int prdHndl, bool force) {
            return doInvoke<int>(new XmlRpcRequest("bws.killProcess", new object[] { sid, prdHndl, force }));
        }

        public int shutdown() {
            return doInvoke<int>(new XmlRpcRequest("bws.shutdown", new object[] { 0 }));
        }

        public ResourceStruct getResource(int sid, string relUrl) {
            return doInvoke<ResourceStruct>(new XmlRpcRequest("bws.getResource", new object[] { sid, relUrl }));
        }

        public int sendFileChunk(int sid, int prcHndl, string filHndl, string path, int offset, int bytesRead, string totalLength, bool ready, byte[] data) {
            return doInvoke<int>(new XmlRpcRequest("bws.sendFileChunk", new object[] { sid, prcHndl, filHndl, path, offset, bytesRead, totalLength, ready, data }));
        }

        public int checkVersion(string versNr, string clientID) {
            return doInvoke<int>(new XmlRpcRequest("bws.checkVersion", new object[] { versNr, clientID }));
        }

        public ServerState getServerState() {
            return doInvoke<ServerState>(new XmlRpcRequest("bws.getServerState", new object[] { }));
        }

        public object getDOM(int sid, int prcHndl, string path) {
            return doInvoke<Object>(new XmlRpcRequest("bws.getDOM", new object[] { sid, prcHndl, path }));
        }

        public Object callPrcMethod(int sid, int prcHndl, string methodName, params Object[] args) {
            return doInvoke<string>(new XmlRpcRequest("bws.callPrcMethod", new object[] { sid, prcHndl, methodName, args }));
        }

        public bool isCloseable(int sid) {
            return doInvoke<bool>(new XmlRpcRequest("bws.isCloseable", new object[] { sid }));
        }

        public virtual void setTimeout(int timeout) {}

        public T getProperty<T>(string key, T def) {
            if (_props.ContainsKey(key))
                return (T)_props[key];
            else
                return def;
        }

        /// <summary>
        /// doInvoke and reInvoke update CurrentRetry through this method, so an override also sees
        /// every retry-counter change.
        /// </summary>
        public virtual void setProperty(string key, object val) {
            _props[key] = val;
        }

        public abstract void setSessionCookie(Cookie c);

        public virtual void Dispose() {}
    }
}
