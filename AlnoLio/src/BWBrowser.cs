/*
 * Hosts a Windows Forms WebBrowser as a BWCtrl element. It loads page content either from XML or
 * base64 payloads (resetContent) or from URLs (navigate), and runs server-sent commands by finding
 * a public method named "cmd_" plus the command's name through reflection. Browser navigation
 * events become queued BWEvents, and URLs of frame-targeted navigations are kept in _excl so their
 * later Navigated and DocumentCompleted events are not reported. While SyncJS is on, cmd_setDOM
 * commands wait in _deferredCmds: nextDOM drains them one at a time, and performDeferredCmds
 * drains them all when SyncJS is switched off. After each DocumentCompleted, pending scroll and
 * focus values are applied and elements with an onvalidate attribute get handlers; document clicks
 * are parsed for a command string that is handed to BWMethod or left to the browser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace AlnoLio {
    /// <summary>
    /// Browser element that also serves as a BWCmdEntrySniffer: through watchCmdEntry it forces the
    /// mode of each entry passed to it.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class BWBrowser : BWCtrl, BWCmdEntrySniffer {
        /// <summary>
        /// Serialized as "usemenu". The setter only stores the flag; initElement copies it to the
        /// live control, so a change after initialization does not reach the browser.
        /// </summary>
        [Description("Use context menu")]
        [Category("Misc")]
        [XmlAttribute("usemenu", DataType = "boolean"), DefaultValue(false)]
        public bool UseCtxMenu {
            get { return _useCtxMenu; }
            set { _useCtxMenu = value; }
        }

        /// <summary>
        /// Becomes true the first time applyDocHandler attaches the click handler to a document,
        /// and nothing in this class sets it back to false.
        /// </summary>
        [XmlIgnore]
        public bool IsClickHandlerAssigned {
            get { return _isClickHandlerAssigned; }
        }

        /// <summary>
        /// Serialized as "syncjs". Turning it off schedules performDeferredCmds on the UI thread
        /// through BWSysUtils.uiOp, so commands queued while it was on still run. Turning it on
        /// only stores the flag, and later cmd_setDOM calls are queued. resetContent can set
        /// _syncJS directly from a page attribute, which skips this setter and schedules nothing.
        /// </summary>
        [XmlAttribute("syncjs", DataType = "boolean"), DefaultValue(false)]
        public bool SyncJS {
            get { return _syncJS; }
            set {
                _syncJS = value;
                if (!_syncJS) {
                    BWSysUtils.uiOp(_ctrl, new MethodInvoker(() => {
                        performDeferredCmds();
                    }), 1000);
                }
            }
        }

        /// <summary>
        /// The getter reads the live horizontal offset of the element named by _scrollid, or of the
        /// body when _scrollid is empty, and returns 0 when there is no browser, document or
        /// element. The setter first stores the value as pending in _scrollPosX and clears it only
        /// after it has applied it. If the document is not ready, web_DocumentCompleted applies it
        /// later. For example, setting 120 before a load leaves _scrollPosX at 120; at
        /// DocumentCompleted it is applied and reset to 0.
        /// </summary>
        [Description("ScrollPos-X")]
        [Category("Misc")]
        [XmlAttribute("scrollposx", DataType = "int"), DefaultValue(0)]
        public int ScrollPosX {
            get {
                if (_ctrl != null && _ctrl is WebBrowser) {
                    HtmlDocument doc = getCtrl().Document;
                    if (doc != null && doc.Body != null) {
                        HtmlElement se = String.IsNullOrEmpty(_scrollid) ? doc.Body : doc.GetElementById(_scrollid);
                        if (se != null)
                            return se.ScrollLeft;
                    }
                }
                return 0;
            }
            set {
                _scrollPosX = value;
                if (_ctrl != null) {
                    HtmlDocument doc = getCtrl().Document;
                    if (doc != null && doc.Body != null) {
                        HtmlElement se = String.IsNullOrEmpty(_scrollid) ? doc.Body : doc.GetElementById(_scrollid);
                        if (se != null) {
                            se.ScrollLeft = value;
                            _scrollPosX = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of ScrollPosX, with the same pending-value rule through _scrollPosY
        /// and web_DocumentCompleted.
        /// </summary>
        [Description("ScrollPos-Y")]
        [Category("Misc")]
        [XmlAttribute("scrollposy", DataType = "int"), DefaultValue(0)]
        public int ScrollPosY {
            get {
                if (_ctrl != null && _ctrl is WebBrowser) {
                    HtmlDocument doc = getCtrl().Document;
                    if (doc != null && doc.Body != null) {
                        HtmlElement se = String.IsNullOrEmpty(_scrollid) ? doc.Body : doc.GetElementById(_scrollid);
                        if (se != null)
                            return se.ScrollTop;
                    }
                }
                return 0;
            }
            set {
                _scrollPosY = value;
                if (_ctrl != null) {
                    HtmlDocument doc = getCtrl().Document;
                    if (doc != null && doc.Body != null) {
                        HtmlElement se = String.IsNullOrEmpty(_scrollid) ? doc.Body : doc.GetElementById(_scrollid);
                        if (se != null) {
                            se.ScrollTop = value;
                            _scrollPosY = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records whether useWaitCursor has disabled the parent control, so that dispose can
        /// enable it again.
        /// </summary>
        private bool _useWaitCursor = false;
        /// <summary>
        /// Static, so every browser instance writes file-based content to the same cache path in
        /// resetContent.
        /// </summary>
        private static String _contentCache = BWConfig.getBrowserCacheLocation();
        private static DeferredCmdInvoker _dci = new DeferredCmdInvoker(invokeDeferredCmd);
        /// <summary>
        /// The two handlers are created in preInitialize and attached to each new document by
        /// applyDocHandler.
        /// </summary>
        private HtmlElementEventHandler _clickHandler;
        private HtmlElementErrorEventHandler _errorHandler;
        /// <summary>
        /// The document that the handlers were last attached to. applyDocHandler compares against
        /// it to detect a new document, and the focus logic looks up ids in it.
        /// </summary>
        private HtmlDocument _currentDoc;
        /// <summary>
        /// Created only when BWSubsys.UseBToolTips is set. cmd_setDOM tells it about DOM changes,
        /// and dispose releases it.
        /// </summary>
        private BWBrowserTooltip _btt;
        /// <summary>
        /// The base element last injected by createBaseElement. Document_Click resolves
        /// "_sysbrowser" links against its href, so it stays null when the content already carried
        /// its own base.
        /// </summary>
        private XmlElement _hbase;
        private bool _isClickHandlerAssigned;

        /// <summary>
        /// Id of an element still waiting to receive focus. It is cleared once the element is found
        /// and focused, and retried at each DocumentCompleted until then.
        /// </summary>
        [XmlAttribute("ifocus")]
        public string _ifocus;
        /// <summary>
        /// Id of the element whose scroll offsets ScrollPosX/ScrollPosY use; empty or null means
        /// the document body.
        /// </summary>
        [XmlAttribute("scrollid")]
        public string _scrollid;

        /// <summary>
        /// Start URL, navigated in postInitialize and replaced by cmd_setSrc.
        /// </summary>
        [XmlAttribute]
        public string src = null;
        private bool _syncJS = false;
        /// <summary>
        /// True only while nextDOM runs a queued command, so that cmd_setDOM executes it instead of
        /// queuing it again.
        /// </summary>
        private bool _inNextDOM = false;
        private bool _useCtxMenu = false;

        /// <summary>
        /// Pending scroll offsets waiting for a loaded document; 0 means nothing is pending, and
        /// only positive values are reapplied in web_DocumentCompleted.
        /// </summary>
        protected int _scrollPosX = 0;
        protected int _scrollPosY = 0;

        private System.Windows.Forms.Timer _tooltipTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Flips on every PreviewKeyDown, so only every second event reaches the zoom keys.
        /// </summary>
        private bool _skip = false;

        /// <summary>
        /// setDOM command nodes in arrival order, waiting while SyncJS is on. resetContent empties
        /// it because the commands target the previous DOM.
        /// </summary>
        List<XmlNode> _deferredCmds = new List<XmlNode>();

        /// <summary>
        /// URLs of navigations aimed at a named frame, stored as key and value. They are added on
        /// Navigating, hide the matching Navigated event, and are removed on the DocumentCompleted
        /// for the same URL.
        /// </summary>
        Dictionary<Uri, Uri> _excl = new Dictionary<Uri, Uri>();

        public BWBrowser() {
        }

        public void Authenticate(IntPtr phwnd, ref string pszUsername, ref string pszPassword) {
            phwnd = IntPtr.Zero;
            pszUsername = "ProxyUserName";
            pszPassword = "ProxyPassword";
        }

        /// <summary>
        /// In desktop mode, BWSubsys.CatchScriptWindows chooses between ExtendedWebBrowser and
        /// BWWebBrowser. Every other mode gets a plain UserControl.
        /// </summary>
        public override Type getCtrlType(ClientMode mode) {
            switch (mode) {
                case ClientMode.desktop:
                    if (BWSubsys.CatchScriptWindows)
                        return typeof(ExtendedWebBrowser);
                    return typeof(BWWebBrowser);
            }
            return typeof(UserControl);
        }

        /// <summary>
        /// Hard cast of the hosted control: it throws InvalidCastException if _ctrl is another
        /// type, and a null _ctrl comes back as null.
        /// </summary>
        private BWWebBrowser getCtrl() {
            return (BWWebBrowser)_ctrl;
        }

        public override Control beginEdit(Control parent, Control ctrl, XmlNode content, string id, Point p) {
            UserControl uc = (UserControl)base.beginEdit(parent, ctrl, content, id, p);
            uc.BackColor = Color.White;
            uc.BorderStyle = BorderStyle.FixedSingle;
            return uc;
        }

        /// <summary>
        /// The context-menu flag is applied before the base initialization, and only when the
        /// control really is a WebBrowser.
        /// </summary>
        public override void initElement(Control c) {
            if (_ctrl is WebBrowser) {
                getCtrl().IsWebBrowserContextMenuEnabled = _useCtxMenu;
            }
            base.initElement(c);
        }

        /// <summary>
        /// The delegates are kept in fields so that applyDocHandler can detach and reattach the
        /// same instances on every new document.
        /// </summary>
        public override void preInitialize(CreateContext ctx, Control cc) {
            _clickHandler = new HtmlElementEventHandler(Document_Click);
            _errorHandler = new HtmlElementErrorEventHandler(Window_Error);
            base.preInitialize(ctx, cc);
        }

        public override void postInitialize(CreateContext ctx) {
            // wire up events
            WebBrowser wb = getCtrl();
            // The handlers are wired before navigate(src) below, so events from the first
            // navigation already reach them.
            wb.DocumentCompleted += web_DocumentCompleted;
            wb.Navigating += web_Navigating;
            wb.Navigated += web_Navigated;
            wb.ProgressChanged += BWBrowser_ProgressChanged;
            wb.PreviewKeyDown += Web_PreviewKeyDown;
            wb.AllowNavigation = true;

            // bind to Scriptaccess (ScriptObj)
            wb.ObjectForScripting = new ScriptObj(this);
            wb.ScriptErrorsSuppressed = false;
            base.postInitialize(ctx);
            BrowserRemotingProxy.applyTo(wb, false);
            if (src != null)
                navigate(src);
            // The tooltip helper is created last, when the browser already exists and may have
            // begun navigating.
            if (BWSubsys.UseBToolTips) _btt = new BWBrowserTooltip(wb);
        }

        /// <summary>
        /// Zoom keys: Shift with the keypad Add or Subtract key zooms the BWWebBrowser in or out.
        /// Because _skip flips each time, the first event is handled and the next only flips the
        /// flag back. For example, one key press that raises two PreviewKeyDown events zooms once.
        /// </summary>
        private void Web_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
            if (_skip) {
                _skip = !_skip;
                return;
            }
            _skip = !_skip;
            if (e.Shift) {
                switch (e.KeyCode) {
                    case Keys.Add: ((BWWebBrowser)_ctrl).ZoomIn(); break;
                    case Keys.Subtract: ((BWWebBrowser)_ctrl).ZoomOut(); break;
                }
            }            
        }

        /// <summary>
        /// Reattaches the click and error handlers when the loaded document has changed.
        /// </summary>
        private void web_Navigated(object sender, WebBrowserNavigatedEventArgs e) {
            applyDocHandler();
        }

        /// <summary>
        /// A URL whose fragment is exactly "#" is cancelled, which keeps the page in place for the
        /// href="#" that wireUpEventsFor sets on onvalidate anchors. StartsWith("http") matches
        /// both http and https, and those navigations set the busy state. web_DocumentCompleted and
        /// cmd_stop clear it again; Window_Error clears only the navigation busy indicator.
        /// </summary>
        private void web_Navigating(object sender, WebBrowserNavigatingEventArgs e) {
            if (e.Url.Fragment.Equals("#")) {
                e.Cancel = true;
            }
            else {
                applyDocHandler();
                if (e.Url.Scheme.StartsWith("http")) {
                    setBusyNav(true, e.Url.AbsolutePath + "...");
                    Session.setProcBusy(getPID(), true, TabBusyLevel.Internal);
                }
            }
        }

        /// <summary>
        /// readOnly disables the whole browser control; every other state is left to the base
        /// class.
        /// </summary>
        public override void onStateStyleChange(BWStateStyles.State sNew, BWStateStyles.State sOld) {
            if (sNew == BWStateStyles.State.readOnly)
                _ctrl.Enabled = false;
            else
                base.onStateStyleChange(sNew, sOld);
        }

        private void BWBrowser_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e) {
            if (e.CurrentProgress > 0 && e.MaximumProgress >= e.CurrentProgress) {
                long percent = (e.CurrentProgress * 100 / e.MaximumProgress);
            }
        }

        private void applyContextMenu() {
            WebBrowser wb = getCtrl();
            wb.IsWebBrowserContextMenuEnabled = false;
        }

        /// <summary>
        /// Disables the parent while b is true. A call with the current value returns early, and
        /// dispose enables the parent again if it was left disabled.
        /// </summary>
        public void useWaitCursor(bool b) {
            if (_useWaitCursor == b)
                return;
            _useWaitCursor = b;
            _ctrl.Parent.Enabled = (!b);
        }

        /// <summary>
        /// Has the same shape as invokeDeferredCmd and as the (node, child nodes) call made on cmd_
        /// methods.
        /// </summary>
        public delegate void DeferredCmdInvoker(object target, MethodInfo mi, XmlNode n);

        /// <summary>
        /// Calls a cmd_ method with the command node and its child nodes as the two parameters. Any
        /// exception is logged and not rethrown, including the one raised when GetMethod found no
        /// cmd_ method and mi is null. Because of that, callers can always remove the command
        /// afterwards.
        /// </summary>
        protected static void invokeDeferredCmd(object target, MethodInfo mi, XmlNode n) {
            try {
                mi.Invoke(target, new object[] { n, n.ChildNodes });
            } catch (Exception ie) {
                BWLog.error("Deferred command exec failed", ie);
            }
        }

        /// <summary>
        /// Runs the oldest queued command only. _inNextDOM is set around the call so cmd_setDOM
        /// executes it, and the entry is removed afterwards. With a queue of [A, B], one call runs
        /// A and leaves [B]. It returns false only when the control is gone, and true even when the
        /// queue was empty.
        /// </summary>
        internal bool nextDOM() {
            if (_ctrl == null || _ctrl.IsDisposed)
                return false;

            if ( _deferredCmds.Count > 0) {
                XmlNode n = _deferredCmds[0];
                String name = XMLUtils.getAttrVal(n, "name", null);
                MethodInfo mi = GetType().GetMethod("cmd_" + name);
                _inNextDOM = true;
                invokeDeferredCmd(this, mi, n);
                _inNextDOM = false;
                _deferredCmds.RemoveAt(0);
            }
            return true;
        }

        private void logDom(string msg) {
            
        }

        /// <summary>
        /// Runs every queued command in order and then empties the queue. It does not set
        /// _inNextDOM; it relies on SyncJS already being off, which is how the SyncJS setter calls
        /// it, so cmd_setDOM executes the commands instead of queuing them.
        /// </summary>
        private bool performDeferredCmds() {
            if (_ctrl == null || _ctrl.IsDisposed)
                return false;

            if (_deferredCmds.Count > 0) {
                logDom("Browser.performDeferredCmds: " + _deferredCmds.Count);
                foreach(XmlNode n in _deferredCmds) {
                    String name = XMLUtils.getAttrVal(n, "name", null);
                    MethodInfo mi = GetType().GetMethod("cmd_" + name);
                    invokeDeferredCmd(this, mi, n);
                }
                _deferredCmds.Clear();
            }
            return true;
        }

        /// <summary>
        /// Restores scroll offsets and focus from the "scrollposx", "scrollposy" and "ifocus"
        /// parameters. Empty values are skipped, and int.Parse throws FormatException on text that
        /// is not numeric. If the document or focus element is not there yet, _ifocus stays set and
        /// web_DocumentCompleted retries it. An empty ifocus value stores "" and stops here.
        /// </summary>
        public void cmd_applyExtState(XmlNode cmd, XmlNodeList cmdParams) {
            XmlNode x = XMLUtils.findNode(cmdParams, "scrollposx");
            XmlNode y = XMLUtils.findNode(cmdParams, "scrollposy");
            XmlNode ifocus = XMLUtils.findNode(cmdParams, "ifocus");
            if (x != null) {
                string sx = x.InnerText.Trim();
                if (!String.IsNullOrEmpty(sx))
                    ScrollPosX = int.Parse(sx);
            }
            if (y != null) {
                string sy = y.InnerText.Trim();
                if (!String.IsNullOrEmpty(sy))
                    ScrollPosY = int.Parse(sy);
            }
            if (ifocus != null) {
                _ifocus = ifocus.InnerText.Trim();
                if (String.IsNullOrEmpty(_ifocus))
                    return;
                if (_currentDoc != null) {
                    HtmlElement el = _currentDoc.GetElementById(_ifocus);
                    if (el != null) {
                        el.Focus();
                        _ifocus = null;
                    }
                }

            }
        }

        /// <summary>
        /// Does nothing without a control or a "src" parameter. Otherwise the new src is resolved
        /// and loaded by navigate, where a "#id" value only scrolls.
        /// </summary>
        public void cmd_setSrc(XmlNode cmd, XmlNodeList cmdParams) {
            XmlNode src = XMLUtils.findNode(cmdParams, "src");
            if (_ctrl != null && src != null) {
                this.src = src.InnerText;
                navigate(this.src);
            }
        }

        /// <summary>
        /// Sends the base64-decoded "payload" as a text/xml POST to the HTML-decoded "src" URL,
        /// reads the whole response and shows it as DocumentText. Text is decoded with
        /// BWConfig.getEncoding() unless the HTTP response gives a ContentEncoding value, which is
        /// then used as the encoding name. Any failure, including a missing src or payload
        /// parameter, ends in the empty catch and leaves the current document unchanged.
        /// </summary>
        public void cmd_post(XmlNode cmd, XmlNodeList cmdParams) {
            XmlNode src = XMLUtils.findNode(cmdParams, "src");
            XmlNode payload = XMLUtils.findNode(cmdParams, "payload");
            try {
                string url = BWHtmlUtils.HtmlDecode(src.InnerText);

                WebRequest request = WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "text/xml";
                // The payload node's InnerXml is taken as base64 text; ContentLength must match
                // the decoded byte count.
                byte[] bytes = Convert.FromBase64String(payload.InnerXml);
                request.ContentLength = bytes.Length;

                Encoding enc;
                using (var stream = request.GetRequestStream()) {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
                enc = BWConfig.getEncoding();
                using (var response = request.GetResponse()) {
                    using (var stream = response.GetResponseStream()) {
                        if (response is HttpWebResponse) {
                            string te = ((HttpWebResponse)response).ContentEncoding;
                            if (!String.IsNullOrEmpty(te))
                                enc = Encoding.GetEncoding(te);
                        }
                        // Copies the response in 4096-byte chunks into memory, so the full body is
                        // decoded in one GetString call.
                        var buffer = new byte[4096];
                        using (var ms = new MemoryStream()) {
                            int read = 0;
                            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
                                ms.Write(buffer, 0, read);
                            }
                            getCtrl().DocumentText = enc.GetString(ms.ToArray());
                        }
                    }
                }

            }
            catch (Exception ie) {
            }
        }

        /// <summary>
        /// Sets a value on the element named by "elemid" according to its tag name. Checkbox and
        /// radio inputs get the value as their checked attribute, and other inputs as their value
        /// attribute. Buttons and anchors get it as inner text. A select gets one new option per
        /// comma-separated item, added after the existing ones, so "a,b" adds options "a" and "b"
        /// and repeated calls add more. An element that is missing, or has any other tag, is left
        /// alone.
        /// </summary>
        public void cmd_setElementValue(XmlNode cmd, XmlNodeList cmdParams) {
            string id = XMLUtils.getNodeValue(XMLUtils.findNode(cmdParams, "elemid"));
            string val = XMLUtils.getNodeValue(XMLUtils.findNode(cmdParams, "value"));
            HtmlElement el = getCtrl().Document.GetElementById(id);
            if (el != null) {
                // switch by type
                switch (el.TagName.ToLower()) {
                    case "input":
                        string itype = el.GetAttribute("type").ToLower();
                        if (itype == "checkbox" || itype == "radio")
                            el.SetAttribute("checked", val);
                        else
                            el.SetAttribute("value", val);
                        break;
                    case "button":
                    case "a":
                        el.InnerText = val;
                        break;
                    case "select":
                        string[] options = val.Split(',');
                        foreach (string op in options) {
                            HtmlElement option = el.Document.CreateElement("option");
                            option.InnerText = op;
                            el.AppendChild(option);
                        }
                        break;
                    case "checkbox":
                    case "choice":
                        el.SetAttribute("checked", val);
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the element's state class. The substrings "required", "erroneous" and
        /// "disabled" are removed from className, the result goes through normalizeXMLText, and the
        /// new state is appended after a space. For example, "field required" becomes "field "
        /// before normalization, and then " erroneous" is added for state "erroneous".
        /// </summary>
        public void cmd_setElementState(XmlNode cmd, XmlNodeList cmdParams) {
            string id = XMLUtils.getNodeValue(XMLUtils.findNode(cmdParams, "elemid"));
            string state = XMLUtils.getNodeValue(XMLUtils.findNode(cmdParams, "state"));
            HtmlElement el = getCtrl().Document.GetElementById(id);
            if (el != null) {
                string cl = el.GetAttribute("className");
                cl = cl.Replace("required", "").Replace("erroneous", "").Replace("disabled", "");
                el.SetAttribute("className", XMLUtils.normalizeXMLText(cl) + " " + state);
            }
        }

        /// <summary>
        /// When it executes, it reads options from the JSON in "jopts". If that fails, including
        /// when jopts is missing, it falls back to "success" and "error" child nodes. Non-empty
        /// markup goes to the page's success function with the markup and the raw options text, and
        /// the tooltip helper is refreshed. Without a success function, the markup replaces the
        /// innerHTML of the element named in "root", or of the body. Empty markup calls the error
        /// function with -1. Failures in this second step are logged.
        /// </summary>
        public void cmd_setDOM(XmlNode cmd, XmlNodeList cmdParams) {
            logDom("setDOM entered, id: " + _id + " synced: " + _syncJS);
            // In synchronised mode the command is only queued and waits for nextDOM or
            // performDeferredCmds; run by nextDOM, it is not queued again.
            if (_syncJS && !_inNextDOM) {
                _deferredCmds.Add(cmd);
            } else {
                XmlNode dom = XMLUtils.findNode(cmdParams, "dom");
                XmlNode jopts = XMLUtils.findNode(cmdParams, "jopts");
                XmlNode frag = XMLUtils.findNode(cmdParams, "frag");

                BWCJsonOptions opts;
                try {
                    opts = (BWCJsonOptions)JsonConvert.DeserializeObject(jopts.InnerText.Trim(), typeof(BWCJsonOptions));
                }
                catch (Exception ie) {
                    // fallback on xml
                    opts = new BWCJsonOptions();
                    opts.success = XMLUtils.getNodeValue(XMLUtils.findNode(cmdParams, "success"));
                    opts.error = XMLUtils.getNodeValue(XMLUtils.findNode(cmdParams, "error"));
                }

                try {
                    HtmlDocument doc = getCtrl().Document;
                    string markup = dom.InnerText.Trim();
                    string optsText = jopts != null ? jopts.InnerText.Trim() : "";
                    if (!String.IsNullOrEmpty(markup)) {
                        if (opts.success != null) {
                            object res = doc.InvokeScript(opts.success, new object[] { markup, optsText });
                            logDom("setDOM successCall returned: " + res);
                            if (_btt != null)
                                _btt.handleDocChanged();
                        }
                        else {
                            XmlNode n = XMLUtils.findNode(cmdParams, "root");
                            HtmlElement el = n != null ? doc.GetElementById(n.InnerText.Trim()) : doc.Body;
                            el.InnerHtml = markup;
                        }
                    }
                    else if (opts.error != null) {
                        object res = doc.InvokeScript(opts.error, new object[] { -1, optsText });
                        logDom("setDOM errorCall returned: " + res);
                    }
                }
                catch (Exception ie) {
                    BWLog.error("Browser.setDOM()", ie);
                }
            }
         
        }

        /// <summary>
        /// Without back history, the text of the command's "fallback" child is parsed as a BWMethod
        /// and posted to the session's command queue as a user command. Without a fallback, nothing
        /// happens.
        /// </summary>
        public void cmd_back(XmlNode cmd, XmlNodeList cmdParams) {
            WebBrowser wb = getCtrl();
            if (wb.CanGoBack)
                wb.GoBack();
            else {
                XmlNode fb = XMLUtils.selectNode(cmd, "fallback");
                if (fb != null) {
                    BWMethod fbm = BWMethod.parse(fb.InnerText.Trim(), this, _ctrl);
                    BWCmdQueue.post(Session, BWCmdEntry.createUserCmd(this, fbm));
                }
            }
        }

        /// <summary>
        /// The print commands open the matching WebBrowser dialogs; Print itself prints with the
        /// current settings and shows no dialog.
        /// </summary>
        public void cmd_printDefault(XmlNode cmd, XmlNodeList cmdParams) {
            getCtrl().Print();
        }

        public void cmd_print(XmlNode cmd, XmlNodeList cmdParams) {
            getCtrl().ShowPrintDialog();
        }

        public void cmd_printPreview(XmlNode cmd, XmlNodeList cmdParams) {
            getCtrl().ShowPrintPreviewDialog();
        }

        public void cmd_pageSetup(XmlNode cmd, XmlNodeList cmdParams) {
            getCtrl().ShowPageSetupDialog();
        }

        public void cmd_properties(XmlNode cmd, XmlNodeList cmdParams) {
            getCtrl().ShowPropertiesDialog();
        }

        /// <summary>
        /// Mirror of cmd_back, using forward history and the same "fallback" rule.
        /// </summary>
        public void cmd_forward(XmlNode cmd, XmlNodeList cmdParams) {
            WebBrowser wb = getCtrl();
            if (wb.CanGoForward)
                wb.GoForward();
            else {
                XmlNode fb = XMLUtils.selectNode(cmd, "fallback");
                if (fb != null) {
                    BWMethod fbm = BWMethod.parse(fb.InnerText.Trim(), this, _ctrl);
                    BWCmdQueue.post(Session, BWCmdEntry.createUserCmd(this, fbm));
                }
            }
        }

        public void cmd_home(XmlNode cmd, XmlNodeList cmdParams) {
            getCtrl().GoHome();
        }

        /// <summary>
        /// navigate(null) loads about:blank, which filterProtocolEvent keeps out of the reported
        /// events.
        /// </summary>
        public void cmd_blank(XmlNode cmd, XmlNodeList cmdParams) {
            navigate(null);
        }

        /// <summary>
        /// Stops loading and clears both busy states that web_Navigating set, because a stopped
        /// page may never reach DocumentCompleted.
        /// </summary>
        public void cmd_stop(XmlNode cmd, XmlNodeList cmdParams) {
            getCtrl().Stop();
            setBusyNav(false, null);
            Session.setProcBusy(getPID(), false, TabBusyLevel.Internal);
        }

        /// <summary>
        /// Every entry passed here is set to serialized mode and marked as not respawnable.
        /// </summary>
        public void watchCmdEntry(BWCmdEntry e) {
            e._mode = BWCmdEntry.EntryMode.serialized;
            e._isRespawnable = false;
        }

        /// <summary>
        /// Names are parsed from BWEvent.Name; an unknown name parses to none and is left to the
        /// base class.
        /// </summary>
        internal enum EventsSpec { none, cangobackchanged, navigating, navigated, documentcompleted, titlechanged };

        /// <summary>
        /// Adds the five browser events on top of the base set, each linked to a WebBrowser event
        /// name and delivered queued.
        /// </summary>
        public override void initEvents() {
            base.initEvents();
            supportedEvents.Add(new BWEvent(EventsSpec.cangobackchanged, "CanGoBackChanged", EventSync.queued));
            supportedEvents.Add(new BWEvent(EventsSpec.navigating, "Navigating", EventSync.queued));
            supportedEvents.Add(new BWEvent(EventsSpec.navigated, "Navigated", EventSync.queued));
            supportedEvents.Add(new BWEvent(EventsSpec.documentcompleted, "DocumentCompleted", EventSync.queued));
            supportedEvents.Add(new BWEvent(EventsSpec.titlechanged, "DocumentTitleChanged", EventSync.queued));
        }

        /// <summary>
        /// about: and javascript: URLs never produce events, so loads of about:blank from
        /// navigate(null) or DocumentText stay silent.
        /// </summary>
        static bool filterProtocolEvent(Uri u) {
            string s = u.Scheme.ToLower();
            if (s.Equals("about"))
                return true;
            if (s.Equals("javascript"))
                return true;
            return false;
        }

        /// <summary>
        /// The base class runs first. For a recognised browser event, the result of addHandler is
        /// returned instead of the base result.
        /// </summary>
        public override bool initEvent(BWEvent evt) {
            bool handled = base.initEvent(evt);
            switch (BWSysUtils.parseEnum(evt.Name, EventsSpec.none)) {
                case EventsSpec.cangobackchanged:
                    return evt.addHandler(this, evt._sysName, new EventHandler((object o, EventArgs e) => {
                        processEvent(evt, null);
                    }));
                case EventsSpec.navigating:
                    return evt.addHandler(this, evt._sysName, new WebBrowserNavigatingEventHandler((object o, WebBrowserNavigatingEventArgs e) => {
                        if ( filterProtocolEvent(e.Url))
                            return;
                        // Navigations aimed at a named frame are recorded, not reported.
                        // A Url that is already pending keeps a single entry.
                        if (!String.IsNullOrEmpty(e.TargetFrameName)) {
                            _excl[e.Url] = e.Url;
                        } else {
                            processEvent(evt, e.Url);
                        }
                    }));
                // A navigation to a URL held in _excl is not reported. The entry stays in place
                // until DocumentCompleted removes it.
                case EventsSpec.navigated:
                    return evt.addHandler(this, evt._sysName, new WebBrowserNavigatedEventHandler((object o, WebBrowserNavigatedEventArgs e) => {
                        if (filterProtocolEvent(e.Url))
                            return;
                        if (_excl.ContainsKey(e.Url))
                            return;
                        processEvent(evt, e.Url);
                    }));
                // A completed frame load removes its _excl entry and reports nothing, so a frame
                // navigation reaches processEvent at no stage. Any other completion is reported
                // without a URL.
                case EventsSpec.documentcompleted:
                    return evt.addHandler(this, evt._sysName, new WebBrowserDocumentCompletedEventHandler((object o, WebBrowserDocumentCompletedEventArgs e) => {
                        if (filterProtocolEvent(e.Url))
                            return;
                        if (_excl.ContainsKey(e.Url)) {
                            _excl.Remove(e.Url);
                        }
                        else
                            processEvent(evt, null);
                    }));
                case EventsSpec.titlechanged:
                    return evt.addHandler(this, evt._sysName, new EventHandler((object o, EventArgs e) => {
                        processEvent(evt, null);
                    }));
            }
            return handled;
        }

        public override ArrayList getEventParams(BWCtrl ctrl, BWEvent evt, Object arg, ArrayList args) {
            WebBrowser wb = getCtrl();
            resolveEventParam(args, "@cangoback", wb.CanGoBack);
            resolveEventParam(args, "@scrollposx", ScrollPosX);
            resolveEventParam(args, "@scrollposy", ScrollPosY);
            resolveCondEventParam(args, "@ifocus", delegate () {
                try {
                    return _currentDoc.ActiveElement.Id; 
                }
                catch ( Exception ie ) {
                    return null;
                }
            });
            if (wb.Document != null) {
                resolveEventParam(args, "@title", wb.Document.Title);
            }
            if (arg is Uri)
                resolveEventParam(args, "@url", (arg as Uri).AbsoluteUri);
            return base.getEventParams(ctrl, evt, arg, args);
        }

        /// <summary>
        /// Marks the process busy before loading. web_DocumentCompleted clears it once the browser
        /// reports Complete.
        /// </summary>
        public override void setRawContent(XmlNode nCont) {
            Session.setProcBusy(getPID(), true, TabBusyLevel.Internal);
            resetContent((XmlElement)nCont);
        }

        /// <summary>
        /// Extra request headers passed to every Navigate call; an empty string adds none.
        /// </summary>
        private string addHdrDef() {
            return String.Empty;
        }

        private void navigate(string uri) {
            try {
                if (uri == null)
                    getCtrl().Navigate("about:blank", "", null, addHdrDef());
                else {
                    if (uri.StartsWith("#")) {
                        HtmlElement he = getCtrl().Document.GetElementById(uri.Substring(1));
                        if (he != null)
                            he.ScrollIntoView(true);
                    } else {
                        Uri u = new Uri(Session.DataLoader.getBaseUri(), uri);
                        getCtrl().Navigate(u.AbsoluteUri, "", null, addHdrDef());
                    }
                }
            } catch ( Exception ie ) {
                string s = ie.ToString();
            }
        }

        /// <summary>
        /// Loads a new page from XML. Null or empty data is ignored. The deferred setDOM queue is
        /// dropped first because those commands target the old DOM. Plain XML content may carry a
        /// doctype name and a syncjs flag on its html element and gets a base element injected when
        /// its head has none. Base64 content is decoded to text and gets the same base injection by
        /// string search.
        /// </summary>
        private void resetContent(XmlElement data) {
            if (data == null || String.IsNullOrEmpty(data.InnerXml))
                return;
            WebBrowser wb = (WebBrowser)_ctrl;
            string doctype = String.Empty;
            string content = String.Empty;
            bool useFile = false;
            
            logDom("Browser.resetContent id: " + _id);
            if (_deferredCmds.Count > 0) {
                logDom("Browser.resetContent, dump deferredCmds: " + _deferredCmds.Count);
                _deferredCmds.Clear();
            }
            // The encoding attribute is compared without regard to case, so "Base64" also selects
            // the decoding branch.
            bool b64 = BWSysUtils.equalsIgnoreCase(XMLUtils.getAttrVal(data, "encoding", String.Empty), "base64");
            if (!b64) {
                XmlNodeList nl = data.GetElementsByTagName("html");
                // Doctype and syncjs are read only when exactly one html element exists. An
                // unrecognised doctype name leaves doctype empty.
                if (nl.Count == 1) {
                    XmlNode n = nl[0];
                    string s = XMLUtils.getAttrVal(n, "doctype", null);
                    if (s != null) {
                        if (BWSysUtils.equalsIgnoreCase(s, "strict"))
                            doctype = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Strict//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-strict.dtd\">";
                        else if (BWSysUtils.equalsIgnoreCase(s, "transitional"))
                            doctype = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">";
                        else if (BWSysUtils.equalsIgnoreCase(s, "frameset"))
                            doctype = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Frameset//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-frameset.dtd\">";
                    }
                    if (n.Attributes != null) {
                        // Assigns the field directly, so the SyncJS setter does not run and no
                        // queued commands are drained. bool.Parse accepts only "true" or "false"
                        // in any casing and throws on anything else, and this part of the method
                        // has no catch.
                        XmlAttribute a = n.Attributes["syncjs"];
                        if (a != null) {
                            _syncJS = bool.Parse(a.Value);
                            string ttl = String.Empty;
                            nl = data.GetElementsByTagName("title");
                            if (nl.Count == 1) {
                                XmlElement el = (XmlElement)nl[0];
                                ttl = el.InnerText;
                            }

                            logDom("Browser.resetContent, set syncjs by attribute: " + _syncJS + ", title: " + ttl);
                        }
                    }
                }
                // The base element is prepended to the head only when the head has none, so an
                // explicit base in the content always wins. createBaseElement reports through
                // useFile whether the page must be loaded from the cache file.
                nl = data.GetElementsByTagName("head");
                if (nl.Count == 1) {
                    XmlElement el = (XmlElement)nl[0];
                    nl = el.GetElementsByTagName("base");
                    if (nl.Count == 0) {
                        _hbase = createBaseElement(data, out useFile);
                        el.PrependChild(_hbase);
                    }
                }
                // InnerXml is the serialized markup of the data element's children, with the
                // injected base included.
                content = data.InnerXml;
            } else {
                // Bytes are decoded with the "targetencoding" attribute when present, otherwise
                // with BWConfig.getEncoding().
                byte[] bytes = Convert.FromBase64String(data.InnerXml);
                string targetEnc = XMLUtils.getAttrVal(data, "targetencoding", String.Empty);
                if (String.IsNullOrEmpty(targetEnc)) {
                    content = BWConfig.getEncoding().GetString(bytes);
                }
                else {
                    content = Encoding.GetEncoding(targetEnc).GetString(bytes);
                }
                BWLog.dbg("targetencoding:" + targetEnc);
                BWLog.dbg("content: " + content);
                // insert base if not present
                int hnode = content.IndexOf("<head");
                if (hnode > 1) {
                    int gt = content.IndexOf(">", hnode + 5);
                    int he = content.IndexOf("</head>", gt);
                    if (he == -1)
                        he = content.Length;
                    int bn = content.IndexOf("<base", hnode + 5, he - hnode - 5);
                    if (bn == -1) {
                        _hbase = createBaseElement(data, out useFile);
                        content = content.Substring(0, gt + 1) + _hbase.OuterXml + content.Substring(gt + 1);
                    }
                }
            }

            // File-based bases write doctype and content to the shared cache file with
            // BWConfig.getEncoding() and navigate to that file. Otherwise the text is assigned to
            // DocumentText.
            try {
                if (useFile) {
                    File.WriteAllText(_contentCache, doctype + content, BWConfig.getEncoding());
                    wb.Navigate(_contentCache);
                }
                else {
                    wb.DocumentText = doctype + content;
                }
            }
            catch (Exception ie) {
                BWLog.error("BWBrowser content error:", ie);
            }
        }

        /// <summary>
        /// Returns true only for a single head holding a single base; its href becomes the URI, and
        /// a missing href throws. In every other case the DataLoader base URI is returned, nHead is
        /// null, and the result is false.
        /// </summary>
        private bool getDocBaseUri(XmlElement data, out Uri uri, out XmlElement nHead) {
            XmlNodeList nl = data.GetElementsByTagName("head");
            if (nl.Count == 1) {
                nHead = (XmlElement)nl[0];
                nl = nHead.GetElementsByTagName("base");
                if (nl.Count == 1) {
                    uri = new Uri(((XmlElement)nl[0]).Attributes["href"].Value);
                    return true;
                }
            }
            uri = Session.DataLoader.getBaseUri();
            nHead = null;
            return false;
        }

        /// <summary>
        /// Inlines external scripts, but only when the content has an explicit base. The script
        /// nodes are first copied into a list because GetElementsByTagName is live and would change
        /// while nodes are replaced. Each src is appended to the base as a string. Only file URIs
        /// that point to an existing file are replaced, by a head script holding the file's text.
        /// </summary>
        private void enforceScripts(XmlElement data) {
            XmlElement nHead = null;
            Uri baseUri;
            if (getDocBaseUri(data, out baseUri, out nHead)) {
                List<XmlNode> l = new List<XmlNode>();
                foreach (XmlNode n in data.GetElementsByTagName("script"))
                    l.Add(n);
                foreach (XmlNode n in l) {
                    XmlElement ne = (XmlElement)n;
                    XmlAttribute attr = ne.Attributes["src"];
                    if (attr != null) {
                        Uri u = new Uri(baseUri + attr.Value);
                        if (u.Scheme.Equals("file")) {
                            if (File.Exists(u.AbsolutePath)) {
                                XmlElement loc = data.OwnerDocument.CreateElement("script");
                                loc.InnerXml = File.ReadAllText(u.AbsolutePath);
                                nHead.ReplaceChild(loc, ne);
                            }
                        }
                    }
                }
            }
        }

        private XmlElement createBaseElement(XmlElement data, out bool needsCache) {
            string relBase = XMLUtils.getAttrVal(data, "relbase", null);
            string pbase = XMLUtils.getAttrVal(data, "base", null);
            XmlElement nBase = data.OwnerDocument.CreateElement("base");
            string basePath = pbase != null ? pbase : Session.DataLoader.getBaseUri().ToString();
            if (!String.IsNullOrEmpty(relBase)) {
                if (!basePath.EndsWith("/") && !relBase.StartsWith("/"))
                    basePath += "/";
                basePath += relBase;
            }
            if (!basePath.EndsWith("/"))
                basePath += "/";
            needsCache = basePath.StartsWith("file:");
            nBase.SetAttribute("href", basePath);
            nBase.AppendChild(data.OwnerDocument.CreateComment(" M "));
            return nBase;
        }

        /// <summary>
        /// Runs on both Navigating and Navigated. A new document replaces _currentDoc and has the
        /// click and window-error handlers detached and then attached, so a document seen again
        /// never holds them twice. If the comparison throws, a warning is logged and the document
        /// is treated as new.
        /// </summary>
        private void applyDocHandler() {
            HtmlDocument d = getCtrl().Document;
            bool isNewDoc = true;
            try {
                if (d == _currentDoc)
                    isNewDoc = false;
            }
            catch ( Exception ie) {
                BWLog.warning("Browser applyDocHandler", ie);
            }

            if (isNewDoc) {
                _currentDoc = d;
                if (d != null) {
                    d.Click -= _clickHandler;
                    d.Click += _clickHandler;
                    d.Window.Error -= _errorHandler;
                    d.Window.Error += _errorHandler;
                    _isClickHandlerAssigned = true;
                }
            }
        }

        /// <summary>
        /// Busy and idle are reported to the UI controller only when BWSubsys.UseNavigateBusy is
        /// set.
        /// </summary>
        private void setBusyNav(bool b, String s) {
            if (BWSubsys.UseNavigateBusy) {
                if (b) Session.Controller.UIController.setBusy(s);
                else Session.Controller.UIController.setIdle();
            }
        }

        /// <summary>
        /// Busy states are cleared only once the whole browser is Complete, which is not yet so on
        /// every per-frame completion, or when the URL path ends in ".pdf". Zoom, pending scroll
        /// offsets, pending focus and the onvalidate handlers are then applied to the loaded
        /// document.
        /// </summary>
        private void web_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
            BWWebBrowser wb = getCtrl();
            if (wb.ReadyState == WebBrowserReadyState.Complete || e.Url.AbsolutePath.EndsWith(".pdf")) {
                setBusyNav(false, null);
                Session.setProcBusy(getPID(), false, TabBusyLevel.Internal);
            }
            if (BWSubsys.IeZoomFactor > 0) {
                wb.Zoom(BWSubsys.IeZoomFactor);
            }
            if (_scrollPosX > 0)
                ScrollPosX = _scrollPosX;
            if (_scrollPosY > 0)
                ScrollPosY = _scrollPosY;

            if (!String.IsNullOrEmpty(_ifocus)) {
                HtmlElement el = _currentDoc.GetElementById(_ifocus);
                if (el != null) {
                    el.Focus();
                    _ifocus = null;
                }
            }

            wireUpEvents();
        }

        /// <summary>
        /// A non-positive scale is rejected. The style text is "zoom: N%", with N the truncated
        /// scale times 100, so 1.25 gives "zoom: 125%". The first ';'-separated part that begins
        /// exactly with "zoom:" is replaced; otherwise the style is appended, or becomes the whole
        /// style when the body has none. The result is false when there is no document or body.
        /// </summary>
        public static bool setZoom(HtmlDocument doc, float scale) {
            if (scale <= 0)
                return false;
            if (doc != null && doc.Body != null) {
                // IE has already done the compatibility check for us by now
                string zoomStyle = String.Format("zoom: {0}%", (int)(scale * 100f));
                Console.WriteLine(zoomStyle);
                if (!String.IsNullOrEmpty(doc.Body.Style)) {
                    string[] parts = doc.Body.Style.Split(';');
                    for ( int i = 0; i < parts.Length; i++) {
                        if (parts[i].StartsWith("zoom:")) {
                            parts[i] = zoomStyle;
                            doc.Body.Style = String.Join(";", parts);
                            return true;
                        }
                    }
                    doc.Body.Style = doc.Body.Style + ";" + zoomStyle;
                }
                else {
                    doc.Body.Style = zoomStyle;
                }
                return true;
            }
            return false;
        }

        private Dictionary<String, String> createStdValidateDict(HtmlElement el, string val) {
            Dictionary<String, String> d = new Dictionary<String, String>();

            d.Add("@pid", _session._currentProcess.ProcessHandle.ToString());
            d.Add("@id", el.GetAttribute("id"));
            d.Add("@browser", _id);
            d.Add("@idvaluepair", String.Format("[{0}]={1}", el.GetAttribute("id"), val));
            d.Add("@value", el.GetAttribute("value"));
            return d;
        }

        /// <summary>
        /// Scans only the listed tag names in the current top-level document.
        /// </summary>
        private void wireUpEvents() {
            HtmlDocument doc = getCtrl().Document;
            if (doc != null) {
                string[] tags = { "input", "button", "a", "div", "select" };
                foreach (String st in tags)
                    wireUpEventsFor(doc.GetElementsByTagName(st));
            }
        }

        /// <summary>
        /// Only elements with an onvalidate attribute are wired. Anchors get href "#" so that a
        /// click does not leave the page, and web_Navigating cancels that URL. Each handler builds
        /// its placeholder dictionary when the event fires, so it sees the element's current value.
        /// el and mval are declared inside the loop, so each closure keeps its own element. Input
        /// types other than radio, checkbox, button and text, matched case-sensitively, get no
        /// handler.
        /// </summary>
        private void wireUpEventsFor(HtmlElementCollection elements) {
            for (int i = 0; i < elements.Count; i++) {
                HtmlElement el = elements[i];
                String mval = el.GetAttribute("onvalidate");
                if (String.IsNullOrEmpty(mval))
                    continue;
                switch (el.TagName.ToLower()) {
                    case "a":
                        el.SetAttribute("href", "#");
                        el.AttachEventHandler("onclick", (object sender, EventArgs args) => {
                            Dictionary<String, String> d = createStdValidateDict(el, el.InnerText);
                            BWMethod m = BWMethod.parseExt(mval, d, el, this);
                            processMethod(m);
                        });
                        break;
                    case "input":
                        switch (el.GetAttribute("type")) {
                            case "radio":
                            case "checkbox":
                                el.AttachEventHandler("onclick", (object sender, EventArgs args) => {
                                    Dictionary<String, String> d = createStdValidateDict(el, el.GetAttribute("checked"));
                                    BWMethod m = BWMethod.parseExt(mval, d, el, this);
                                    processMethod(m);
                                });
                                break;
                            case "button":
                                el.AttachEventHandler("onclick", (object sender, EventArgs args) => {
                                    Dictionary<String, String> d = createStdValidateDict(el, el.GetAttribute("value"));
                                    BWMethod m = BWMethod.parseExt(mval, d, el, this);
                                    processMethod(m);
                                });
                                break;
                            case "text":
                                el.AttachEventHandler("onchange", (object sender, EventArgs args) => {
                                    Dictionary<String, String> d = createStdValidateDict(el, el.GetAttribute("value"));
                                    BWMethod m = BWMethod.parseExt(mval, d, el, this);
                                    processMethod(m);
                                });
                                break;
                        }
                        break;
                    case "select":
                        el.AttachEventHandler("onchange", (object sender, EventArgs args) => {
                            Dictionary<String, String> d = createStdValidateDict(el, el.GetAttribute("value"));
                            BWMethod m = BWMethod.parseExt(mval, d, el, this);
                            processMethod(m);
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Clears only the navigation busy indicator. Setting Handled to true, per
        /// BWSubsys.SuppressScriptErrors, stops the browser's own script-error handling.
        /// </summary>
        private void Window_Error(object sender, HtmlElementErrorEventArgs e) {
            setBusyNav(false, null);
            e.Handled = BWSubsys.SuppressScriptErrors;
        }

        /// <summary>
        /// Applies the static setZoom to the document currently loaded in this browser.
        /// </summary>
        public bool setZoom(float scale) {
            WebBrowser wb = getCtrl();
            return setZoom(wb.Document, scale);
        }

        /// <summary>
        /// Disposes the script object if it is IDisposable and detaches it from the browser. It
        /// enables the parent again if useWaitCursor left it disabled and releases the tooltip
        /// helper before the base class runs.
        /// </summary>
        public override void dispose(bool full) {
            WebBrowser wb = getCtrl();
            if (wb != null) {
                object b = wb.ObjectForScripting;
                if (b != null) {
                    if (b is IDisposable) ((IDisposable)b).Dispose();
                    wb.ObjectForScripting = null;
                }
                if (_useWaitCursor) {
                    if (wb.Parent != null) { 
                        wb.Parent.Enabled = true;
                    }
                    _useWaitCursor = false;
                }
                if (_btt != null) {
                    _btt.Dispose();
                    _btt = null;
                }
            }
            base.dispose(full);
        }

#region clickhandler
        /// <summary>
        /// Document click handler. While the browser features a hook on navigate, the "Click"-Event is more accurate.
        /// "javascript:" hrefs will be passed through to the underlying IE, same as mailto:-references or anything not http. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        
        private static Regex _hrex = new Regex("href\\s*=\\s*(?:\"(?<1>[^\"]*)\"|(?<1>\\S+))", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private void Document_Click(object sender, HtmlElementEventArgs args) {
            HtmlDocument d = (HtmlDocument)sender;

            HtmlElement src = d.ActiveElement;
            if ( src == null) {
                BWLog.warning("Clicked non-active element", null);
                return;
            }
            // read cmd as XmlDoc first, since it contains no "onclick" property.
            String cmd = null;
            String openTag = src.OuterHtml.Substring(0, src.OuterHtml.IndexOf('>') + 1).Trim();
            Match m = _hrex.Match(openTag);
            if (m != null && m.Success) {
                cmd = m.Groups[1].Value;
            }

            if (String.IsNullOrEmpty(cmd)) {
                cmd = src.GetAttribute("cmd");
            }
            else if (cmd.EndsWith("/")) {
                cmd = cmd.Substring(0, cmd.Length - 1);
            }
            BWLog.dbg(String.Format("Clicked element:<{0}> id:'{1}' cmd:'{2}'", src.TagName, src.Id, cmd));
            if (!String.IsNullOrEmpty(cmd)) {
                // A "hash" attribute equal to the command scrolls within the page through
                // navigate, and default navigation is cancelled.
                string hash = src.GetAttribute("hash");
                if (!String.IsNullOrEmpty(hash) && hash.Equals(cmd)) {
                    // prevent 'leaving' the page
                    args.BubbleEvent = false;
                    args.ReturnValue = false;
                    navigate(hash);
                    return;
                } else if (cmd.StartsWith("javascript:")) {
                    return;
                } else if (cmd.StartsWith("mailto:")) {
                    return;
                } else if ("_sysbrowser".Equals(src.GetAttribute("target"))) {
                    if (_hbase != null) {
                        Uri u = new Uri(new Uri(_hbase.GetAttribute("href")), cmd);
                        if (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps)
                            Process.Start(u.AbsoluteUri);
                        else
                            BWLog.warning("System browser link with unsupported scheme: " + u.Scheme, null);
                        args.BubbleEvent = false;
                        args.ReturnValue = false;
                    }
                    return;
                } else if (cmd.StartsWith("file:")) {
                    // prevent a crash while locating *.sampds
                    args.BubbleEvent = false;
                    args.ReturnValue = false;
                    // The file link is loaded inside this browser, into the named frame when the
                    // element has a target.
                    string target = src.GetAttribute("target");
                    if (String.IsNullOrEmpty(target))
                        getCtrl().Navigate(cmd);
                    else getCtrl().Navigate(cmd, target);
                    return;
                } else if ( cmd.IndexOf("://") == -1 ) {
                    return;
                }

                // Absolute URLs that BWMethod can handle cancel the default navigation and run as
                // a method with @id and @val placeholders; the browser takes focus first unless
                // BWSubsys.StatefulUI is set. Other URLs keep normal navigation, which
                // web_Navigating then tracks as busy when it is http.
                if (BWMethod.canHandle(cmd)) {
                    args.BubbleEvent = false;
                    args.ReturnValue = false;
                    Dictionary<String, String> p = new Dictionary < String, String >();
                    p.Add("@id", src.Id);
                    p.Add("@val", src.InnerText);
                    if (!BWSubsys.StatefulUI)
                        ((WebBrowser)_ctrl).Focus();
                    BWMethod bm = BWMethod.parseExt(cmd, p, src.DomElement, this, _ctrl);
                    processMethod(bm, true);
                }
            }
        }
#endregion

    }
}
