/*
 * BWSession is a client's session with a server, reached through an IBWClient RPC client. The
 * static create and the instance createTrusted open the connection with createRPCConnection, log
 * in, and wrap the returned session id together with per-session resource params. Commands from
 * the command queue go out through processCmd or processCmdBundle. These track each call as a
 * pending request that drives the transaction busy state, and they pass decoded responses to the
 * dispatcher under a shared lock. While a comet channel that uses command cycles is open, requests
 * are also tracked by GUID in _cmdCycles. A BitArray of busy flags feeds IsComActive,
 * filterMessage and the busy events, and finalize and logout shut the session down.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using CookComputing.XmlRpc;
using System.Net;
using AlnoLio;
using System.Threading;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text;
using System.Drawing;
using System.Security.Permissions;
using System.Xml.Xsl;
using System.Reflection;

using BWXmlRpcClient;

using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using Websocket.Client;

namespace AlnoLio
{
    /// <summary>
    /// Abstraktion der Sitzung mit dem Butler Server
    /// </summary>
    public class BWSession
    {
        public const string SPK_SID = "bw_sid";
        public const string SPK_LANG = "bw_lang";
        public const string SPK_SRVNM = "bw_srvnm";

        /// <summary>
        /// Sent with every state command while USE_GUI_STATE is on, through createGuiStateTag,
        /// which may splice a "-pid=" segment into it.
        /// </summary>
        private string _guiStateID = string.Empty;
        internal BWPrcInfo _currentProcess = null;
        private BWImageMap _imgMap = null;
        private BWImageCache _imgCache = null;
        /// <summary>
        /// Server session id; -1 means no session. It is set only by the constructor from the login
        /// result, and IsOffline, IsOnline, Connected, processCmd and processCmdBundle all test it.
        /// </summary>
        private int _sid = -1;
        /// <summary>
        /// One-shot watchdog created lazily by watchTransaction and re-armed for 60 s on each user
        /// command; setRequestFinished disarms it once no blocking request is left.
        /// </summary>
        private System.Threading.Timer _transactionTimer = null;
        /// <summary>
        /// Handle passed to OnCmdBusy(true) when the first command cycle opens, kept so that the
        /// closing OnCmdBusy(false) gets the same handle.
        /// </summary>
        private object _curCmdBusyHandle = null;

        /// <summary>
        /// Stays Created until finalize sets Finalized or logout sets LoggedOut; Connected needs
        /// Created and a valid sid.
        /// </summary>
        private SessionState _sState = SessionState.Created;
        public string SessionCookie { get; set; }

        public BWPrcInfo CurrentProc
        {
            get
            {
                return _currentProcess;
            }
        }

        public string GUIStateID
        {
            get
            {
                return _guiStateID;
            }
            set
            {
                _guiStateID = value;
            }
        }

        /// <summary>
        /// Created on first access without a lock, so two threads reading it at the same time could
        /// each build one.
        /// </summary>
        public BWImageMap ImageMap
        {
            get
            {
                if (_imgMap == null)
                    _imgMap = new BWImageMap();
                return _imgMap;
            }
        }

        public BWImageCache ImageCache
        {
            get
            {
                if (_imgCache == null)
                    _imgCache = new BWImageCache(this);
                return _imgCache;
            }
        }

        /// <summary>
        /// Callback für Aufrufe, die das Com-Busy-Interface betreffen.
        /// </summary>
        public event ComBusyDelegate OnComBusy;

        /// <summary>
        /// Callback für Kommunikationsfehler.
        /// </summary>
        public event ComErrorDelegate OnComError;
        /// <summary>
        /// Callback für Start/Ende einer Communication auf Cmd-Ebene.
        /// </summary>
        public event SessionBusyDelegate OnCmdBusy;
        /// <summary>
        /// Callback für Prozesse.
        /// </summary>
        public event ProcessBusyDelegate OnPrcBusy;
        /// <summary>
        /// Callback for process closing
        /// </summary>
        public event ProcessFinishedDelegate OnPrcFinished;
        /// <summary>
        /// Callback für beendete Sessions.
        /// </summary>
        public event SessionDiedDelegate OnSessionDied;

        public event SessionFinishedDelegate OnSessionFinished;

        private BWPrcInfo _prcPending = null;
        /// <summary>
        /// Bit indices into _busyState: the transaction bit is driven by setTransactionState, the
        /// process bit by setProcBusy/setProcsBusy at External level, and the global bit by
        /// propagateComBusy.
        /// </summary>
        public static int BUSY_STATE_TRANSACTION = 0;
        public static int BUSY_STATE_PROCESS = 1;
        public static int BUSY_STATE_GLOBAL = 2;

        /// <summary>
        /// Read once when the type is first used, defaulting to true; with the filter off,
        /// filterMessage never suppresses anything, and the beep flag only decides whether a
        /// blocked click or key sounds.
        /// </summary>
        private static bool _comBusyFilter = BWSubsys.Default.getValue<bool>(true, "system", "combusyfilter");
        private static bool _comBusyBeep = BWSubsys.Default.getValue<bool>(true, "system", "combusybeep");

        /// <summary>
        /// User command whose transaction is pending. filterMessage reads it from the message loop
        /// while startTransaction and setTransactionState write it, hence every access goes through
        /// _currentCmdLock.
        /// </summary>
        private BWCmdEntry _currentCmd = null;
        private object _currentCmdLock = new object();

        /// <summary>
        /// Sixteen bits are allocated, of which the three BUSY_STATE_* indices are used here;
        /// BusyState hands out this same array, so callers see live changes.
        /// </summary>
        private BitArray _busyState = new BitArray(16, false);
        public BitArray BusyState
        {
            get { return _busyState; }
        }

        public bool IsInTransaction
        {
            get { return _busyState.Get(BUSY_STATE_TRANSACTION); }
        }

        /// <summary>
        /// With a cycle-tracking comet channel, activity means at least one open cycle and the busy
        /// bits are ignored; otherwise any of the three busy bits counts.
        /// </summary>
        public bool IsComActive
        {
            get
            {
                if (_cometChannel != null && _cometChannel.useCmdCycles())
                    return _cmdCycles.Count > 0;
                else
                    return _busyState.Get(BUSY_STATE_GLOBAL) |
                           _busyState.Get(BUSY_STATE_PROCESS) |
                           _busyState.Get(BUSY_STATE_TRANSACTION);
            }
        }

        /// <summary>
        /// Offline when there is no session id or the data loader's base URI is a loopback address,
        /// so a session with sid 5 against a localhost base still reports offline. The first check
        /// creates DataLoader if needed.
        /// </summary>
        public bool IsOffline
        {
            get
            {
                return _sid == -1 || DataLoader.getBaseUri().IsLoopback;
            }
        }
        /// <summary>
        /// Needs a non-negative sid and a non-loopback base URI.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return _sid > -1 && !DataLoader.getBaseUri().IsLoopback;
            }
        }

        private BWCmdQueue _cmdQueue = null;
        private BWEventProcessor _eventProcessor = null;
        /// <summary>
        /// Built lazily with this session as owner; the same holds for Dispatcher, CmdQueue and
        /// Extension below, and Dispatcher may also be replaced through its setter.
        /// </summary>
        public virtual BWEventProcessor EventProcessor
        {
            get
            {
                if (_eventProcessor == null)
                    _eventProcessor = new BWEventProcessor(this);
                return _eventProcessor;
            }
        }

        private BWXmlDataDispatcher _dispatcher = null;
        public virtual BWXmlDataDispatcher Dispatcher
        {
            get
            {
                if (_dispatcher == null)
                    _dispatcher = new BWXmlDataDispatcher(this);
                return _dispatcher;
            }
            set
            {
                _dispatcher = value;
            }
        }
        public virtual BWCmdQueue CmdQueue
        {
            get
            {
                if (_cmdQueue == null)
                    _cmdQueue = new BWCmdQueue();
                return _cmdQueue;
            }
        }

        private BWExtension _extension = null;
        public virtual BWExtension Extension
        {
            get
            {
                if (_extension == null)
                    _extension = new BWExtension(this);
                return _extension;
            }
        }

        /// <summary>
        /// Set by openCometChannel and cleared by closeCometChannel, or by the channel's own close
        /// callback for close reasons other than kicked or logical close.
        /// </summary>
        private IBWChannel _cometChannel = null;
        public virtual IBWChannel CometChannel
        {
            get
            {
                return _cometChannel;
            }
        }

        private BWData _dataLoader = null;
        /// <summary>
        /// Built from _uriServer on first use, so the server URI must be set (constructor) before
        /// anything touches DataLoader.
        /// </summary>
        public virtual BWData DataLoader
        {
            get
            {
                if (_dataLoader == null)
                    _dataLoader = new BWData(_uriServer, this);
                return _dataLoader;
            }
        }

        private Image _sessionImage = null;
        public Image SessionImage
        {
            set
            {
                _sessionImage = value;
            }
            get
            {
                return _sessionImage;
            }
        }

        /// <summary>
        /// Login data kept as given; EncryptedUser and EncryptedPasswd encrypt on every read, and
        /// reactivate compares against _passwd directly.
        /// </summary>
        internal string _uriServer = null;
        internal string _user = null;
        internal string _passwd = null;
        internal int _lang;
        internal string _securityToken = null;
        private string _foreignKey = null;

        internal int _proxySid = -1;
        /// <summary>
        /// Null until the first non-empty value is stored by setResourceParam; every reader handles
        /// the null case.
        /// </summary>
        internal Dictionary<string, string> _resourceParams = null;
        private List<BWPrcInfo> _procs = new List<BWPrcInfo>();
        /// <summary>
        /// IsSlave is derived from this field alone: a session with a master is a slave.
        /// </summary>
        public BWSession MasterSession
        {
            get { return _masterSession; }
        }
        public string User
        {
            get { return _user; }
        }
        public bool IsSlave
        {
            get { return _masterSession != null; }
        }
        public List<BWPrcInfo> Procs
        {
            get { return _procs; }
        }

        /// <summary>
        /// Open command cycles keyed by request GUID; createCmdCycle, beginCmdCycleResponse and
        /// removeCmdUnit lock on this dictionary itself.
        /// </summary>
        internal Dictionary<Guid, BWCmdUnit> _cmdCycles = new Dictionary<Guid, BWCmdUnit>();

        public enum SessionState { Created, LoggedOut, Finalized }
        /// <summary>
        /// The chosen reason is stored by requestLogout and sent to the server by name as the
        /// argument of the requestLogout command.
        /// </summary>
        public enum LogoutState { Unknown, UserClose, UserLogout, RestartRequest, Recycled }
        private LogoutState _lgState = LogoutState.Unknown;
        public LogoutState RequestLogout
        {
            get
            {
                return _lgState;
            }
            set
            {
                _lgState = value;
            }
        }

        private BWXmlRpcClient.IBWClient _client = null;
        protected BWController _controller = null;
        internal BWSession _masterSession = null;
        internal BWPortletDeco _portletDeco = null;

        internal BWJScriptWrapper _globalScript = null;
        internal BWStyle[] _globalStyle = null;
        internal BWExtBorder[] _globalBorder = null;
        /// <summary>
        /// Taken from the static counter in the constructor, so the first session in the process
        /// gets 1, the next 2, and so on.
        /// </summary>
        private int _globalID = 0;

        /// <summary>
        /// Units sent by processCmd/processCmdBundle and not yet answered; the number of blocking
        /// or user entries here decides when the transaction ends. Locked on the list itself.
        /// </summary>
        private List<BWCmdUnit> _pendingRequests = new List<BWCmdUnit>();
        /// <summary>
        /// Set after each successful send; the comet close callback resets it and waits on it, so a
        /// kicked channel waits until the next command goes out or the timeout passes.
        /// </summary>
        private ManualResetEvent _waitForCmd = new ManualResetEvent(false);

        private static int ConsecutiveGlobalID = 0;

        public BWJScriptWrapper GlobalScript
        {
            get { return _globalScript; }
        }
        public BWStyle[] GlobalStyle
        {
            get { return _globalStyle; }
        }
        public BWExtBorder[] GlobalBorder
        {
            get { return _globalBorder; }
        }

        public BWXmlRpcClient.IBWClient ComClient
        {
            get { return _client; }
        }
        public int GlobalID
        {
            get { return _globalID; }
        }
        public int SessionID { get { return _sid; } }
        public string Uri { get { return _uriServer; } }
        /// <summary>
        /// Empty when there is no user name, as in sessions made by createTrusted, which pass an
        /// empty user.
        /// </summary>
        public string EncryptedUser
        {
            get
            {
                if (!string.IsNullOrEmpty(_user))
                    return BWCrypt.Default.encrypt(_user);
                else
                    return string.Empty;
            }
        }
        public string EncryptedPasswd
        {
            get
            {
                if (!string.IsNullOrEmpty(_passwd))
                    return BWCrypt.Default.encrypt(_passwd);
                else
                    return string.Empty;
            }
        }
        public int Lang { get { return _lang; } }
        public BWController Controller { get { return _controller; } }
        public BWXmlRpcClient.IBWClient XmlRpcClient { get { return _client; } }
        /// <summary>
        /// True only before finalize or logout and only with a server session id.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _sState == SessionState.Created && _sid > -1;
            }
        }

        /// <summary>
        /// Reflects the global bit only, that is, whether a processCmd or processCmdBundle call is
        /// in flight.
        /// </summary>
        public bool Busy
        {
            get
            {
                return _busyState.Get(BUSY_STATE_GLOBAL);
            }
        }

        /// <summary>
        /// Encoding used by decode to turn unpacked response bytes into text.
        /// </summary>
        public static Encoding Enc = BWConfig.getEncoding();

        public BWSession(BWController controller, string uri, string user, string passwd, int lang,
                         BWXmlRpcClient.IBWClient cli, int sid)
        {
            _controller = controller;
            _uriServer = uri;
            _user = user;
            _passwd = passwd;
            _lang = lang;
            _client = cli;
            _sid = sid;
            // Pre-increment, so ids start at 1 and each new session gets the next number.
            _globalID = ++ConsecutiveGlobalID;
            // Client RPC errors are shown through handleComError(BWCom1Exception); logout removes
            // this handler with an equal delegate before logging out.
            if (_client != null)
                _client.OnRpcError += new BWXmlRpcClient.RpcErrorDelegate(handleComError);
        }

        /// <summary>
        /// Uses the impl compression mode; the overload below lets the caller pick a mode.
        /// </summary>
        public static byte[] unpack(byte[] o)
        {
            return unpack(o, BWCompression.Mode.impl);
        }

        public static byte[] unpack(byte[] o, BWCompression.Mode mode)
        {
            return BWCompression.deflate(o, mode);
        }

        public static string decode(object o)
        {
            int ratio;
            return decode(o, BWCompression.Mode.impl, out ratio);
        }

        public static string decode(object o, out int ratio)
        {
            return decode(o, BWCompression.Mode.impl, out ratio);
        }

        /// <summary>
        /// Writes the compression ratio straight into the unit's _ratio so the unit log can report
        /// it.
        /// </summary>
        public static string decode(object o, BWCmdUnit cu)
        {
            return decode(o, BWCompression.Mode.impl, out cu._ratio);
        }

        /// <summary>
        /// A null input gives null with ratio 0, and a non-byte object gives its ToString() with
        /// ratio 0. A byte array is unpacked and decoded with Enc, and the ratio is the packed size
        /// as a percentage of the unpacked size: 250 packed bytes that unpack to 1000 give 25.
        /// </summary>
        public static string decode(object o, BWCompression.Mode mode, out int ratio)
        {
            ratio = 0;
            if (o == null)
                return null;
            else if (o is byte[])
            {
                byte[] zd = o as byte[];
                int packedLength = zd.Length;
                zd = BWCompression.deflate(zd, mode);
                int unpackedLength = zd.Length;
                ratio = (int)(100.0 * ((double)packedLength / (double)unpackedLength));
                return Enc.GetString(zd, 0, zd.Length);
            }
            else
                return o.ToString();
        }

        public override string ToString()
        {
            return string.Format("Session: {0} sid: {1}", this.Uri, this.SessionID);
        }

        /// <summary>
        /// Resolves the URI through the IO service proxy, which can change it for the caller via
        /// ref, then builds the client with keep-alive, timeout and log file from config and
        /// attaches the session cookie. It returns true without contacting the server when the
        /// servercheck setting is off.
        /// </summary>
        public static bool createRPCConnection(BWController ctrl, ref string uri, ref IBWClient cli,
                                               ref BWError.Code err, int timeout, string sessionCookie)
        {
            bool kp = BWConfig.Com.getValue(false, "xmlrpc", "keepalive");
            string logFile = BWConfig.Com.getValue(string.Empty, "xmlrpc", "logfile");
            uri = BWIOServiceProxy.Default.resolveUrlPort(uri);
            cli = BWClientFactory.create(uri, kp, timeout, logFile);

            if (!string.IsNullOrEmpty(sessionCookie))
            {
                // The first ';' segment must be "name=value". With exactly four segments, the
                // second is "key=path" and the third and fourth are the HttpOnly and Secure flags.
                // For example, "sid=abc; Path=/app; HttpOnly; Secure" gives name sid, value abc,
                // path /app and both flags true. With any other count, path stays "/" and both
                // flags stay true.
                string[] arr = sessionCookie.Split(';');
                string[] ss = arr[0].Split('=');
                // The cookie's domain is the host of the resolved URI, not of the URI the caller
                // passed in.
                Cookie cookie = new Cookie(ss[0], ss[1], "/", new Uri(uri).Host);
                cookie.HttpOnly = true;
                cookie.Secure = true;
                int sz = arr.Length;
                if (sz == 4)
                {
                    cookie.Path = arr[1].Trim().Split('=')[1];
                    // Each flag is true only if its trimmed segment equals the flag name, ignoring
                    // case; any other text there turns the flag off.
                    cookie.HttpOnly = arr[2].Trim().Equals("HttpOnly", StringComparison.CurrentCultureIgnoreCase);
                    cookie.Secure = arr[3].Trim().Equals("Secure", StringComparison.CurrentCultureIgnoreCase);
                }
                cli.setSessionCookie(cookie);
            }


            // if this logic is active then for every session connect attempt the ServerState is queried (login, 
            // trustedLogin, login)
            if (!BWConfig.Com.getValue(true, "xmlrpc", "servercheck"))
            {
                err = BWError.Code.Success;
                return true;
            }

            // A server state other than SERVER_BUSY_UPDATING goes straight on to the version check
            // and the result below.
            ServerState state = cli.getServerState();
            if (state.State == (int)BWError.Code.SERVER_BUSY_UPDATING)
            {
                BWControllerUIIfc ui = ctrl.UIController;
                if (ui != null)
                    ui.Invoke(new MethodInvoker(() => { ui.setBusy("Serverupdate"); }));
                // Polls once a second while the server is updating, showing status text and
                // progress; a progress of 40 shows as "text (40%)". An exception from the sleep
                // ends polling early, and err then comes from the last state read.
                do
                {
                    if (ui != null)
                        ui.Invoke(new MethodInvoker(() =>
                        {
                            ui.setProcStatus(string.Format("{0} ({1}%)", state.StatusText, state.Progress));
                            ui.setProcProgress(state.Progress);
                        }));
                    try
                    {
                        Thread.Sleep(1000);
                    }
                    catch (Exception) { break; }
                    state = cli.getServerState();
                } while (state.State == (int)BWError.Code.SERVER_BUSY_UPDATING);
                // Restores the UI after polling: clears the status text, sets the progress to 100
                // and leaves busy mode.
                if (ui != null)
                    ui.Invoke(new MethodInvoker(() => { ui.setProcStatus(string.Empty); ui.setProcProgress(100); ui.setIdle(); }));
            }
            // The server names its version: the disk image cache of this host is dropped when it changed.
            if (!string.IsNullOrEmpty(state.Version))
                BWPersistentImageCache.useHostVersion(new Uri(uri), state.Version);
            // The server state number is taken as the error code, and only Success counts as a
            // usable connection.
            err = (BWError.Code)state.State;
            return err == BWError.Code.Success;
        }

        /// <summary>
        /// A sender that implements BWHPrcResolver names its own process handle. If it does not, or
        /// returns -1, the current process's handle is used, and -1 comes back when there is no
        /// current process either.
        /// </summary>
        internal int getSenderHprc(object sender)
        {
            int hPrc = -1;
            if (sender is BWHPrcResolver)
                hPrc = (sender as BWHPrcResolver).getHPrc();
            if (hPrc == -1 && _currentProcess != null)
                hPrc = _currentProcess.ProcessHandle;
            return hPrc;
        }

        /// <summary>
        /// Looks up by handle only when the unifiedPID resource param converts to true; otherwise,
        /// or when nothing matches, it returns null. The first process with a matching handle is
        /// returned.
        /// </summary>
        internal BWPrcInfo getPrcInfo(int hPrc)
        {
            if (this.getResourceParam<bool>("unifiedPID", false))
            {
                return Procs.Find(
                    delegate (BWPrcInfo prc)
                    {
                        return prc.ProcessHandle == hPrc;
                    });
            }
            return null;
        }

        /// <summary>
        /// When injectGuiStatePid is "true" in any case, "-pid=N" for the sender's process goes in
        /// front of the last '-' of the GUI state id. For example, "abc-7" with handle 12 becomes
        /// "abc-pid=12-7", and an id without '-' such as "abc" becomes "-pid=12abc". Otherwise the
        /// id is returned unchanged.
        /// </summary>
        internal string createGuiStateTag(object o = null)
        {
            string injStrPid = this.getResourceParam("injectGuiStatePid", "false");
            if ("true".Equals(injStrPid, StringComparison.CurrentCultureIgnoreCase))
            {
                int hPrc = this.getSenderHprc(o);
                string hStr = string.Format("-pid={0}", hPrc);

                int n = _guiStateID.LastIndexOf('-');
                if (n > -1)
                    return _guiStateID.Insert(n, hStr);
                else
                    return string.Format("{0}{1}", hStr, _guiStateID);
            }
            else
                return _guiStateID;
        }

        /// <summary>
        /// Can be called repeatedly: after the first call the client is null and later calls do
        /// nothing.
        /// </summary>
        public void disposeComClient()
        {
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }

        /// <summary>
        /// Opens a second connection that logs in with this session's security token and language
        /// instead of a password, reusing its sessionCookie param. On success it returns a new
        /// session with empty user and password. On failure it returns null with err set: a
        /// negative sid from trustedLogin becomes the error code, and a communication exception is
        /// also shown through this session's error dialog.
        /// </summary>
        public BWSession createTrusted(BWController controller, string uri, string clientSpec,
                                       string shellProcID, string clientID, string foreignKey,
                                       ref BWError.Code err, int count, int timeout)
        {
            IBWClient tCli = null;
            if (!BWWebUtils.isValidLoginUrl(uri))
            {
                err = BWError.Code.MALFORMED_URI;
                return null;
            }
            try
            {
                string sessionCookie = this.getResourceParam("sessionCookie", null);
                if (!createRPCConnection(controller, ref uri, ref tCli, ref err, timeout, sessionCookie))
                {
                    // A client built by a failed server check is disposed here so its connection
                    // isn't left open.
                    if (tCli != null)
                        tCli.Dispose();
                    return null;
                }
                IBWClient cli = tCli;
                if (cli != null)
                {
                    int sid = cli.trustedLogin(_securityToken, _lang, clientSpec, shellProcID, clientID, foreignKey);
                    if (sid > -1)
                    {
                        // The new session keeps the raw clientSpec as "clispec", unlike create,
                        // which stores the argument string built for login.
                        BWSession session = new BWSession(controller, uri, string.Empty, string.Empty, _lang, cli, sid);
                        session.setResourceParam("baseurl", uri);
                        session.setResourceParam("clispec", clientSpec);
                        if (sessionCookie != null)
                            session.setResourceParam("sessionCookie", sessionCookie);
                        return session;
                    }
                    else
                        err = (BWError.Code)sid;
                }
            }
            catch (BWCom1Exception x)
            {
                BWLog.error("TrustedLogin exception", x);
                err = x._code;
                handleComError(x);
            }
            return null;
        }

        /// <summary>
        /// Static login with user name and password. It notifies the app service proxy of the URI,
        /// opens the connection, and sends the login with a client argument string built from fixed
        /// entries, the client spec and the xmlrpc/clientargs config section. A non-negative id
        /// yields a session, a negative id becomes the error code, and a communication exception is
        /// logged and reported only through err.
        /// </summary>
        public static BWSession create(BWController controller, string uri, string user, string passwd,
                                       string token, int lang, string clientSpec, string shellProc,
                                       string clientID, string foreignKey, ref BWError.Code err, 
                                       int count, int timeout, string sessionCookie)
        {            
            IBWClient tCli = null;
            if (!BWWebUtils.isValidLoginUrl(uri))
            {
                err = BWError.Code.MALFORMED_URI;
            }

            BWAppServiceProxy.Default.loopStart(uri);
            try
            {
                if (!createRPCConnection(controller, ref uri, ref tCli, ref err, timeout, sessionCookie))
                {
                    if (tCli != null)
                        tCli.Dispose();
                    return null;
                }
 
                IBWClient cli = tCli;
                if (cli != null)
                {
                    // create common mandatory kommandline arguments
                    int cid = -1;
                    string clientArgs = "";
                    // Keys here are all distinct, as Dictionary.Add would throw on a duplicate;
                    // StatefulUI is added only when the subsystem runs stateful.
                    Dictionary<string, string> extraArgs = new Dictionary<string, string>();
                    extraArgs.Add("baseurl", uri);
                    extraArgs.Add("UseGlobals", "true");                                
                    extraArgs.Add("UseComet", "gzip");
                    extraArgs.Add("BChannelType", "longpoll");
                    extraArgs.Add("BChannelCompression", "gzip");
                    extraArgs.Add("IEVersion", WinInet.getIEVersion());
                    extraArgs.Add("MACAddress", WinInet.getMACAddress());
                    extraArgs.Add("LocalName", Environment.MachineName);
                    extraArgs.Add("UserName", Environment.UserName);
                    extraArgs.Add("UserDomain", Environment.UserDomainName);
                    if (BWSubsys.StatefulUI)
                        extraArgs.Add("StatefulUI", "true");
                    extraArgs.Add("RequestTicket", "true");

                    // The resulting string is both sent at login and stored as the session's
                    // "clispec" param.
                    clientArgs = BWXmlConfigUtils.createUriArgs(BWConfig.Com, clientSpec, extraArgs,
                                               "xmlrpc", "clientargs", "clientarg");

                    cid = cli.login(user, passwd, lang, token, clientArgs, shellProc, clientID, foreignKey);
                    if (cid > -1)
                    {
                        BWSession session = new BWSession(controller, uri, user, passwd, lang, cli, cid);
                        session.setResourceParam("baseurl", uri);
                        session.setResourceParam("clispec", clientArgs);
                        session.setResourceParam("foreignKey", foreignKey);
                        if (sessionCookie != null)
                            session.setResourceParam("sessionCookie", sessionCookie);
                        return session;
                    }
                    else
                        err = (BWError.Code)cid;
                }
            }
            catch (BWCom1Exception x)
            {
                BWLog.error("Login exception", x);
                err = x._code;
            }
            return null;
        }

        /// <summary>
        /// Compares the given password with the stored one as plain text; on a match it restarts
        /// the activity watchdog for this session's controller and returns true.
        /// </summary>
        public bool reactivate(string pwd)
        {
            if (_passwd.Equals(pwd))
            {
                BWActivityWatchdog.Default.start(_controller, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps the method and arguments in a user-mode, consolidated entry with no sender and
        /// timeout 0.
        /// </summary>
        public BWCmdEntry postCmd(string name, params object[] args)
        {
            return postCmd(new BWCmdEntry(this, null, null, name, 0, BWCmdEntry.CmdMode.User,
                                          BWCmdEntry.EntryMode.consolidated, args));
        }

        public BWCmdEntry postCmd(BWCmdEntry cmd)
        {
            return postCmd(cmd, cmd._timeout);
        }

        /// <summary>
        /// When the queue isn't responsive, the entry comes back unqueued, with its timeout and
        /// session left as they were. Otherwise the queue's add result is returned.
        /// </summary>
        public BWCmdEntry postCmd(BWCmdEntry cmd, int timeout)
        {
            if (!CmdQueue.IsResponsive)
                return cmd;

            cmd._timeout = timeout;
            cmd._session = this;
            return CmdQueue.add(cmd);
        }

        /// <summary>
        /// Sets or clears the global busy bit, then tells the UI controller and OnComBusy
        /// subscribers in that order.
        /// </summary>
        private void propagateComBusy(bool b)
        {
            _busyState.Set(BUSY_STATE_GLOBAL, b);
            if (_controller != null)
                _controller.UIController.setComBusy(b);
            if (OnComBusy != null)
                OnComBusy(b);
        }

        /// <summary>
        /// Calls d(true) at once when idle. Otherwise a Windows Forms timer, which ticks on the UI
        /// thread's message loop, checks every 100 ms and subtracts 100 from timeout. With timeout
        /// 250 the ticks leave 150, 50 and -50, so d(false) comes on the third tick unless activity
        /// ended first.
        /// </summary>
        public void waitComBusy(int timeout, ComBusyDelegate d)
        {
            if (!IsComActive)
                d(true);
            else
            {
                System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
                t.Tick += delegate
                {
                    if (!IsComActive)
                    {
                        t.Stop();
                        d(true);
                    }
                    else
                    {
                        timeout -= 100;
                        if (timeout < 0)
                        {
                            t.Stop();
                            d(false);
                        }
                    }
                };
                t.Interval = 100;
                t.Start();
            }
        }

        /// <summary>
        /// The handler is added to OnSessionFinished, which finalize raises. The reason is stored
        /// in any case, but the requestLogout command, with a 10 s timeout and the reason's name,
        /// is posted only while the queue is responsive.
        /// </summary>
        public void requestLogout(LogoutState reason, SessionFinishedDelegate dlg)
        {
            if (dlg != null)
                this.OnSessionFinished += dlg;
            this.RequestLogout = reason;
            if (this.CmdQueue.IsResponsive)
            {
                this.CmdQueue.HandleInProgress = false;
                BWCmdQueue.post(this, BWCmdEntry.createSerializedUserCmd(null, "requestLogout", reason.ToString()), 10000);
            }
        }

        /// <summary>
        /// Only an extension that was actually created is shut down; if it refuses, a warning
        /// naming the plugin returned by shutDown is shown.
        /// </summary>
        internal void shutdownExtension()
        {
            string s;
            if (_extension != null && !_extension.shutDown(out s))
            {
                MessageBox.Show("Plugin " + s + " läßt sich nicht stoppen",
                    "Plugin Shutdown Warnung");
            }
        }


        /// <summary>
        /// Tells the UI controller first, when there is one, then OnSessionDied subscribers.
        /// </summary>
        public void propagateDeath()
        {
            if (_controller != null && _controller.UIController != null)
                _controller.UIController.sessionDied();
            if (OnSessionDied != null)
                OnSessionDied();
        }


        // #########################################################
        //
        // Communication Cycles
        // 
        /////////////////////////////////////////////////////////

        internal BWCmdUnit createCmdCycle(BWCmdEntry cmd)
        {
            // Without a cycle-tracking comet channel, the shared BWCmdUnit.Dummy is returned and
            // nothing is tracked. Otherwise a unit with a fresh GUID is stored. Opening the first
            // cycle raises OnCmdBusy(true), with the current process's UniqueID as handle or the
            // unit's GUID when there is no current process.
            lock (_cmdCycles)
            {
                if (_cometChannel != null && _cometChannel.useCmdCycles())
                {
                    BWCmdUnit cu = new BWCmdUnit(cmd, Guid.NewGuid());
                    _cmdCycles.Add(cu.Id, cu);
                    if (OnCmdBusy != null && _cmdCycles.Count == 1)
                    {
                        _curCmdBusyHandle = CurrentProc != null ? CurrentProc.UniqueID : (object)cu.Id;
                        OnCmdBusy(true, _curCmdBusyHandle);
                    }
                    return cu;
                }
            }
            return BWCmdUnit.Dummy;
        }

        /// <summary>
        /// Looks up the cycle named by the command node's requestID attribute, with three outcomes.
        /// A unit marked _stopDispatch is removed and null is returned so its response is skipped.
        /// A tracked unit starts dispatching and is returned. A missing, malformed or unknown id,
        /// whose lookup throws and is swallowed, gives Dummy.
        /// </summary>
        internal BWCmdUnit beginCmdCycleResponse(XmlNode cmd)
        {
            lock (_cmdCycles)
            {
                if (_cometChannel != null && _cometChannel.useCmdCycles())
                {
                    string sg = XMLUtils.getAttrVal(cmd, "requestID", null);
                    if (!string.IsNullOrEmpty(sg))
                    {
                        try
                        {
                            Guid requestID = new Guid(sg);
                            BWCmdUnit cu = _cmdCycles[requestID];
                            if (cu._stopDispatch)
                            {
                                // consume/finish the responses from a earlier call which was maybe interrupted(That's ok)
                                removeCmdUnit(cu, null);
                                return null;
                            }
                            cu.beginDispatchResponse();
                            return cu;
                        }
                        catch (Exception) { }
                    }
                }
            }
            return BWCmdUnit.Dummy;
        }

        /// <summary>
        /// Under the cycle lock it first drops every older cycle, then finishes the unit with the
        /// command node when one is given and removes it. Removing the last cycle raises
        /// OnCmdBusy(false) with the stored handle and clears it. Lock re-entry from
        /// beginCmdCycleResponse is allowed because Monitor locks are reentrant.
        /// </summary>
        private void removeCmdUnit(BWCmdUnit cu, XmlNode cmd)
        {
            lock (_cmdCycles)
            {
                removeCmdZombies(cu);
                if (cmd != null)
                    cu.finish(cmd);
                _cmdCycles.Remove(cu.Id);

                if (OnCmdBusy != null && _cmdCycles.Count == 0)
                {
                    OnCmdBusy(false, _curCmdBusyHandle);
                    _curCmdBusyHandle = null;
                }
            }
        }

        /// <summary>
        /// Reads the text of a requestID child element, not the attribute read in
        /// beginCmdCycleResponse; a missing node or non-GUID text gives Guid.Empty.
        /// </summary>
        internal Guid getRequestId(XmlNode cmd)
        {
            try
            {
                string sg = XMLUtils.selectNode(cmd, "requestID").InnerText.Trim();
                return new Guid(sg);
            }
            catch (Exception) { return Guid.Empty; }
        }

        /// <summary>
        /// Removes every tracked cycle whose Age is smaller than the reference unit's and returns
        /// how many went. With ages 3, 5 and 8 and a reference of age 8, two are removed and 2 is
        /// returned. Matches are collected first because the dictionary can't be changed while it
        /// is enumerated. It is called only from removeCmdUnit, which holds the cycle lock.
        /// </summary>
        internal int removeCmdZombies(BWCmdUnit uRef)
        {
            List<BWCmdUnit> list = null;
            foreach (BWCmdUnit cu in _cmdCycles.Values)
            {
                if (cu.Age < uRef.Age)
                {
                    if (list == null)
                        list = new List<BWCmdUnit>();
                    list.Add(cu);
                }
            }
            if (list != null)
            {
                foreach (BWCmdUnit u in list)
                {
                    u._cmd._processHandle = Guid.Empty; // do not respond on late answers
                    _cmdCycles.Remove(u.Id);
                    BWLog.warning("Unfinished request: " + u.ToString());
                }
                return list.Count;
            }
            return 0;
        }

        /// <summary>
        /// Only acts with a cycle-tracking channel. An Empty id is ignored silently, an unknown id
        /// is logged and ignored, and a known one is closed through removeCmdUnit, which also
        /// finishes it with the node.
        /// </summary>
        internal void endCmdCycle(XmlNode cmd)
        {
            if (_cometChannel != null && _cometChannel.useCmdCycles())
            {
                Guid requestID = getRequestId(cmd);
                if (requestID != Guid.Empty)
                {
                    if (!_cmdCycles.ContainsKey(requestID))
                    {
                        BWLog.warning("Finish unknown request id: " + requestID.ToString());
                        return;
                    }
                    BWCmdUnit cu = _cmdCycles[requestID];
                    removeCmdUnit(cu, cmd);
                }
            }
        }
        #region ComError Handling
        /// <summary>
        /// Shows a Retry/Cancel dialog through BWSysUtils.uiOp on the controller's view and returns
        /// true only for Retry. On Cancel, a secondary session can be ended after a confirmation,
        /// which announces its death and finalizes it with code 0. For the main session, confirming
        /// exits the whole application. Only when the caller is off the view's thread does it block
        /// on evt until the dialog delegate has finished.
        /// </summary>
        internal bool handleComError(string title, int ec, string es, string details, string uri)
        {
            AutoResetEvent evt = new AutoResetEvent(false);
            Control view = Controller != null ? Controller.View : null;
            bool sync = view != null && view.InvokeRequired;
            bool retry = false;
            BWSysUtils.uiOp(view, new MethodInvoker(delegate
            {
                switch (MessageBox.Show(view,
                        string.Format("Der Server {0}\n" +
                        "antwortet nicht erwartungskonform\n\n" +
                        "Fehler: {1} ({2})\n" +
                        "{3}", uri, ec, es, details), title,
                        MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand,
                        MessageBoxDefaultButton.Button1))
                {
                    case DialogResult.Cancel:
                        if (Controller.MainSession != this)
                        {
                            if (MessageBox.Show(view, "Soll die Session tatsächlich beendet werden?",
                                                "Bitte bestätigen",
                                                MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                                                MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                            {
                                propagateDeath();
                                finalize(0);
                            }
                        }
                        else
                        {
                            if (MessageBox.Show(view, "Durch Beenden der Master-Session wird die Anwendung beendet.",
                                                "Bitte bestätigen",
                                                MessageBoxButtons.OKCancel, MessageBoxIcon.Question,
                                                MessageBoxDefaultButton.Button2) == DialogResult.OK)
                            {
                                _controller.UIController.sessionDied();
                                BWSysUtils.exitSystem();
                            }
                        }
                        break;

                    case DialogResult.Retry:
                        retry = true;
                        break;
                }
                if (sync)
                    evt.Set();

            }), 1000);
            if (sync)
                evt.WaitOne();
            return retry;
        }

        /// <summary>
        /// Runs as the client's RpcError handler and after failed trusted logins. The dialog's
        /// retry answer is not used here; afterwards OnComError gets the exception's code and inner
        /// exception.
        /// </summary>
        internal void handleComError(BWCom1Exception x)
        {
            string title, msg, details;
            string uri = _uriServer;
            int code;
            gatherExceptionDetails(x, out title, out code, out msg, out details, ref uri);
            handleComError(title, code, msg, details, uri);
            if (OnComError != null)
                OnComError(this, x._code, x.InnerException);
        }

        /// <summary>
        /// Starts with the exception's code, the code's name and the exception message, and a
        /// default title "Kommunikationsfehler (code):" that BWError.getErrorTitleAndText may
        /// replace. When bit 0x2 of its flags is set, its second text becomes the details.
        /// Otherwise a WebException's status, and then an HTTP response's status code, description
        /// and URI, take over; an HTTP 503 reply gives code 503, message "ServiceUnavailable" and
        /// the reply's URI.
        /// </summary>
        private static void gatherExceptionDetails(BWCom1Exception x, out string title, out int code, out string msg, out string details, ref string uri)
        {
            code = (int)x._code;
            msg = x._code.ToString();
            details = x.Message;
            title = string.Empty;
            string[] par = new string[] { string.Format("Kommunikationsfehler ({0}):", code), msg };
            int fl = BWError.getErrorTitleAndText(msg, ref par);
            title = par[0];
            if ((fl & 0x2) == 0x2)
                details = par[1];
            else
            {
                if (x.InnerException is WebException)
                {
                    WebException wx = x.InnerException as WebException;
                    code = (int)wx.Status;
                    msg = wx.Status.ToString();
                    details = wx.Message;
                    if (wx.Response is HttpWebResponse)
                    {
                        HttpWebResponse hwx = wx.Response as HttpWebResponse;
                        code = (int)hwx.StatusCode;
                        msg = hwx.StatusCode.ToString();
                        details = hwx.StatusDescription;
                        uri = hwx.ResponseUri.AbsoluteUri;
                    }
                }
            }
        }

        /// <summary>
        /// The result becomes processCmd's or processCmdBundle's return value. AUTH_CANCEL gives
        /// false when the proxy authentication handler reports it handled the error; otherwise it
        /// falls through to the dialog. For other codes, Retry gives false and Cancel gives true.
        /// </summary>
        private bool handleCmdException(BWCom1Exception x)
        {
            switch (x._code)
            {
                case BWCom1Exception.Code.AUTH_CANCEL:
                    if (BWAuth.handleProxyAuthXcpt(null))
                        return false;
                    break;
                case BWCom1Exception.Code.SESSION_INVALID:
                    // The server no longer knows the session: no retry can help, so the command
                    // is dropped and the session's death told.
                    propagateDeath();
                    return true;
            }
            string title, msg, details;
            string uri = _uriServer;
            int code;
            gatherExceptionDetails(x, out title, out code, out msg, out details, ref uri);
            return !handleComError(title, code, msg, details, uri);
        }
        #endregion
        /// <summary>
        /// The unit is listed before the transaction starts, so the watchdog and setRequestFinished
        /// already count it; only user-mode commands start a transaction.
        /// </summary>
        private void addPendingRequest(BWCmdUnit cu)
        {
            lock (_pendingRequests)
            {
                _pendingRequests.Add(cu);
            }
            startTransaction(cu._cmd);
        }

        /// <summary>
        /// A unit still in progress stays listed. Otherwise it is removed and
        /// setRequestFinished(null) re-checks whether the transaction can end.
        /// </summary>
        private void requestReturned(BWCmdUnit cu)
        {
            if (cu._state == BWCmdUnit.CmdState.inprogress)
                return;
            lock (_pendingRequests)
            {
                _pendingRequests.Remove(cu);
            }
            setRequestFinished(null);
        }

        /// <summary>
        /// With a tag, the unit whose request ticket equals it is taken first, and failing that the
        /// unit whose GUID string equals it. Whether or not one matched, the transaction ends and
        /// the watchdog is disarmed once no blocking request is left. Returns true only when the
        /// tag matched a unit, and a null or empty tag only triggers the re-check.
        /// </summary>
        internal bool setRequestFinished(string rTag)
        {
            BWCmdUnit cu = null;
            lock (_pendingRequests)
            {
                if (!string.IsNullOrEmpty(rTag))
                {
                    // 1. Try match by requestTicket
                    cu = _pendingRequests.Find(c =>
                    {
                        return c._requestTicket != null && c._requestTicket.Equals(rTag);
                    });
                    if (cu == null)
                    {
                        // 2. Try match by requestID
                        cu = _pendingRequests.Find(c =>
                        {
                            return c.Id.ToString().Equals(rTag);
                        });
                    }
                }
                if (cu != null)
                {
                    _pendingRequests.Remove(cu);
                }
            }
            if (getBlockingRequestCount() == 0)
            {
                setTransactionState(BWTransactionState.finished);
                if (_transactionTimer != null)
                    _transactionTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            return cu != null;
        }

        /// <summary>
        /// Counts units whose command is marked blocking or runs in user mode; these are the
        /// requests that keep the transaction pending.
        /// </summary>
        internal int getBlockingRequestCount()
        {
            lock (_pendingRequests)
            {
                List<BWCmdUnit> fl = _pendingRequests.FindAll(u =>
                {
                    return u._cmd._blocking || u._cmd.Mode == BWCmdEntry.CmdMode.User;
                });
                return fl.Count;
            }
        }

        /// <summary>
        /// Sends one command and dispatches its response. It returns false when the command must
        /// wait for dispatched data, after a 30 ms pause, or when connectivity can't be ensured. It
        /// returns true without sending when there is no session id. Otherwise it returns whether a
        /// response arrived or, on error, the result from handleCmdException.
        /// </summary>
        public bool processCmd(BWCmdEntry cmd)
        {
            object res = null;
            string s = string.Empty;
            bool success = true;

            // Check if this cmd is dependent on some response data or is sent with a jscript clientEvent (e.g. onclick) mechanism 
            // running on a client browser.
            if (BWResponseContext.requiresDispatched(cmd))
            {
                // sleep 30ms which directly results in a new iteration of the command loop
                try { System.Threading.Thread.Sleep(30); }
                catch (Exception) { }
                return false;
            }

            // -----------------------------------
            // ENSURE NETWORK CONNECTIVITY TO HOST
            if (!BWNetworkConnectivityMonitor.Default.ensureConnectivity(this))
                return false;
            // ------------------------------------

            if (_sid < 0)
                return true;

            BWActivityWatchdog.Default.userActivity();

            // The global busy bit is on for the duration of the call and is cleared after it
            // whatever the outcome.
            propagateComBusy(true);
            BWCmdUnit cu = new BWCmdUnit(cmd, Guid.NewGuid());

            addPendingRequest(cu);

            BWLog.beginRobotCmdLog(cu.Id, cmd);
            BWLog.beginCULog(cu);
            try
            {
                // In GUI state mode, the state id tagged with the sender's process goes along with
                // the command.
                if (BWSubsys.USE_GUI_STATE)
                    res = _client.execStateCmd(cu.beginCall(), cmd._timeout, _sid, createGuiStateTag(cmd._sender), cmd._method, cmd._args);
                else
                    res = _client.execCmd(cu.beginCall(), cmd._timeout, _sid, cmd._method, cmd._args);
                // Marked sent only after the call returned without an exception.
                cu._state = BWCmdUnit.CmdState.sent;

                _waitForCmd.Set();
            }
            catch (BWCom1Exception x)
            {
                // A failure in GUI state mode turns that mode off for every later command and
                // returns false without a dialog, since no response arrives to set success again.
                if (BWSubsys.USE_GUI_STATE)
                {
                    BWSubsys.USE_GUI_STATE = false;
                    BWLog.error("execStateCmd fault (" + cmd._method + ") -> fallback to execCmd mode", x);
                    success = false;
                }
                else
                {
                    BWLog.error("execCmd fault (" + cmd._method + ")", x);
                    success = handleCmdException(x);
                }
            }

            cu.endCall();

            propagateComBusy(false);

            // decode stores the compression ratio in the unit; a non-empty response is dispatched
            // under the same DISPATCH_LOCK the bundle path and the comet callback use, so
            // responses are applied one at a time.
            s = decode(res, cu);
            if (!string.IsNullOrEmpty(s))
            {
                // Wenn 2 Threads vollständige Sessions liefern und der 2. nicht vor dem ersten terminiert, dann
                // müßte eine Sperre her.
                lock (BWXmlDataDispatcher.DISPATCH_LOCK)
                {
                    Dispatcher.dispatchResponse(s, cu);
                }
                success = true;
            }
            else
            {
                s = string.Empty;
            }
            BWLog.endCULog(cu, s);
            // The pending request is released only after its response has been dispatched, so the
            // transaction stays pending until the UI has the new data.
            requestReturned(cu);
            // The robot sees the response once input is free again, so a playback's next click passes.
            BWLog.endRobotCmdLog(cu.Id, s);

            return success;
        }

        /// <summary>
        /// Sends several queued commands as one bundle call. Unlike processCmd, it does not check
        /// whether a command waits for dispatched data. Its returns follow processCmd's: false
        /// without connectivity, true without a session, otherwise whether a response arrived or
        /// the error handling result.
        /// </summary>
        public bool processCmdBundle(ICollection<BWCmdEntry> cmds)
        {
            object res = null;
            string s = string.Empty;
            bool success = true;

            // -----------------------------------
            // ENSURE NETWORK CONNECTIVITY TO HOST
            if (!BWNetworkConnectivityMonitor.Default.ensureConnectivity(this))
                return false;
            // ------------------------------------

            if (_sid < 0)
                return true;

            List<CmdStruct> cBundle = new List<CmdStruct>();
            int pTimeout = -1;
            object sender = null;
            bool hasUser = false;

            foreach (BWCmdEntry cmd in cmds)
            {
                CmdStruct cs = default(CmdStruct);
                cs.Method = cmd.Method;
                cs.Args = cmd._args;
                cBundle.Add(cs);
                // The bundle timeout is the smallest non-negative entry timeout, -1 when none has
                // one; timeouts -1, 5000 and 3000 give 3000.
                if (cmd._timeout > -1 && (pTimeout == -1 || cmd._timeout < pTimeout))
                    pTimeout = cmd._timeout;
                // The last entry with a sender decides the sender used for the GUI state tag.
                if (cmd._sender != null)
                    sender = cmd._sender;
                if (cmd.Mode == BWCmdEntry.CmdMode.User)
                    hasUser = true;
            }

            propagateComBusy(true);

            // A named "BUNDLE[n]" entry stands for the whole bundle; being user mode when any
            // entry is, it starts a transaction just like a single user command.
            BWCmdEntry cmdDummy = hasUser ?
                BWCmdEntry.createUserCmd(this, string.Format("BUNDLE[{0}]", cmds.Count)) :
                BWCmdEntry.createCmd(this, string.Format("BUNDLE[{0}]", cmds.Count));
            BWCmdUnit cu = new BWCmdUnit(cmdDummy, Guid.NewGuid());
            cu._subEntries = cmds;

            addPendingRequest(cu);

            foreach (BWCmdEntry cmd in cmds)
                BWLog.beginRobotCmdLog(cu.Id, cmd);
            BWLog.beginCULog(cu);
            cu.beginCall();
            try
            {
                // Marked sent before the call, so a failing call still leaves the unit sent.
                cu._state = BWCmdUnit.CmdState.sent;
                if (BWSubsys.USE_GUI_STATE)
                    res = _client.execStateCmdBundle(cu.Id, pTimeout, _sid, createGuiStateTag(sender), cBundle.ToArray());
                else
                    res = _client.execCmdBundle(cu.Id, pTimeout, _sid, cBundle.ToArray());
                _waitForCmd.Set();
            }
            catch (BWCom1Exception x)
            {
                if (BWSubsys.USE_GUI_STATE)
                {
                    BWSubsys.USE_GUI_STATE = false;
                    BWLog.error("execStateCmdBundle fault -> fallback to execCmdBundle mode", x);
                    success = false;
                }
                else
                {
                    BWLog.error("execCmdBundle fault", x);
                    success = handleCmdException(x);
                }
            }
            propagateComBusy(false);
            cu.endCall();
            s = decode(res, cu);
            if (!string.IsNullOrEmpty(s))
            {
                lock (BWXmlDataDispatcher.DISPATCH_LOCK)
                {
                    Dispatcher.dispatchResponse(s, cu);
                }
                success = true;
            }
            else
            {
                s = string.Empty;
            }
            BWLog.endCULog(cu, s);
            requestReturned(cu);
            BWLog.endRobotCmdLog(cu.Id, s);

            return success;
        }

        /// <summary>
        /// Opens a channel only if none exists and returns whether it did; the channel gets three
        /// callbacks: an empty one, a response handler and a close handler.
        /// </summary>
        public bool openCometChannel(string uri, BWChannelType ct, BWCompression.Mode cm, int timeout)
        {
            if (_cometChannel == null)
            {
                _cometChannel = BWChannelFactory.create(DataLoader.resolveUri(uri), this, ct, cm, timeout,
                    delegate ()
                    {
                    },
                    delegate (string res, int ratio, int responseTime)
                    {
                        // The comet stream keeps no unit of its own, and a dropped channel is no
                        // longer held here: such a push gets a unit of its own.
                        IBWChannel ch = _cometChannel;
                        BWCmdUnit cu = (ch != null ? ch.getCurrentUnit() : null) ?? new BWCmdUnit(BWCmdEntry.createCmd(this, BWLog.MTH_COMET), Guid.NewGuid());
                        BWLog.beginCULog(cu);
                        // The channel's response time goes to beginCall, so the unit logs the
                        // channel's timing instead of a call made here.
                        cu.beginCall(responseTime);
                        cu._ratio = ratio;
                        cu.endCall();
                        lock (BWXmlDataDispatcher.DISPATCH_LOCK)
                        {
                            Dispatcher.dispatchResponse(res, cu);
                        }
                        BWLog.endCULog(cu, res);
                    },
                    delegate (int closeReason)
                    {
                        // For a kicked or logically closed channel, the reference is kept and the
                        // calling thread blocks until the next command has been sent or the
                        // timeout passes. Any other reason drops the reference, so IsComActive
                        // returns to the busy bits and cycles stop being tracked.
                        switch (closeReason)
                        {
                            case (int)BWWebChannelShutdownReason.KickedBeforeTimeout:
                            case (int)BWWebChannelShutdownReason.LogicalClose:
                                // Reset first so that only a send made after this point releases
                                // the wait.
                                _waitForCmd.Reset();
                                _waitForCmd.WaitOne(timeout);
                                return;
                        }
                        _cometChannel = null;
                    });
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Cancels and forgets the channel; returns false when none was open.
        /// </summary>
        public bool closeCometChannel()
        {
            if (_cometChannel != null)
            {
                _cometChannel.cancel();
                _cometChannel = null;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// These wrappers pass this session's id to the client and return its result unchanged.
        /// </summary>
        public InstanceList getRunningProcesses()
        {
            return _client.getRunningProcesses(_sid);
        }

        public ClassList getAvailableProcesses(string searchPattern)
        {
            return _client.getAvailableProcesses(_sid, searchPattern);
        }

        public InstanceInfo getProcessInstanceInfo(int prcHandle)
        {
            return _client.getProcessInstanceInfo(_sid, prcHandle);
        }

        public ClassInfo getProcessClassInfo(string prcID)
        {
            return _client.getProcessClassInfo(_sid, prcID);
        }

        public string getDOM(int prcHandle, string path, int timeout)
        {
            // The timeout is set on the shared client, so it stays in force for later calls too.
            _client.setTimeout(timeout);
            return BWSession.decode(_client.getDOM(_sid, prcHandle, path));
        }

        public bool isCloseable()
        {
            return _client.isCloseable(_sid);
        }

        /// <summary>
        /// Tries to start the process in a slave session for hostUri; failing that, it runs a local
        /// startProcess event. It returns 0 in both cases, not a process handle.
        /// </summary>
        public int startProcess(string prcID, string hostUri)
        {
            if (!EventProcessor.spawnSlaveSession(this, hostUri, "startProcess", prcID))
                EventProcessor.process(null, EventType.xmlrpc, string.Empty, -1, true, "startProcess", prcID);
            return 0;
        }

        public int startProcess(string prcID)
        {
            // A non-negative handle means success and is followed by an initProcess command for
            // it; a negative value is returned as is.
            int prcHandle = _client.startProcess(_sid, prcID);
            if (prcHandle > -1)
            {
                BWCmdQueue.post(this, BWCmdEntry.createCmd(null, "initProcess", prcHandle));
            }
            return prcHandle;
        }

        public DataStruct getProcessData(int pid, int dataFormat, string subtype, string id)
        {
            return _client.getProcessData(_sid, pid, dataFormat, subtype, id);
        }

        public int setProcessData(int pid, byte[] data, int dataFormat)
        {
            return _client.setProcessData(_sid, pid, data, dataFormat);
        }

        public ResourceStruct getResource(string relUrl)
        {
            return _client.getResource(_sid, relUrl);
        }

        /// <summary>
        /// An empty URI gives the default image. A session's data loader is asked first, and its
        /// result counts only if it is a different object from defImg. Then the URI is tried as a
        /// file path, and any failure there gives the default.
        /// </summary>
        public static Image getImage(BWSession s, string uri, Image defImg)
        {
            if (string.IsNullOrEmpty(uri))
                return defImg;
            {
                if (s != null)
                {
                    Image img = s.DataLoader.getImage(uri, defImg, s);
                    if (img != defImg)
                        return img;
                }
                try
                {
                    return Image.FromFile(uri);
                }
                catch (Exception)
                {
                }
            }
            return defImg;
        }

        public bool setActive()
        {
            return _controller.selectSession(this);
        }

        /// <summary>
        /// At External level the process busy bit follows state. OnPrcBusy is raised only for the
        /// first process with a matching handle; an unknown pid raises nothing.
        /// </summary>
        internal void setProcBusy(int pid, bool state, TabBusyLevel level)
        {
            if (level == TabBusyLevel.External)
                _busyState.Set(BUSY_STATE_PROCESS, state);
            foreach (BWPrcInfo pi in _procs)
            {
                if (pi.ProcessHandle == pid)
                {
                    if (OnPrcBusy != null)
                        OnPrcBusy(pi, state, level);
                    return;
                }
            }
        }

        /// <summary>
        /// Same bit rule as setProcBusy, but OnPrcBusy is raised for every process of the session.
        /// </summary>
        internal void setProcsBusy(bool state, TabBusyLevel level)
        {
            if (level == TabBusyLevel.External)
                _busyState.Set(BUSY_STATE_PROCESS, state);
            foreach (BWPrcInfo pi in _procs)
            {
                if (OnPrcBusy != null)
                    OnPrcBusy(pi, state, level);
            }
        }

        /// <summary>
        /// Each user command pushes the one-shot deadline 60 s ahead. If it expires while blocking
        /// requests remain, the whole pending list, non-blocking entries included, is cleared and
        /// the transaction ends with a warning. A user command that is never answered by t = 60 s
        /// is reset this way.
        /// </summary>
        internal void watchTransaction(BWCmdEntry e)
        {
            if (_transactionTimer == null)
            {
                _transactionTimer = new System.Threading.Timer(delegate (object state)
                {
                    int blReqs = this.getBlockingRequestCount();
                    if (blReqs > 0)
                    {
                        lock (_pendingRequests)
                        {
                            _pendingRequests.Clear();
                        }
                        setTransactionState(BWTransactionState.finished);
                        BWLog.warning("***Blocking requests reset by watchdog***");
                    }
                });
            }
            _transactionTimer.Change(60 * 1000, Timeout.Infinite);
        }

        /// <summary>
        /// Both transitions act only on a change of the transaction bit. pending remembers the
        /// current process, so the matching finished notification reaches that same process even if
        /// the current process has changed in between.
        /// </summary>
        internal void setTransactionState(BWTransactionState s)
        {
            switch (s)
            {
                case BWTransactionState.finished:
                    if (_busyState.Get(BUSY_STATE_TRANSACTION))
                    {
                        lock (_currentCmdLock)
                        {
                            _currentCmd = null;
                        }
                        _busyState.Set(BUSY_STATE_TRANSACTION, false);
                        if (OnPrcBusy != null)
                            OnPrcBusy(_prcPending, false, TabBusyLevel.CmdPending);
                        _prcPending = null;
                    }
                    break;

                case BWTransactionState.pending:
                    if (!_busyState.Get(BUSY_STATE_TRANSACTION))
                    {
                        _busyState.Set(BUSY_STATE_TRANSACTION, true);
                        _prcPending = this.CurrentProc;
                        if (OnPrcBusy != null)
                            OnPrcBusy(CurrentProc, true, TabBusyLevel.CmdPending);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only user-mode commands become the current command and start a pending transaction with
        /// its watchdog; returns whether it did.
        /// </summary>
        internal bool startTransaction(BWCmdEntry cmd)
        {
            if (cmd.Mode == BWCmdEntry.CmdMode.User)
            {
                lock (_currentCmdLock)
                {
                    _currentCmd = cmd;
                }
                setTransactionState(BWTransactionState.pending);
                watchTransaction(cmd);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// FindLast returns the most recently added process with that handle, or null.
        /// </summary>
        public BWPrcInfo getProcess(int pid)
        {
            return _procs.FindLast(p =>
            {
                return p.ProcessHandle == pid;
            });
        }

        /// <summary>
        /// Disposes the process, tells OnPrcFinished subscribers while it is still listed, then
        /// removes it; an unknown pid is ignored.
        /// </summary>
        internal void processFinished(int pid)
        {
            BWPrcInfo pi = this.getProcess(pid);
            if (pi != null)
            {
                pi.dispose();
                if (OnPrcFinished != null)
                    OnPrcFinished(pi);
                _procs.Remove(pi);
            }
        }

        /// <summary>
        /// These post queue commands and return 0 at once, before the server has answered.
        /// </summary>
        public int continueProcess(int pid)
        {
            BWCmdQueue.post(this, BWCmdEntry.createCmd(null, "continueProcess", BWCmdEntry.EntryMode.system, 0, pid));
            return 0;
        }

        public int showProcess(int pid)
        {
            BWCmdQueue.post(this, BWCmdEntry.createCmd(null, "selectProcess", BWCmdEntry.EntryMode.serialized, 0, pid));
            return 0;
        }

        public int killProcess(int pid, bool force)
        {
            return _client.killProcess(_sid, pid, force);
        }

        public int sendFileChunk(int prcHndl, string filHndl, string path, int offset, int bytesRead, string totalLength, bool ready, byte[] data)
        {
            return _client.sendFileChunk(_sid, prcHndl, filHndl, path, offset, bytesRead, totalLength, ready, data);
        }

        /// <summary>
        /// A null name is ignored. A null or empty value removes the key, so no empty strings are
        /// ever stored. Any other value inserts or overwrites.
        /// </summary>
        public void setResourceParam(string name, string value)
        {
            if (name != null)
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (_resourceParams != null)
                        _resourceParams.Remove(name);
                }
                else
                {
                    if (_resourceParams == null)
                        _resourceParams = new Dictionary<string, string>();
                    if (_resourceParams.ContainsKey(name))
                        _resourceParams[name] = value;
                    else
                        _resourceParams.Add(name, value);
                }
            }
        }

        /// <summary>
        /// Converts the stored string with the type's TypeConverter: "true" gives true for bool. A
        /// missing key, a type without a string converter, or text that fails conversion such as
        /// "yes" for bool gives def.
        /// </summary>
        public T getResourceParam<T>(string key, T def)
        {
            string s = getResourceParam(key, null);
            if (s == null)
                return def;
            try
            {
                System.ComponentModel.TypeConverter tc = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                if (tc.CanConvertFrom(typeof(string)))
                    return (T)tc.ConvertFrom(s);
            }
            catch (Exception) { }
            return def;
        }

        public string getResourceParam(string key, string def)
        {
            string s;
            if (_resourceParams != null && _resourceParams.TryGetValue(key, out s))
                return s;
            else
                return def;
        }

        /// <summary>
        /// Joins entries as "key=value&amp;key2=value2" in dictionary order without escaping; no
        /// params give an empty string.
        /// </summary>
        public string resourceParamsAsString()
        {
            if (_resourceParams == null)
                return string.Empty;
            else
            {
                StringBuilder p = new StringBuilder();
                string e;
                foreach (string k in _resourceParams.Keys)
                {
                    if (p.Length > 0)
                        p.Append('&');
                    if (_resourceParams.TryGetValue(k, out e))
                    {
                        p.Append(k).Append('=').Append(e);
                    }
                }
                return p.ToString();
            }
        }

        public int selectProcess(int pid)
        {
            // Posted as a user command, so it starts a transaction when sent.
            BWCmdQueue.post(this, BWCmdEntry.createUserCmd(null, "selectProcess", pid), true);
            return 0;
        }

        public void cancelProcess(int pid)
        {
            BWCmdQueue.post(this, BWCmdEntry.createUserCmd(null, "cancelProcess", pid), true);
        }

        // returns true if the message may pass while the session is busy
        private bool isWhiteMsg(Message m)
        {
            // The control is found by window handle, or else by child handle. A control tagged
            // with a BWCtrl, or one that is Blockable, decides for itself; any other window lets
            // the message pass.
            Control c = Control.FromHandle(m.HWnd);
            if (c == null)
                c = Control.FromChildHandle(m.HWnd);

            if (c != null)
            {
                if (c.Tag is BWCtrl)
                {
                    BWCtrl ctrl = (c.Tag as BWCtrl);
                    return ctrl.isMsgBusyGranted(m);
                }
                else if (c is Blockable)
                {
                    return (c as Blockable).isMsgBusyGranted(m, this);
                }
            }
            return true;
        }

        /// <summary>
        /// Filterung von input messages die die browser-comm abbrechen könnten
        /// </summary>
        /// <returns>false wenn dispatch nicht unterdrückt werden soll</returns>
        public bool filterMessage(Message m)
        {
            // Returns true to suppress a message, and only while the current command is blocking.
            // Mouse button presses are blocked unless whitelisted, with a beep if enabled, and
            // mouse moves are always blocked. With disableMouseFilters set, mouse messages pass.
            // Every message in the key range below is suppressed; a key press is let through only
            // when whitelisted.
            if (!_comBusyFilter)
                return false;
            lock (_currentCmdLock)
            {
                if (_currentCmd == null || !_currentCmd.IsBlocking)
                    return false;
            }
            bool disableMouseFilters = BWSysUtils.getGlobalValue<bool>("disableMouseFilters", false);
            // This range holds the mouse messages listed below; other messages from it that are
            // not listed pass.
            if (!disableMouseFilters && m.Msg >= 0x0200 && m.Msg <= 0x20a)
            {
                switch (m.Msg)
                {
                    case (int)NativeMethods.WindowMessages.WM_LBUTTONDOWN:
                    case (int)NativeMethods.WindowMessages.WM_LBUTTONDBLCLK:
                    case (int)NativeMethods.WindowMessages.WM_RBUTTONDOWN:
                    case (int)NativeMethods.WindowMessages.WM_RBUTTONDBLCLK:
                    case (int)NativeMethods.WindowMessages.WM_MBUTTONDOWN:
                    case (int)NativeMethods.WindowMessages.WM_MBUTTONDBLCLK:
                        if (isWhiteMsg(m))
                            return false;
                        if (_comBusyBeep)
                            BWSysUtils.beep();
                        return true;

                    case (int)NativeMethods.WindowMessages.WM_MOUSEMOVE:
                        return true;
                }
            }
            else if (m.Msg >= 0x100 && m.Msg <= 0x0108)
            {
                switch (m.Msg)
                {
                    case (int)NativeMethods.WindowMessages.WM_KEYDOWN:
                    // Key presses here are checked against the whitelist, and a rejected one beeps
                    // before being suppressed with the rest of the range.
                    case 0x104:
                        if (isWhiteMsg(m))
                            return false;
                        if (_comBusyBeep)
                            BWSysUtils.beep();
                        break;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Raises OnSessionFinished first, while processes and queue still exist, then clears
        /// processes, marks the session finalized, stops the queue and closes the channel. It does
        /// not log out of the server, and the state it sets is Finalized, not LoggedOut.
        /// </summary>
        public void finalize(int code)
        {
            if (this.OnSessionFinished != null)
                this.OnSessionFinished(code);

            _procs.Clear();
            _sState = SessionState.Finalized;
            closeCmdQueue();
            closeCometChannel();
        }

        /// <summary>
        /// force closes the comet channel first. Only the first call after login contacts the
        /// server, removing the error handler before it does, and returns its status. Later calls
        /// return -1.
        /// </summary>
        public int logout(bool force)
        {
            if (force)
                closeCometChannel();
            int st = -1;
            if (_sState != SessionState.LoggedOut)
            {
                _client.OnRpcError -= new BWXmlRpcClient.RpcErrorDelegate(handleComError);
                st = _client.logout(_sid, force);
                _sState = SessionState.LoggedOut;
            }
            return st;
        }

        private void closeCmdQueue()
        {
            if (_cmdQueue != null)
            {
                _cmdQueue.stop();
            }
        }

    }
}
