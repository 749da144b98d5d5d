/*
 * Turns an XML response into calls on UI elements. Each "cmd" child is resolved to a dialog
 * element or to the main view, and its public method named "cmd_" plus the command name is invoked
 * by reflection with the node and its children. Calls are marshalled to the UI thread when the
 * target control needs it. Each invocation's queue and run times are recorded on the command unit.
 * "extcmd" children go to the session extension. dispatchResponse wraps this with the parse and
 * timing steps of the command unit, and the response context is ended after all children are
 * handled.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using CookComputing.XmlRpc;


namespace AlnoLio
{
    public class BWXmlDataDispatcher : IBWDataDispatcher
    {
        public static object DISPATCH_LOCK = new object();
        static CmdInvoker cmdInvoke = new CmdInvoker(InvokeCmdMethod);

        /// <summary>
        /// Example: &lt;cmd name="setText"/&gt; is routed to a public method cmd_setText(XmlNode,
        /// XmlNodeList) on the target.
        /// </summary>
        protected const string CMD_PREFIX = "cmd_";
        protected BWSession _session;
        XmlDocument _doc = new XmlDocument();
        private System.Reflection.MethodInfo _miCtxEnd = BWResponseContext.Current.GetType().GetMethod("end");

        #region Con- and Destructors
        public BWXmlDataDispatcher(BWSession s)
        {
            _session = s;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Looks the element up in the dialog registered under root. Returns null if that dialog is
        /// unknown.
        /// </summary>
        public BWElement doLookupElement(String id, String root)
        {
            BWDialog d = _session.Controller.DlgContainer.getDialog(root);
            if (d != null)
                return d.lookupElement(id);
            return null;
        }

        /// <summary>
        /// Override point for element resolution. dispatchNode uses it as the fallback after the
        /// process-id lookup.
        /// </summary>
        protected virtual BWElement lookupElement(String id, String root)
        {
            return doLookupElement(id, root);
        }

        /// <summary>
        /// Order matters for the timings: parse time runs from beginParse to beginDispatchResponse,
        /// and finish reads timing attributes from the root after dispatch. g is set to the unit's
        /// id only when parsing succeeds and a unit is given. Malformed XML is logged and gives
        /// false. Any other exception propagates.
        /// </summary>
        public bool dispatchResponse(string xmlContent, BWCmdUnit cc, ref Guid g)
        {
            BWTransactionState tState = BWTransactionState.unknown;
            XmlDocument doc = new XmlDocument();
            try
            {
                if (cc != null)
                    cc.beginParse();
                doc.LoadXml(xmlContent);
                XmlElement root = doc.DocumentElement;
                if (cc != null)
                {
                    g = cc.Id;
                    cc.beginDispatchResponse();
                    // A missing "transaction" attribute keeps the state unknown. A missing
                    // "requesttag" keeps the current ticket.
                    tState = XMLUtils.parseEnumAttr<BWTransactionState>(root, "transaction", tState);
                    cc._tState = tState;
                    cc.setRequestTag(XMLUtils.getAttrVal(root, "requesttag", cc._requestTicket));
                }
                bool succ = dispatchNode(root, cc);
                if (cc != null)
                {
                    cc.endDispatchResponse();
                    cc.finish(root);
                }
                return succ;
            }
            catch (XmlException xme)
            {
                BWLog.error("Bad xml response\n" + xmlContent, xme);
                return false;
            }
        }
        public bool dispatchResponse(string xmlContent, BWCmdUnit cu)
        {
            Guid g = Guid.Empty;
            return dispatchResponse(xmlContent, cu, ref g);
        }

        /// <summary>
        /// dtis[0] is taken before target resolution, dtis[1] when the method starts and dtis[2]
        /// when it returns. The profile spans are therefore lookup plus queue time, then run time.
        /// A command that resolves to nothing is skipped without a profile. With no element id and
        /// no view, the method returns false at once and later children are not processed.
        /// </summary>
        protected virtual bool dispatchNode(XmlElement root, BWCmdUnit cu)
        {
            DateTime[] dtis = new DateTime[3] { DateTime.Now, DateTime.Now, DateTime.Now };
            BWResponseContext ctx = BWResponseContext.begin(_session.Controller);
            IEnumerator lst = root.ChildNodes.GetEnumerator();
            try
            {
                while (lst.MoveNext())
                {
                    XmlNode n = lst.Current as XmlNode;
                    if ("cmd".Equals(n.LocalName))
                    {
                        object target = null;
                        Control ctrl = null;
                        string eid = XMLUtils.getAttrVal(n, "id", null);
                        string cname = XMLUtils.getAttrVal(n, "name", null);
                        string dlgid = XMLUtils.getAttrVal(n, "root", null);

                        // any dialog command must be named
                        if (String.IsNullOrEmpty(cname))
                            continue;

                        // Restarted per command so each profile measures only that command.
                        dtis[0] = DateTime.Now;
                        if (eid != null)
                        {
                            BWElement comp = null;
                            // new unified process id
                            if (_session.getResourceParam<bool>("unifiedPID", false))
                            {
                                // The "ph" attribute selects a process whose dialog is searched
                                // first. A missing or unknown process falls back to lookup by
                                // "root".
                                int pid = XMLUtils.getAttrNum(n, "ph", -1);
                                BWPrcInfo pi = _session.getProcess(pid);
                                BWDialog cur = (pi != null) ? pi.Dialog : null;
                                comp = (cur != null) ? cur.lookupElement(eid) : null;
                            }
                            // fallback
                            if (comp == null)
                            {
                                comp = lookupElement(eid, dlgid);
                            }
                            // An unresolved element is logged only when a dialog id was given.
                            if (comp == null)
                            {
                                if (!String.IsNullOrEmpty(dlgid))
                                    BWLog.warning("Unknown element cmd: " + eid + " (" + cname + "), dlg: " + dlgid, null);
                                continue;
                            }
                            // The element is registered with the response context before its
                            // command runs.
                            ctx.pushInvalidate(comp);
                            target = comp;
                            ctrl = comp._ctrl;
                        }
                        else
                        {
                            if (_session != null && _session.Controller != null && _session.Controller.View != null)
                            {
                                ctrl = _session.Controller.View;
                                target = ctrl;
                            }
                            else
                                return false;
                        }

                        // lookup the command method
                        MethodInfo mi = target.GetType().GetMethod(CMD_PREFIX + cname);
                        // No matching public method means the command is silently ignored.
                        if (mi != null)
                        {
                            // Methods marked BWNonUIMethod lose their control reference, so they
                            // run directly on the dispatching thread instead of being marshalled.
                            object[] attribs = mi.GetCustomAttributes(typeof(BWNonUIMethod), false);
                            if (attribs.Length > 0)
                            {
                                bool invokeAsyncly = true;
                                if (invokeAsyncly)
                                    ctrl = null;
                            }
                            // Marshalled calls wait at most 3000 ms. EndInvoke, which rethrows a
                            // failure from the UI thread, runs only if the call finished in time;
                            // otherwise dispatch moves on while the call is still queued.
                            if (ctrl != null && ctrl.InvokeRequired)
                            {
                                if (ctrl.IsDisposed == false)
                                {
                                    try
                                    {
                                        // The global session id is written onto the command node
                                        // before invocation, so the command method can read it as
                                        // the "gsid" attribute.
                                        applyGlobalSid(n);
                                        IAsyncResult async = ctrl.BeginInvoke((MethodInvoker)delegate()
                                        {
                                            dtis[1] = DateTime.Now;
                                            InvokeCmdMethod(mi, n, target, ctrl);
                                        });
                                        if (async != null)
                                        {
                                            System.Threading.WaitHandle wh = async.AsyncWaitHandle;
                                            bool signaled = wh.WaitOne(3000);
                                            if (signaled)
                                            {
                                                ctrl.EndInvoke(async);
                                            }
                                            dtis[2] = DateTime.Now;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        BWLog.error(String.Format("Control Invocation Exception [{0}:{1}]", eid, mi.Name), ex);
                                    }
                                }
                            }
                            else
                            {
                                applyGlobalSid(n);
                                dtis[1] = DateTime.Now;
                                InvokeCmdMethod(mi, n, target, ctrl);
                                dtis[2] = DateTime.Now;
                            }
                            // The profile stores the original control, or null for non-UI methods,
                            // which appears as "<Global>" in the profile.
                            if (cu != null)
                                cu.addMethodProfile(ctrl, mi, dtis[1] - dtis[0], dtis[2] - dtis[1]);
                        }
                    }
                    else if ("extcmd".Equals(n.LocalName))
                    {
                        // Extension commands are not timed or profiled.
                        InvokeExtCmd(n);
                    }
                }
            }
            finally
            {
                // Disposes the child enumerator if it supports it, even when an exception leaves
                // the loop.
                IDisposable d = lst as IDisposable;
                if (d != null)
                    d.Dispose();
            }
            try
            {
                // Failures while closing the response context are swallowed, so the method still
                // returns true.
                BWResponseContext.dispatched();
                BWResponseContext.end();
            }
            catch (Exception)
            {
            }
            return true;
        }

        private void applyGlobalSid(XmlNode cmd)
        {
            if (cmd is XmlElement)
                (cmd as XmlElement).SetAttribute("gsid", _session.GlobalID.ToString());
        }
        /// <summary>
        /// Command methods take (XmlNode, XmlNodeList). Any exception, including a reflection
        /// wrapper around one from the method, is logged with the control name and not rethrown.
        /// </summary>
        protected static void InvokeCmdMethod(System.Reflection.MethodInfo mi, System.Xml.XmlNode n, object target, Control ctrl)
        {
            try
            {
                mi.Invoke(target, new object[] { n, n.ChildNodes });
            }
            catch (Exception ex)
            {
                string tgt = ctrl != null ? ctrl.Name : "N/A";
                BWLog.error(String.Format("Invocation Runtime Exception [{0}:{1}]", tgt, mi.Name), ex);
            }
        }

        /// <summary>
        /// Exceptions from the extension are logged and swallowed, so later children still run.
        /// </summary>
        protected void InvokeExtCmd(XmlNode n)
        {
            try
            {
                _session.Extension.processCmd(n);
            }
            catch (Exception ex)
            {
                BWLog.error(String.Format("Invocation Runtime Exception"), ex);
            }
        }
        #endregion

    }// eoc
}
