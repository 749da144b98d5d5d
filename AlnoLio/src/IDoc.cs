/*
 * Acts as the Doc object handed to compiled scripts, giving them access to the session, scoped to
 * the element that owns the script. Lookups go through the owner's dialog or portlet and fall back
 * to the topmost dialog, and any exception becomes null. Text helpers check that the control
 * exists and is not disposed before reading or writing it. Command helpers parse a method string
 * and pass it, with the owner, to the session's event processor.
 */
using System;
using System.Windows.Forms;


namespace AlnoLio
{
    public class IDoc
    {
        private BWSession _session;
        private BWElement _owner;

        public BWSession Session { get { return _session; } }


        public IDoc(BWSession s, BWElement o)
        {
            _session = s;
            _owner = o;
        }

        public BWDialog getDialogById(string id)
        {
            try
            {
                // call to method so no public var in JS
                return _session.Controller.DlgContainer[id]; 
            }
            catch (Exception) { return null;}
        }
        public BWElement getElementById(string id)
        {
            try
            {
                // call to method so no public var in JS
                BWDialog d = (_owner != null) ? _owner.getParentElement<BWDialog>() : null;
                // When the owner is not inside a dialog, or there is no owner, the lookup uses the
                // current dialog.
                if(d == null)
                    d = _session.Controller.DlgContainer.CurrentDialog; // fallback to topmost
                return d.lookupElement(id);
            }
            catch (Exception) { return null; }
        }

        public BWElement getPortletElementById(string id)
        {
            try
            {
                BWPortlet portlet = _owner.getParentElement<BWPortlet>();
                // A dotted id is a path inside the owner's portlet: "a.b" is looked up as ["a",
                // "b"] from index 0.
                String[] idTok = id.Split('.');
                return portlet.getElementByPath(idTok, 0);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// False when the element is missing or its control is absent or disposed; otherwise an
        /// ordinal, case-sensitive text comparison.
        /// </summary>
        public bool assertText(string id, string text)
        {
            BWElement e = getElementById(id);
            if ((e == null) || (e._ctrl == null) || (e._ctrl.IsDisposed))
                return false;
            return e._ctrl.Text.Equals(text);
        }

        public bool applyText(string id, string text)
        {
            BWElement e = getElementById(id);
            if ((e == null) || (e._ctrl == null) || (e._ctrl.IsDisposed))
                return false;
            else
            {
                // The text is set through the UI-operation helper on the element's control,
                // passing 1000.
                BWSysUtils.uiOp(e._ctrl, ()=>
                {
                    e._ctrl.Text = text;
                }, 1000);
                return true;
            }
        }

       
        public void debug(string msg)
        {
            BWLog.dbg(msg);
        }

        public void doLayout()
        {
            Control v = _session.Controller.View;
            v.PerformLayout(v, "Visible");
        }

        public void processCommand(string cmd, bool blocking)
        {
            BWMethod method = BWMethod.parse(cmd);
            _session.EventProcessor.processMethod(_owner, method, blocking);
        }


        public void processCommandDelayed(string cmd, int delay)
        {
            // A forms timer ticks on the UI thread; the handler stops it on the first tick, so the
            // command runs once after delay milliseconds, which must be at least 1 or setting
            // Interval throws.
            Timer t = new Timer();
            t.Tick += (o, e) => {
                BWMethod method = BWMethod.parse(cmd);
                _session.EventProcessor.processMethod(_owner, method, false);
                t.Stop();

            };
            t.Interval = delay;
            t.Start();
        }

        public void callScriptFunc(String method)
        {
            processCommand("cjscript://" + method, false);
        }

    }
}
