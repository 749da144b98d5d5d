/*
 * Implements the XML-RPC client on top of the CookComputing proxy base class. Each public method
 * carries its remote name in an XmlRpcMethod attribute and hands its arguments to one of two
 * helpers, which look the method up by name and call Invoke. Login, reconnect, getServerState and
 * the exec methods throw BWCom1Exception on failure. Every other call reports failures through
 * OnRpcError and returns a fixed default. The exec methods set a per-call Timeout and Request-ID
 * header, and the helper puts Timeout back afterwards; non-200 HTTP answers become exceptions in
 * GetWebResponse.
 */
using CookComputing.XmlRpc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace BWXmlRpcClient {

    public class BWClient : XmlRpcClientProtocol,IBWClient {

        /// <summary>
        /// Raised by doCallbackInvoke with the wrapped exception when a non-throwing call fails.
        /// With no handler attached, such failures are silent and only the default value comes
        /// back.
        /// </summary>
        public event RpcErrorDelegate OnRpcError;
        public event RpcXmlCometDataDelegate OnRpcXmlCometData;
        public event RpcLogDataDelegate OnRpcLogData;

        /// <summary>
        /// Shared default results returned by the non-throwing calls on failure. The same static
        /// instance goes to every caller of every BWClient, so a change one caller makes to it
        /// shows up in later failed calls.
        /// </summary>
        private static ClassInfo DEF_CLASS_INFO = new ClassInfo();
        private static ClassList DEF_CLASS_LIST = new ClassList();
        private static InstanceInfo DEF_INSTANCE_INFO = new InstanceInfo();
        private static InstanceList DEF_INSTANCE_LIST = new InstanceList();
        private static DataStruct DEF_DATA_STRUCT = new DataStruct();
        private static ResourceStruct DEF_RESOURCE_STRUCT = new ResourceStruct();
        /// <summary>
        /// Returned by shutdown and setProcessData when the call fails. Most other int calls return
        /// -1 on failure, and checkVersion returns 0.
        /// </summary>
        private static int DEF_ERR_CODE = -769;
        /// <summary>
        /// Value that Timeout is restored to after each exec call; only the constructor and
        /// setTimeout change it.
        /// </summary>
        private int DefaultTimeout { get; set; }

        /// <summary>
        /// Runs once, before BWClient is first used, and changes process-wide ServicePointManager
        /// settings, so they apply to every HttpWebRequest in the application. Request bodies are
        /// sent without waiting for a 100-Continue reply, small packets are not held back by
        /// Nagle's algorithm, and the per-host connection limit is lifted.
        /// </summary>
        static BWClient() {
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.UseNagleAlgorithm = false;
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
        }

        [DllImport("WININET", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(int lpdwFlags, int dwReserved);

        // Without wininet (Mono on Linux) the network is up when an interface other than loopback is not down.
        private static bool isConnected() {
            // Only DllNotFoundException is caught here. The callers make this check outside their
            // try blocks, so any other exception from it reaches whoever called the RPC method,
            // unwrapped.
            try { return InternetGetConnectedState(0, 0); }
            catch (DllNotFoundException) { return Array.Exists(NetworkInterface.GetAllNetworkInterfaces(), n => n.OperationalStatus != OperationalStatus.Down && n.NetworkInterfaceType != NetworkInterfaceType.Loopback); }
        }

        /// <summary>
        /// True only when the URL parses as an absolute URI whose host is not loopback. Only then
        /// do doThrowInvoke and doCallbackInvoke check connectivity before sending.
        /// </summary>
        private bool _checkIConnect = false;
        private Object _rpcProxy = new BWRpcProxy();
        private Dictionary<string, object> _properties = new Dictionary<string, object>();

        /// <summary>
        /// Reaches the framework's internal settings object by reflection and sets its private flag
        /// to true. Returns false as soon as the assembly, the internal type, the static instance
        /// or the field cannot be found, and true only after the flag has been set.
        /// </summary>
        public static bool setAllowUnsafeHeaderParsing()
        {
            //Get the assembly that contains the internal class
            Assembly aNetAssembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            if (aNetAssembly != null)
            {
                //Use the assembly in order to get the internal type for the internal class
                Type aSettingsType = aNetAssembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (aSettingsType != null)
                {
                    //Use the internal static property to get an instance of the internal settings class.
                    //If the static instance isn't created allready the property will create it for us
                    object anInstance = aSettingsType.InvokeMember("Section",
                      BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic,
                      null, null, new object[] { });

                    if (anInstance != null)
                    {
                        //Locate the private bool field that tells the framework is unsafe header parsing should be allowed or not
                        FieldInfo aUseUnsafeHeaderParsing = aSettingsType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public BWClient(string url, bool keepAlive, int timeout, string logfile)
        {
            Uri baseUri;
            if (Uri.TryCreate(url, UriKind.Absolute, out baseUri))
                _checkIConnect = !baseUri.IsLoopback;
            Url = url;
            KeepAlive = keepAlive;
            Timeout = timeout;
            DefaultTimeout = timeout;
            // The logger is not stored. When logfile is non-empty it attaches itself to this
            // proxy's request and response events. With a null or empty logfile nothing is logged.
            new RpcFileLogger(this, logfile);
        }

        private void dumpResponse(WebResponse res)
        {
            using (Stream data = res.GetResponseStream())
            {
                MemoryStream ms = new MemoryStream();
                byte[] buffer = new byte[4095];
                int read = -1;
                do
                {
                    read = data.Read(buffer, 0, buffer.Length);
                    if (read > 0)
                        ms.Write(buffer, 0, read);
                } while (read > 0);
                string str = System.Text.Encoding.Default.GetString(ms.GetBuffer());
                Console.WriteLine(str);
            }
        }

        /// <summary>
        /// Any HTTP status other than OK (200) becomes a BWCom1Exception carrying that status. The
        /// invoke helpers then record or wrap the method name. Responses that are not HTTP pass
        /// through unchecked.
        /// </summary>
        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            if (response is HttpWebResponse)
            {
                HttpStatusCode statusCode = (response as HttpWebResponse).StatusCode;
                if (statusCode != HttpStatusCode.OK)
                {
                    throw new BWCom1Exception(statusCode);
                }
            }
            return response;
        }

        /// <summary>
        /// Throwing path with a connectivity pre-check. When the check fails, a NETWORK_ERROR
        /// exception wrapping a ConnectFailure WebException is thrown and nothing is sent.
        /// </summary>
        private T doThrowInvoke<T>(string method, params object[] args)
        {
            if (_checkIConnect && !isConnected())
                throw new BWCom1Exception(method, BWCom1Exception.Code.NETWORK_ERROR, new WebException(method, WebExceptionStatus.ConnectFailure));
            return doThrowInvokeNoIconnCheck<T>(method, args);
        }

        /// <summary>
        /// Finds this class's public method by name so that Invoke can read its XmlRpcMethod
        /// attribute for the remote name, and sends args as the call's parameters. A
        /// BWCom1Exception keeps its code and only gets the method name stored in _cmd. Any other
        /// exception is wrapped in a new BWCom1Exception for the method.
        /// </summary>
        private T doThrowInvokeNoIconnCheck<T>(string method, params object[] args)
        {
            try
            {
                MethodInfo methodInfo = GetType().GetMethod(method);
                return (T)Invoke(this, methodInfo, args);
            }
            catch (BWCom1Exception e)
            {
                e._cmd = method;
                throw e;
            }
            catch (Exception e)
            {
                throw new BWCom1Exception(method, e);
            }
            finally
            {
                // A per-call timeout set by the exec methods lasts for this one request; it is put
                // back to the default value whether the request succeeds or fails.
                Timeout = DefaultTimeout;
            }
        }

        /// <summary>
        /// Non-throwing path. A failed connectivity check or any exception from the call becomes a
        /// BWCom1Exception naming the method; OnRpcError is raised with it if a handler is
        /// attached, and def is returned. Timeout is left as it is, and none of this method's
        /// callers change it.
        /// </summary>
        private T doCallbackInvoke<T>(string method, T def, params object[] args)
        {
            BWCom1Exception bwse = null;
            if (_checkIConnect && !isConnected()) {
                bwse = new BWCom1Exception(method, BWCom1Exception.Code.NETWORK_ERROR, new WebException(method, WebExceptionStatus.ConnectFailure));
            }
            else {
                try {
                    MethodInfo methodInfo = GetType().GetMethod(method);
                    return (T)Invoke(this, methodInfo, args);
                } catch (BWCom1Exception e) {
                    // A BWCom1Exception from the call is wrapped in a new one naming the method,
                    // unlike the throwing path, which sets _cmd on the original.
                    bwse = new BWCom1Exception(method, e);
                } catch (Exception e) {
                    bwse = new BWCom1Exception(method, e);
                }
            }
            if (OnRpcError != null && bwse != null)
                OnRpcError(bwse);
            return def;
        }

        [XmlRpcMethod("bws.getServerState")]
        public ServerState getServerState() {
            return doThrowInvoke<ServerState>("getServerState");
        }

        [XmlRpcMethod("bws.reconnect")]
        public int reconnect(int sid, string securityToken) {
            return doThrowInvoke<int>("reconnect", sid, securityToken);
        }

        [XmlRpcMethod("bws.login")]
        public int login(string user, string passwd, int lang, string token,
                         string clientSpec, string shellProcID, string clientID, string foreignKey) {
            return doThrowInvoke<int>("login", user, passwd, lang, token, clientSpec, shellProcID, clientID, foreignKey);
        }

        [XmlRpcMethod("bws.trustedLogin")]
        public int trustedLogin(string securityToken, int lang, string clientSpec, string shellProcID,
                                string clientID, string foreignKey) {
            return doThrowInvoke<int>("trustedLogin", securityToken, lang, clientSpec, shellProcID, clientID, foreignKey);
        }

        [XmlRpcMethod("bws.execCmd")]
        public object execCmd(Guid g, int timeout, int sid, string cmd, params object[] args) {
            // These requests skip the connectivity check. The timeout lasts for this request only.
            // Headers.Set replaces any earlier Request-ID, so each exec call sends its own guid in
            // the header, while only sid, cmd and args go into the RPC parameters.
            Timeout = timeout;
            Headers.Set("Request-ID", g.ToString());
            return doThrowInvokeNoIconnCheck<object>("execCmd", sid, cmd, args);
        }

        [XmlRpcMethod("bws.execStateCmd")]
        public object execStateCmd(Guid g, int timeout, int sid, string stateID, string cmd, params object[] args) {
            Timeout = timeout;
            Headers.Set("Request-ID", g.ToString());
            return doThrowInvokeNoIconnCheck<object>("execStateCmd", sid, stateID, cmd, args);
        }

        [XmlRpcMethod("bws.execCmdBundle")]
        public object execCmdBundle(Guid g, int timeout, int sid, params CmdStruct[] cmds) {
            Timeout = timeout;
            Headers.Set("Request-ID", g.ToString());
            return doThrowInvokeNoIconnCheck<object>("execCmdBundle", sid, cmds);
        }

        [XmlRpcMethod("bws.execStateCmdBundle")]
        public object execStateCmdBundle(Guid g, int timeout, int sid, string stateID, params CmdStruct[] cmds) {
            Timeout = timeout;
            Headers.Set("Request-ID", g.ToString());
            return doThrowInvokeNoIconnCheck<object>("execStateCmdBundle", sid, stateID, cmds);
        }

        [XmlRpcMethod("bws.shutdown")]
        public int shutdown() {
            // Sends no parameters; a failure yields DEF_ERR_CODE.
            return doCallbackInvoke("shutdown", DEF_ERR_CODE);
        }

        [XmlRpcMethod("bws.logout")]
        public int logout(int sid, bool force) {
            return doCallbackInvoke("logout", -1, sid, force);
        }

        [XmlRpcMethod("bws.getRunningProcesses")]
        public InstanceList getRunningProcesses(int sid) {
            return doCallbackInvoke("getRunningProcesses", DEF_INSTANCE_LIST, sid);
        }

        [XmlRpcMethod("bws.getProcessClassInfo")]
        public ClassInfo getProcessClassInfo(int sid, string prcID) {
            return doCallbackInvoke("getProcessClassInfo", DEF_CLASS_INFO, sid, prcID);
        }

        [XmlRpcMethod("bws.getProcessInstanceInfo")]
        public InstanceInfo getProcessInstanceInfo(int sid, int prcHndl) {
            return doCallbackInvoke("getProcessInstanceInfo", DEF_INSTANCE_INFO, sid, prcHndl);
        }

        [XmlRpcMethod("bws.startProcess")]
        public int startProcess(int sid, string processName) {
            return doCallbackInvoke("startProcess", -1, sid, processName);
        }

        [XmlRpcMethod("bws.getProcessData")]
        public DataStruct getProcessData(int sid, int prcHndl, int dataFormat, string subtype, string id) {
            return doCallbackInvoke("getProcessData", DEF_DATA_STRUCT, sid, prcHndl, dataFormat, subtype, id);
        }

        [XmlRpcMethod("bws.setProcessData")]
        public int setProcessData(int sid, int prcHndl, byte[] data, int dataFormat) {
            return doCallbackInvoke("setProcessData", DEF_ERR_CODE, sid, prcHndl, data, dataFormat);
        }

        [XmlRpcMethod("bws.killProcess")]
        public int killProcess(int sid, int pid, bool force) {
            return doCallbackInvoke("killProcess", -1, sid, pid, force);
        }

        [XmlRpcMethod("bws.getAvailableProcesses")]
        public ClassList getAvailableProcesses(int sid, string searchPattern) {
            return doCallbackInvoke("getAvailableProcesses", DEF_CLASS_LIST, sid, searchPattern);
        }

        [XmlRpcMethod("bws.getResource")]
        public ResourceStruct getResource(int sid, string relUrl) {
            return doCallbackInvoke("getResource", DEF_RESOURCE_STRUCT, sid,relUrl);
        }

        [XmlRpcMethod("bws.sendFileChunk")]
        public int sendFileChunk(int sid, int prcHndl, string filHndl, string path, int offset, int bytesRead,
                                 string totalLength, bool ready, byte[] data) {
            return doCallbackInvoke("sendFileChunk", -1, sid, prcHndl, filHndl, path,
                        offset, bytesRead, totalLength, ready, data);
        }

        [XmlRpcMethod("bws.checkVersion")]
        public int checkVersion(string versNr, string clientID) {
            return doCallbackInvoke("checkVersion", 0, versNr, clientID);
        }

        [XmlRpcMethod("bws.isCloseable")]
        public bool isCloseable(int sid) {
            // A failed check returns true, so the client counts as closeable when the server
            // cannot be asked.
            return doCallbackInvoke("isCloseable", true, sid);
        }

        [XmlRpcMethod("bws.getDOM")]
        public object getDOM(int sid, int prcHndl, string path) {
            // A failure yields an empty string rather than null.
            return doCallbackInvoke<object>("getDOM", string.Empty, sid, prcHndl, path);
        }

        [XmlRpcMethod("bws.callPrcMethod")]
        public object callPrcMethod(int sid, int prcHndl, string methodName, params object[] args) {
            return doCallbackInvoke<object>("callPrcMethod", string.Empty, sid, prcHndl, methodName, args);
        }

        /// <summary>
        /// Sets both the current and the default timeout, so the value also holds after the next
        /// exec call resets Timeout.
        /// </summary>
        public void setTimeout(int timeout) {
            Timeout = timeout;
            DefaultTimeout = timeout;
        }

        /// <summary>
        /// The stored value is cast to T, so a value stored as one type and read as another, such
        /// as an int read as long, throws InvalidCastException. A null key throws as well.
        /// </summary>
        public T getProperty<T>(string key, T def) {
            if (_properties.ContainsKey(key))
                return (T)_properties[key];
            else
                return def;
        }

        public void setProperty(string key, object val) { 
            _properties[key] = val;
        }

        public void setSessionCookie(Cookie c) {
            // CookieContainer.Add requires the cookie's Domain to be set and throws otherwise. The
            // container's cookies go out with later requests whose URL matches.
            CookieContainer.Add(c);
        }
    }

    internal class RpcFileLogger : XmlRpcLogger {
        /// <summary>
        /// Requests to these remote methods carry a password or security token, so they are logged
        /// as a placeholder. Their responses are still logged in full.
        /// </summary>
        private static readonly string[] CREDENTIAL_METHODS = { "bws.login", "bws.trustedLogin", "bws.reconnect" };
        private string _logfile = null;
        internal RpcFileLogger(XmlRpcClientProtocol proxy, string logfile) {
            _logfile = logfile;
            if (!string.IsNullOrEmpty(_logfile))
                Attach(proxy);
        }
        protected override void OnRequest(object sender, XmlRpcRequestEventArgs e) {
            string str = new StreamReader(e.RequestStream).ReadToEnd();
            // Removing CR, LF and spaces makes formatting irrelevant: "<methodName> bws.login
            // </methodName>" becomes "<methodName>bws.login</methodName>", which
            // carriesCredentials then matches. Spaces inside string values are removed too.
            str = string.Join("", str.Split(new char[] { '\r', '\n', ' ' }));
            if (carriesCredentials(str))
                str = "(request with credentials not logged)";
            // AppendAllText creates the file if it is missing and otherwise appends, so the log
            // grows across runs.
            File.AppendAllText(_logfile, string.Format("=== REQUEST ===>>>\n{0}\n", str));
        }
        protected override void OnResponse(object sender, XmlRpcResponseEventArgs e) {
            string str = new StreamReader(e.ResponseStream).ReadToEnd();
            str = string.Join("", str.Split(new char[] { '\r', '\n', ' ' }));
            File.AppendAllText(_logfile, string.Format("<<<=== RESPONSE ===\n{0}\n", str));
        }
        private static bool carriesCredentials(string request) {
            foreach (string m in CREDENTIAL_METHODS)
                if (request.Contains("<methodName>" + m + "</methodName>"))
                    return true;
            return false;
        }
    }
}
