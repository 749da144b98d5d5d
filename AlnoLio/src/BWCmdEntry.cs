/*
 * Represents one remote call as a method name with arguments, a sender, a delay, a timeout and
 * modes, built by static factories and handed to a session for posting and processing. The User
 * and Request factories differ only in CmdMode. EntryMode decides how BWCmdQueue merges the entry
 * with entries already queued, and equals supplies the matching rule. As their last step, both
 * constructors record the current BWResponseContext ID and let a sender implementing
 * BWCmdEntrySniffer watch the finished entry.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Windows.Forms;
using BWXmlRpcClient;

namespace AlnoLio
{
    /// <summary>
    /// BWCmdEntry contains all RAP requests
    /// </summary>
    public class BWCmdEntry
    {	   
        internal BWSession _session;
        internal object _sender;

        internal string _method;
        internal object[] _args;

        internal System.Guid _processHandle = Guid.Empty;

        internal int _delay;
        internal EntryMode _mode;

        internal CmdMode _cmdMode = CmdMode.Request;
        internal bool _blocking = false;
        /// <summary>
        /// While this is set, consolidated queueing skips the entry, so its arguments are no longer
        /// replaced.
        /// </summary>
        internal bool _inProgress = false;
        internal bool _isRespawnable = true;
        internal string _key;
        /// <summary>
        /// The method-name constructor sets -1 and the event constructor copies evt.Timeout.
        /// BWCmdQueue.post overwrites it in every case.
        /// </summary>
        internal int _timeout;
        internal BWEvent _evt;

        /// <summary>
        /// ID of the response context that was current when the entry was created.
        /// </summary>
        internal long _dispatchCtxID = 0;

        public static BWCmdEntry createUserCmd(object sender, BWMethod m)
        {
            // A null method yields null, and no entry or sniffer call is made.
            if (m != null) return new BWCmdEntry(null, sender, null, m.Name, 0, CmdMode.User, EntryMode.consolidated, m.ArgsArray);
            else           return null;
        }

        public static BWCmdEntry createUserCmd(object sender, string method, params object[] args)
        {
			return new BWCmdEntry(null, sender, null, method, 0, CmdMode.User, EntryMode.consolidated, args);
		}

		public static BWCmdEntry createSerializedUserCmd(object sender, string method, params object[] args)
		{
			return new BWCmdEntry(null, sender, null, method, 0, CmdMode.User, EntryMode.serialized, args);
        }

        public static BWCmdEntry createCmd(object sender, BWMethod m)
        {
            if (m != null) return new BWCmdEntry(null, sender, null, m.Name, 0, CmdMode.Request, EntryMode.consolidated, m.ArgsArray);
            else           return null;
        }

		public static BWCmdEntry createCmd(object sender, string method, params object[] args)
		{
			return new BWCmdEntry(null, sender, null, method, 0, CmdMode.Request, EntryMode.consolidated, args);
        }

        public static BWCmdEntry createCmd(string method, int delay, params object[] args)
        {
            // This overload builds a serialized request entry with no sender, the same as
            // createSerializedCmd.
            return new BWCmdEntry(null, null, null, method, delay, CmdMode.Request, EntryMode.serialized, args);
        }
        
		public static BWCmdEntry createSerializedCmd(string method, int delay, params object[] args)
		{
			return new BWCmdEntry(null, null, null, method, delay, CmdMode.Request, EntryMode.serialized, args);
		}

		public static BWCmdEntry createCmd(object sender, string method, EntryMode mode, int delay, params object[] args)
		{
			return new BWCmdEntry(null, sender, null, method, delay, CmdMode.Request, mode, args);
        }

        #region Properties
        public string Method { get { return this._method; } }
        public object[] Args { get { return this._args; } }
        public CmdMode Mode { get { return this._cmdMode; } }
        public EntryMode EMode { get { return _mode; } set { _mode = value; } }
        /// <summary>
        /// The entry is blocking if its event demands blocking sync or the flag set by
        /// BWCmdQueue.post is on.
        /// </summary>
        public bool IsBlocking { get { return (_evt != null && _evt.Sync == EventSync.blocking) || _blocking; } }
        #endregion

        public BWCmdEntry(BWSession s, 
                          object sender, 
                          string key, 
                          string method, 
                          int delay, 
                          CmdMode cMode, EntryMode mode, 
                          params object[] args)
        {
            _session = s;
            _sender = sender;        
            _key = key;
            _method = method;
            _delay = delay;
            _mode = mode;
            _cmdMode = cMode;
			_args = args;
            _timeout = -1;
            _dispatchCtxID = BWResponseContext.CurrentID;
            // A sender that watches its commands (BWBrowser) may change their mode.
            if (sender is BWCmdEntrySniffer) ((BWCmdEntrySniffer)sender).watchCmdEntry(this);
        }

        public BWCmdEntry(BWSession s, 
                          object sender, 
                          BWEvent evt,
                          int delay, 
                          CmdMode cMode, 
                          EntryMode mode,
                          object[] args)
        {
            _evt = evt;
            _session = s;
            _sender = sender;
            // evt must not be null. Taking the key from the event name lets equals tell apart
            // entries of different events that share a method.
            _key = evt.Name;            
            _method = evt.MethodName;
            _delay = delay;
            _mode = mode;
            _cmdMode = cMode;
			_args = args;
            _timeout = evt.Timeout;
            _dispatchCtxID = BWResponseContext.CurrentID;
            if (sender is BWCmdEntrySniffer) ((BWCmdEntrySniffer)sender).watchCmdEntry(this);
        }

        public override string ToString()
        {
            return string.Format("BWCmdEntry: {0} mode: {1}", _method, _mode);
        }

        public bool isLongPoll()
        {
            return _method != null ? BWLog.MTH_COMET.Equals(_method) : false;
        }

        public string toFuncExpr()
        {
            StringBuilder b = new StringBuilder(_method);
            b.Append('(');
            if(_args != null)
            {
                for(int i = 0; i < _args.Length; i++)
                {
                    // Null arguments are written as "null" and others through their string form.
                    // For example, method save with args {1, null, "x"} gives save(1,null,x).
                    b.Append(_args[i] != null ? _args[i] : "null");
                    if(i < _args.Length-1) b.Append(',');
                }
            }
            b.Append(")");
            return b.ToString();
        }
        
        public bool post()
        {
            if(_session != null) 
            {
                // Without a session nothing is posted and false is returned. BWCmdQueue.post
                // assigns the session first.
                _session.postCmd(this);
                return true;
            }
            else return false;
        }

		public void record()
		{
			switch(_cmdMode)
			{
				case CmdMode.User : break;
			}
		}

        public bool equals(BWCmdEntry c0)
        {
            if(_sender == c0._sender)
            {
                // The senders must be the same object. Two non-null keys that differ mean no
                // match, while a missing key on either side is ignored. A match also needs both
                // methods non-null and equal. For example, same sender, keys null and "k", method
                // "load" on both gives true.
                if(_key != null && c0._key != null && !_key.Equals(c0._key)) return false;
                if(_method != null && c0._method != null && _method.Equals(c0._method)) return true;
            }       
            return false;    
        }	

        public virtual bool process()
        {
            // The queue worker calls this again while it returns false. With no session it returns
            // true, so the worker moves on.
            if(_session != null) return _session.processCmd(this);
            else return true;

        }

        public virtual void attach(BWCmdEntry e)
        {
           
        }

        [XmlType(TypeName="CmdMode", IncludeInSchema=false)]
        public enum CmdMode{User, Request}

        [XmlType(TypeName="EntryMode", IncludeInSchema=false)]
        public enum EntryMode{consolidated, serialized, unique, system}
    }
}
