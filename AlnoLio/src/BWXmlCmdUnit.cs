/*
 * Measures one request/response cycle of a command and turns the timestamps into client, network,
 * server and total spans. A dispatcher calls beginCall, endCall, beginParse,
 * beginDispatchResponse, endDispatchResponse and finish in that order. finish corrects the spans
 * from timing attributes in the response and raises OnCmdProfile. Per-method timings collected
 * during dispatch are kept as BWMethodProfile entries. Whole units can be written to and read back
 * from a compact '#'-separated text form with length-prefixed payloads. BWDummyChannel is a
 * channel whose members do nothing and report no cycles, no current unit and no pending requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace AlnoLio
{
    public delegate void CmdProfileDelegate(BWCmdUnit cu);
    /// <summary>
    /// Stores details about method invocation
    /// </summary>
    [XmlRoot("mthprof")]
    [XmlType(TypeName = "mthprof")]
    public class BWMethodProfile
    {
        /// <summary>
        /// Holds two spans in order: the time before the method started, then the time it ran.
        /// serializeBIntern reads only indexes 0 and 1.
        /// </summary>
        public TimeSpan[] _spans;
        public string _tgtName;
        public string _mthName;
        /// <summary>
        /// Expects "target,method,ms0,ms1", the form serializeBIntern writes. Fewer than four
        /// comma-separated tokens throw IndexOutOfRange, and non-numeric milliseconds throw
        /// FormatException.
        /// </summary>
        public static BWMethodProfile deserializeBIntern(String s)
        {
            String[] tokens = s.Split(',');
            BWMethodProfile mp = new BWMethodProfile();
            mp._tgtName = tokens[0];
            mp._mthName = tokens[1];
            mp._spans = new TimeSpan[]{ 
                TimeSpan.FromMilliseconds(Double.Parse(tokens[2])),
           TimeSpan.FromMilliseconds(Double.Parse(tokens[3])) };
            return mp;
        }
        /// <summary>
        /// Stores only a display name. The control named "pContent" becomes "&lt;Global UI&gt;",
        /// null becomes "&lt;Global&gt;", and any other control keeps its Name.
        /// </summary>
        public Control Target
        {
            set
            {
                if (value != null)
                {
                    if (value.Name.Equals("pContent"))
                        _tgtName = "<Global UI>";
                    else _tgtName = value.Name;
                }
                else
                    _tgtName = "<Global>";
            }
        }
        public System.Reflection.MethodInfo Method
        {
            set
            {
                if (value != null)
                    _mthName = value.Name;
                else _mthName = "N/A";
            }
        }

        public BWMethodProfile()
        {
        }
        internal BWMethodProfile(Control c, System.Reflection.MethodInfo mi, params TimeSpan[] spans)
        {
            Target = c;
            Method = mi;
            this._spans = spans;
        }
        /// <summary>
        /// Milliseconds are truncated to whole numbers, e.g. 12.7 ms is written as 12, so a round
        /// trip loses sub-millisecond precision.
        /// </summary>
        public string serializeBIntern()
        {
            return String.Format("{0},{1},{2},{3}", _tgtName, _mthName, (int)_spans[0].TotalMilliseconds, (int)_spans[1].TotalMilliseconds);
        }
    }

    [XmlRoot("cmdunit")]
    [XmlType(TypeName = "cmdunit")]
    public class BWCmdUnit
    {
        /// <summary>
        /// Moves from created to inprogress only through setRequestTag. The shown code sets no
        /// other state.
        /// </summary>
        public enum CmdState { created = 0, sent = 1, inprogress = 2, finished = 3 }
        /// <summary>
        /// Static, so one handler sees the finish of every unit in the process.
        /// </summary>
        public static event CmdProfileDelegate OnCmdProfile;

        internal bool _stopDispatch;
        [XmlIgnore] public CmdState _state;
        [XmlIgnore] public string _requestTicket;
        [XmlIgnore] public int _ratio;
        Guid _guid;
        [XmlIgnore] public TimeSpan _sCli = TimeSpan.Zero;
        [XmlIgnore] public TimeSpan _sTot = TimeSpan.Zero;
        [XmlIgnore] public TimeSpan _sParse = TimeSpan.Zero;

        /// <summary>
        /// Wall-clock stamps from DateTime.Now. The spans are differences between them, e.g. _sNet
        /// = _tEndCall - _tBeginCall.
        /// </summary>
        [XmlIgnore] public DateTime _tCreate, _tBeginCall, _tEndCall, _tBeginParse, _tBeginDispatch, _tEndDispatch;
        [XmlIgnore] public BWCmdEntry _cmd;
        [XmlIgnore] public ICollection<BWCmdEntry> _subEntries;
        [XmlIgnore] public Object _tag;
        [XmlIgnore] public BWTransactionState _tState;
        [XmlIgnore] public TimeSpan _sNet, _sSrv;
        private List<BWMethodProfile> _mthProfiles;
        [XmlIgnore] public List<BWMethodProfile> MthProfiles
        {
            get { return _mthProfiles; }
        }
        [XmlIgnore] public Guid Id
        {
            get
            {
                return _guid;
            }
        }
        /// <summary>
        /// Reports when the call was sent (_tBeginCall), not when the unit was created.
        /// </summary>
        [XmlIgnore] public DateTime Age { get { return _tBeginCall; } }
        [XmlAttribute("cmd")]
        public String CmdCall
        {
            // Only the method part of the command is exposed for XML serialization.
            get { return (_cmd != null) ? _cmd.Method : String.Empty; }
            // Rebuilds a command from the parsed method expression with no owner unit, unlike
            // deserializeBIntern, which passes the unit itself.
            set { _cmd = BWCmdEntry.createCmd(null, BWMethod.parse(value)); }
        }
        [XmlAttribute("tcli", DataType = "long")]
        public long TCli
        {
            get { return _sCli.Ticks; }
            set { _sCli = TimeSpan.FromTicks(value); }
        }
        [XmlAttribute("tsrv", DataType = "long")]
        public long TSrv
        {
            get { return _sSrv.Ticks; }
            set { _sSrv = TimeSpan.FromTicks(value); }
        }
        [XmlAttribute("tnet", DataType = "long")]
        public long TNet
        {
            get { return _sNet.Ticks; }
            set { _sNet = TimeSpan.FromTicks(value); }
        }
        [XmlAttribute("ttot", DataType = "long")]
        public long TTot
        {
            get { return _sTot.Ticks; }
            set { _sTot = TimeSpan.FromTicks(value); }
        }

        public BWCmdUnit()
            : this(null, Guid.Empty)
        {

        }
        /// <summary>
        /// Stamps the command with this unit's id as its process handle. finish clears that handle
        /// back to Guid.Empty.
        /// </summary>
        public BWCmdUnit(BWCmdEntry cmd, Guid g)
        {
            if (cmd != null)
                cmd._processHandle = g;
            _guid = g;
            _cmd = cmd;
            _tCreate = DateTime.Now;
            _tState = BWTransactionState.unknown;
            _state = CmdState.created;
        }

        [XmlIgnore] public int _responseTime = 0;

        public Guid beginCall()
        {
            return beginCall(0);
        }
        /// <summary>
        /// responseTime is in milliseconds. A value above zero makes finish derive network time
        /// from it instead of from the measured round trip.
        /// </summary>
        public Guid beginCall(int responseTime)
        {
            _responseTime = responseTime;
            _tBeginCall = DateTime.Now;
            return _guid;
        }
        /// <summary>
        /// Sets the raw round trip. finish later subtracts server time from it, or replaces it.
        /// </summary>
        public void endCall()
        {
            _tEndCall = DateTime.Now;
            _sNet = _tEndCall - _tBeginCall;
        }

        /// <summary>
        /// The parse span runs from beginParse to here, so beginParse must be called first for the
        /// value to be meaningful.
        /// </summary>
        public void beginDispatchResponse()
        {
            _tBeginDispatch = DateTime.Now;
            _sParse = _tBeginDispatch - _tBeginParse;
        }
        /// <summary>
        /// Skipped when beginDispatchResponse never ran, because the start stamp is then still
        /// DateTime.MinValue. The overflow catch leaves _sCli unchanged.
        /// </summary>
        public void endDispatchResponse()
        {
            if (_tBeginDispatch != DateTime.MinValue)
            {
                try
                {
                    _sCli = DateTime.Now - _tBeginDispatch;
                }
                catch (OverflowException)
                {
                }
            }
        }

        /// <summary>
        /// The ticket is always replaced, even with null or empty. Only a non-empty tag moves the
        /// state to inprogress.
        /// </summary>
        public void setRequestTag(string rTag)
        {
            _requestTicket = rTag;
            if (!String.IsNullOrEmpty(rTag))
                _state = CmdState.inprogress;
        }
        public void beginParse()
        {
            _tBeginParse = DateTime.Now;
        }

        /// <summary>
        /// _sTot starts as the wall-clock time from call to dispatch end. It is replaced by the sum
        /// of server, network and client spans only when the response carries all three timing
        /// attributes.
        /// </summary>
        public void finish(XmlNode cmd)
        {
            _tEndDispatch = DateTime.Now;
            _sTot = _tEndDispatch - _tBeginCall;
            string[] values;
            if (XMLUtils.trySelectNodeAttrs(cmd, out values, "processingTime", "cmdExecutionTime", "chunkExecutionTime"))
            {
                // A value that fails to parse stays 0. Values[0..2] follow the attribute order
                // requested above.
                int processingTime = 0, cmdExec = 0, chunkExec = 0;
                int.TryParse(values[2], out chunkExec);
                int.TryParse(values[1], out cmdExec);
                int.TryParse(values[0], out processingTime);
                // Example with a response time given: responseTime 500, processingTime 300,
                // chunkExecutionTime 200 gives server 200 ms and network 500 - 300 = 200 ms.
                if (_responseTime > 0)
                {
                    _sSrv = new TimeSpan(0, 0, 0, 0, chunkExec);
                    TimeSpan sTotalInclResp = new TimeSpan(0, 0, 0, 0, _responseTime);
                    TimeSpan sTotalExclNet = new TimeSpan(0, 0, 0, 0, processingTime);
                    _sNet = sTotalInclResp - sTotalExclNet;
                }
                else
                {
                    // Example without a response time: a measured round trip of 450 ms and
                    // processingTime 300 give server 300 ms and network 150 ms. If processingTime
                    // is larger than the round trip, the network span goes negative and is clamped
                    // to zero below.
                    _sSrv = new TimeSpan(0, 0, 0, 0, processingTime);
                    _sNet -= _sSrv;
                }
                // in case of negative network time.. just set it to zero
                if (_sNet.TotalMilliseconds < 0)
                    _sNet = TimeSpan.Zero;
                // Client time is the dispatch span from endDispatchResponse. Parse time is not
                // included here, although ToString adds it to the client figure.
                _sTot = _sSrv + _sNet + _sCli;
            }
            // Releases the process handle the constructor set, before listeners run.
            if (_cmd != null)
                _cmd._processHandle = Guid.Empty;
            if (OnCmdProfile != null)
                OnCmdProfile(this);
        }
        /// <summary>
        /// The list is created on first use, so MthProfiles stays null for units without any
        /// dispatched method.
        /// </summary>
        public void addMethodProfile(Control c, System.Reflection.MethodInfo mi, params TimeSpan[] spans)
        {
            if (_mthProfiles == null)
                _mthProfiles = new List<BWMethodProfile>();
            _mthProfiles.Add(new BWMethodProfile(c, mi, spans));
        }
        public bool isLongPoll()
        {
            return (_cmd != null) ? _cmd.isLongPoll() : false;
        }
        /// <summary>
        /// Starts a one-shot timer whose handler only stops it. Nothing on the unit changes when it
        /// fires.
        /// </summary>
        public void setTimeout(int ms)
        {
            System.Timers.Timer t = new System.Timers.Timer();
            t.Interval = ms;
            t.Elapsed += new System.Timers.ElapsedEventHandler(t_Elapsed);
            t.Start();
        }
        void t_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ((System.Timers.Timer)sender).Stop();
        }
        /// <summary>
        /// A shared unit with no command. ToString prints "Dummy" for it, and serializeBIntern
        /// would throw because _cmd is null.
        /// </summary>
        public static BWCmdUnit Dummy = new BWCmdUnit(null, Guid.Empty);

        #region binary intern methods and class members

        /// <summary>
        /// Only milliseconds are zero-padded, e.g. 9:05:03.042 prints as "9:5:3.042".
        /// </summary>
        public static String getTimeString(DateTime t)
        {
            return String.Format("{0}:{1}:{2}.{3:000}", t.Hour, t.Minute, t.Second, t.Millisecond);
        }

        /// <summary>
        /// Layout: twelve '#'-separated header fields, CRLF, then msgs, response and the method
        /// profiles concatenated with no separators. The three lengths in the header let
        /// deserializeBIntern split them apart. _cmd, msgs and response must be non-null. Each
        /// profile ends with '#', e.g. "a,b,1,2#c,d,3,4#".
        /// </summary>
        public String serializeBIntern(int stateIdx, String label, String msgs, String response)
        {
            StringBuilder sbMpStr = new StringBuilder();
            if (_mthProfiles != null)
            {
                foreach (BWMethodProfile mp in _mthProfiles)
                {
                    sbMpStr.Append(mp.serializeBIntern()).Append('#');
                }
            }
            return String.Format("{0}#{1}#{2}#{3}#{4}#{5}#{6}#{7}#{8}#{9}#{10}#{11}\r\n{12}{13}{14}",
                stateIdx,
                label,
                _tCreate.Ticks,
                _tBeginCall.Ticks,
                _ratio,
                _sSrv.Ticks,
                _sNet.Ticks,
                _sCli.Ticks,
                _cmd.toFuncExpr(),
                msgs.Length,
                response.Length,
                sbMpStr.Length,
                msgs, response, sbMpStr.ToString());
        }

        /// <summary>
        /// Reads one unit written by serializeBIntern. A header with fewer than 11 fields returns
        /// null, with stateIdx -1 and empty strings. Payloads are read character by character using
        /// the header lengths, so the reader is left at the start of the next unit.
        /// </summary>
        public static BWCmdUnit deserializeBIntern(StreamReader r, out int stateIdx, out String label, out String msgs, out String response)
        {
            String intro = r.ReadLine();
            String[] header = intro.Split('#');
            stateIdx = -1;
            label = String.Empty;
            msgs = String.Empty;
            response = String.Empty;
            // processing markers compatibility..
            if (header.Length < 11)
                return null;
            stateIdx = Int32.Parse(header[0]);
            label = header[1];
            BWCmdUnit unit = new BWCmdUnit();
            unit._tCreate = new DateTime(Int64.Parse(header[2]));
            unit._tBeginCall = new DateTime(Int64.Parse(header[3]));
            unit._ratio = Int32.Parse(header[4]);
            unit.TSrv = Int64.Parse(header[5]);
            unit.TNet = Int64.Parse(header[6]);
            unit.TCli = Int64.Parse(header[7]);
            // The total is not stored in the text form. It is rebuilt as server + network + client
            // ticks.
            unit.TTot = unit.TSrv + unit.TNet + unit.TCli;
            // The command is rebuilt from the function expression written in header field 8, with
            // this unit as owner.
            unit._cmd = BWCmdEntry.createCmd(unit, BWMethod.parse(header[8])); // cmd from funcexpr
            int msglen = Int32.Parse(header[9]);
            int rlen = Int32.Parse(header[10]);
            // mp len is optional
            int mplen = (header.Length > 11) ? Int32.Parse(header[11]) : 0;

            // Each payload is read only when its length is positive, so empty strings keep the
            // defaults set above.
            if (msglen > 0)
            {
                char[] buf = new char[msglen];
                for (int c = 0; c < msglen; c++)
                    buf[c] = (char)r.Read();
                msgs = new String(buf);
            }
            if (rlen > 0)
            {
                char[] buf = new char[rlen];
                for (int c = 0; c < rlen; c++)
                    buf[c] = (char)r.Read();
                response = new String(buf);
            }
            // The profile block is optional. Older headers with 11 fields leave _mthProfiles null.
            if (mplen > 0)
            {
                char[] buf = new char[mplen];
                for (int c = 0; c < mplen; c++)
                    buf[c] = (char)r.Read();
                unit._mthProfiles = new List<BWMethodProfile>();
                // Empty entries are dropped, so the trailing '#' after the last profile adds
                // nothing.
                String[] mpptokens = new String(buf).Split(new Char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String mppe in mpptokens)
                {
                    unit._mthProfiles.Add(BWMethodProfile.deserializeBIntern(mppe));
                }
            }
            return unit;
        }
        #endregion

        /// <summary>
        /// The client figure adds parse time to dispatch time. Every figure is truncated to whole
        /// milliseconds.
        /// </summary>
        public override string ToString()
        {
            return String.Format("CmdCycle[{0}] total: {1}ms client: {2}ms net: {3}ms server: {4}ms",
                _cmd != null ? _cmd.toFuncExpr() : "Dummy",
                (int)_sTot.TotalMilliseconds,
                (int)(_sCli.TotalMilliseconds + _sParse.TotalMilliseconds),
                (int)_sNet.TotalMilliseconds,
                (int)_sSrv.TotalMilliseconds);
        }
    }//eoc

    /// <summary>
    /// Marker is used for serialization purposess
    /// </summary>
    [XmlRoot("cmdunits")]
    [XmlType(TypeName = "cmdunits")]
    public class BWCmdUnitCollection
    {
        /// <summary>
        /// Each unit becomes a repeated "cmdunit" element directly under "cmdunits", with no
        /// wrapper element.
        /// </summary>
        [XmlElement("cmdunit")]
        public BWCmdUnit[] _units;
    }

    /// <summary>
    /// Accepts every call and does nothing. useCmdCycles is false and getCurrentUnit is null, so
    /// callers see no cycle tracking.
    /// </summary>
    public class BWDummyChannel : IBWChannel
    {
        #region interface_IBWChannel Members
        public void setCallbacks(BWChannelResponsiveCallback crb, BWChannelDataSetReadyCallback cb, BWChannelClosedCallback ccc)
        {
        }
        public void connect(Uri u, BWSession s, BWCompression.Mode cp)
        {
        }
        public void cancel()
        {
        }
        public bool useCmdCycles()
        {
            return false;
        }
        public BWChannelType getType()
        {
            return BWChannelType.none;
        }
        public BWCmdUnit getCurrentUnit()
        {
            return null;
        }
        public void pushRequest(BWCmdEntry ce)
        {
        }
        public bool hasPendingRequests()
        {
            return false;
        }
        #endregion
    }//eoc
}
