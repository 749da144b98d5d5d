/*
 * Wraps a Hashtable of process event parameters and gives typed access to it. Each property reads
 * its key, named by the EVT_PARAM_ and PARAM_ constants, and parses the stored value on every
 * call, using a default when the key is missing. An instance also tracks the dialog bound to the
 * process with a reference count, so one dialog can be shared between processes, and keeps popup
 * dialogs by id. The virtual cancel, back, select and closeRequest methods route user actions to
 * the owning BWSession through the controller.
 */
using System.Collections;
using System.Drawing;
using System;
using System.Collections.Generic;
namespace AlnoLio
{
    public class BWPrcInfo : ICloneable
    {
        /// <summary>
        /// Event type names; the EVT_PARAM_ constants below are keys into the argument table.
        /// </summary>
        public const string EVT_SESSION_STARTED = "sessionStarted";
        public const string EVT_SESSION_FINISHED = "sessionFinished";
        public const string EVT_PROCESS_CREATED = "processCreated";
        public const string EVT_PROCESS_STARTED = "processStarted";
        public const string EVT_PROCESS_FINISHED = "processFinished";
        public const string EVT_PROCESS_UPDATED = "processUpdated";
        public const string EVT_REQUEST_DATA = "requestData";
        public const string EVT_ERROR = "error";
        public const string EVT_COMMAND_CHANGED = "commandChanged";
        public const string EVT_DATA_AVAILABLE = "dataAvailable";

        public const string EVT_PARAM_DATA = "Data";
        public const string EVT_PARAM_START_TIME = "StartTime";
        public const string EVT_PARAM_CURRENT_STEP = "CurrentStep";
        public const string EVT_PARAM_STATE = "State";
        public const string EVT_PARAM_DATA_FMT = "DataFormat";
        public const string EVT_PARAM_PROC_NAME = "Name";
        public const string EVT_PARAM_DISP_NAME = "DisplayName";
        public const string EVT_PARAM_ERR_CODE = "ErrorCode";
        public const string EVT_PARAM_PID = "ID";
        public const string EVT_PARAM_PH = "Handle";
        public const string EVT_PARAM_GROUP_ID = "GroupID";
        public const string EVT_PARAM_MPH = "MasterHandle";
        public const string EVT_PARAM_SID = "SessionID";
        public const string EVT_PARAM_LEVEL = "Level";
        public const string EVT_PARAM_ERR_NAME = "ErrorName";
        public const string EVT_PARAM_ERR_DET = "ErrorDetails";
        public const string EVT_PARAM_ICON_SRC = "IconSrc";
        public const string EVT_PARAM_OVL_ICON_SRC = "OverlaySrc";
        public const string EVT_PARAM_NOTIFICATION = "Notification";
        public const string EVT_PARAM_IS_CURRENT = "Current";
        public const string EVT_PARAM_VISUALIZATION_HINTS = "VisualizationHints";

        /// <summary>
        /// Keys written by this class itself, through the Context, LastAccessTime, SubContext and
        /// SubHandle setters.
        /// </summary>
        public const string PARAM_CONTEXT = "Ctx";
        public const string PARAM_LAST_ACCESS_TIME = "ModifiedTime";
        public const string PARAM_SUB_CONTEXT = "SubCtx";
        public const string PARAM_SUB_HANDLE = "SubHandle";

        /// <summary>
        /// The caller's table is kept by reference, so setters write straight into it.
        /// </summary>
        protected Hashtable _args;
        private BWDialog _dialog = null;
        /// <summary>
        /// True when _dialog may also be bound to other processes; unrefDlg then disposes it only
        /// when its count reaches zero.
        /// </summary>
        private bool _isSharedDlg = false;
        private Dictionary<string, BWDialog> _popupDialogs = new Dictionary<string, BWDialog>();

        /// <summary>
        /// Any non-null value is returned through ToString; a missing key or a null value gives
        /// def.
        /// </summary>
        private string lookup(string id, string def)
        {
            object val = _args[id];
            if (val != null) return val.ToString();
            return def;
        }

        public BWPrcInfo(Hashtable args)
        {
            _args = args;
        }

        public BWDialog Dialog { get { return _dialog; } }
        /// <summary>
        /// Numeric properties use int.Parse, which throws FormatException when a stored value is
        /// not an integer; -1 marks a missing id or handle.
        /// </summary>
        public int SessionID { get { return int.Parse(lookup(EVT_PARAM_SID, "-1")); } }
        public int GSID { get { return int.Parse(lookup("gsid", "-1")); } }
        public int ProcessHandle { get { return int.Parse(lookup(EVT_PARAM_PH, "-1")); } }
        public int MasterHandle { get { return int.Parse(lookup(EVT_PARAM_MPH, "-1")); } }
        public string ProcessID { get { return lookup(EVT_PARAM_PID, String.Empty); } }
        public int Level { get { return int.Parse(lookup(EVT_PARAM_LEVEL, "0")); } }
        public int State { get { return int.Parse(lookup(EVT_PARAM_STATE, "-1")); } }
        public string PrcName { get { return lookup(EVT_PARAM_PROC_NAME, String.Empty); } }
        public string DspName
        {
            get
            {
                return lookup(EVT_PARAM_DISP_NAME, String.Empty);
            }
            set
            {
                _args[EVT_PARAM_DISP_NAME] = value;
            }
        }

        public string IconSrc { get { return lookup(EVT_PARAM_ICON_SRC, String.Empty); } }
        public string OvlIconSrc { get { return lookup(EVT_PARAM_OVL_ICON_SRC, String.Empty); } }
        public string GroupID { get { return lookup(EVT_PARAM_GROUP_ID, String.Empty); } }

        /// <summary>
        /// The stored value is parsed as milliseconds and multiplied by 10000 to get 100-nanosecond
        /// file-time ticks. With no value, or zero, the current time is returned.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                long t = long.Parse(lookup(EVT_PARAM_START_TIME, "0"));
                if (t > 0)
                {
                    DateTime d = DateTime.FromFileTime(t * 10000L);
                    return d.AddYears(369);   // 1601 -> 1970
                }
                return DateTime.Now;
            }
        }

        public string CurrentStep { get { return lookup(EVT_PARAM_CURRENT_STEP, String.Empty); } }

        public int Notification { get { return int.Parse(lookup(EVT_PARAM_NOTIFICATION, "0")); } }
        /// <summary>
        /// An absent value decodes to an empty array rather than null.
        /// </summary>
        public byte[] Data { get { return Convert.FromBase64String(lookup(EVT_PARAM_DATA, String.Empty)); } }
        public int DataFmt { get { return int.Parse(lookup(EVT_PARAM_DATA_FMT, "-1")); } }

        /// <summary>
        /// Example: session 3 and handle 12 give "UID_3_12"; both fall back to -1 when absent.
        /// </summary>
        public string UniqueID
        {
            get { return String.Format("UID_{0}_{1}", SessionID, ProcessHandle); }
        }

        /// <summary>
        /// Stored as "True" or "False" text, which bool.Parse reads regardless of case. Setting it
        /// to true also stamps LastAccessTime with the current time.
        /// </summary>
        public bool IsCurrent
        {
            get { return bool.Parse(lookup(EVT_PARAM_IS_CURRENT, "false")); }
            set
            {
                _args[EVT_PARAM_IS_CURRENT] = value.ToString();
                if (value)
                {
                    LastAccessTime = DateTime.Now;
                }
            }
        }
        /// <summary>
        /// Two-line text: the display name, then the handle and start time.
        /// </summary>
        public string Details { get { return String.Format("{0}\nPID:{1}, {2}", DspName, ProcessHandle, StartTime); } }


        /// <summary>
        /// Stored under "tag" in the same table, so Clone copies it and dispose clears it.
        /// </summary>
        public object Tag
        {
            get { return _args["tag"]; }
            set
            {
                if (_args.ContainsKey("tag")) _args.Remove("tag");
                _args["tag"] = value;
            }
        }
        public string Context
        {
            get { return lookup(PARAM_CONTEXT, String.Empty); }
            set { _args[PARAM_CONTEXT] = value; }
        }

        /// <summary>
        /// Kept as milliseconds on the file-time scale that StartTime also reads. A missing value
        /// returns the file-time origin converted to local time.
        /// </summary>
        public DateTime LastAccessTime
        {
            get
            {
                long t = long.Parse(lookup(PARAM_LAST_ACCESS_TIME, "0"));
                if (t > 0)
                {
                    return DateTime.FromFileTime(t * 10000L);
                }
                return DateTime.FromFileTime(0L);
            }
            set
            {
                long t = value.ToFileTime() / 10000L;
                _args[PARAM_LAST_ACCESS_TIME] = t.ToString();
            }
        }

        /// <summary>
        /// The setter stores the enum itself, and lookup turns it into text such as "hide,
        /// stateful", which Enum.TryParse reads back ignoring case. Missing or unparsable text
        /// gives none.
        /// </summary>
        public VisualizationHint VisualizationHints
        {
            get { VisualizationHint h; return Enum.TryParse(lookup(EVT_PARAM_VISUALIZATION_HINTS, null), true, out h) ? h : VisualizationHint.none; }
            set { _args[EVT_PARAM_VISUALIZATION_HINTS] = value; }
        }

        /// <summary>
        /// Falls back to Context when no sub-context is set, just as SubHandle falls back to the
        /// process handle, so callers get the main values until these are set.
        /// </summary>
        public string SubContext
        {
            get
            {
                return lookup(PARAM_SUB_CONTEXT, lookup(PARAM_CONTEXT, String.Empty));
            }
            set { _args[PARAM_SUB_CONTEXT] = value; }
        }
        public int SubHandle
        {
            get
            {
                return int.Parse(lookup(PARAM_SUB_HANDLE, lookup(EVT_PARAM_PH, "-1")));
            }
            set { _args[PARAM_SUB_HANDLE] = value.ToString(); }
        }

        public virtual bool IsLocal { get { return false; } }

        /// <summary>
        /// Flags combine; for example, hide | stateful is 3.
        /// </summary>
        [Flags]
        public enum VisualizationHint
        {
            none = 0,
            hide = 1,
            stateful = 2,
            container = 4,
            skipHistory = 8
        };

        /// <summary>
        /// Hashtable.Clone is shallow, so values are shared, and the copy starts without any dialog
        /// or popup bindings.
        /// </summary>
        public object Clone()
        {
            return new BWPrcInfo((Hashtable)_args.Clone());
        }

        public void assign(BWPrcInfo pi)
        {
            _args = pi._args;
            pi._dialog = _dialog;
            pi._isSharedDlg = _isSharedDlg;
            pi._popupDialogs = _popupDialogs;
        }

        /// <summary>
        /// Cancel always goes to the main session, whereas back goes to the current one.
        /// </summary>
        public virtual bool cancel(BWController c)
        {
            c.MainSession.postCmd("B_CAN");
            return true;
        }

        public virtual bool back(BWController c)
        {
            c.CurrentSession.postCmd("B_PRV");
            return false;
        }

        /// <summary>
        /// Does nothing when no session has the global id from the "gsid" parameter; otherwise the
        /// session is selected before the process within it.
        /// </summary>
        public virtual void select(BWController c)
        {
            BWSession s = c.getSessionByGlobalID(GSID);
            if (s != null)
            {
                c.selectSession(s);
                s.selectProcess(ProcessHandle);
            }
        }

        public bool isHidden()
        {
            return (VisualizationHints & VisualizationHint.hide) == VisualizationHint.hide;
        }

        /// <summary>
        /// A process shows as a tab when it is flagged as a container, or when it is top level
        /// (Level 0) and not hidden.
        /// </summary>
        public bool isTabItem()
        {
            return (hasState(VisualizationHint.container) || (Level == 0 && !isHidden()));
        }

        public bool hasState(VisualizationHint state)
        {
            // Checking none needs an equality test, since masking with 0 would match every value.
            if (state == VisualizationHint.none) return VisualizationHints == VisualizationHint.none;
            return (VisualizationHints & state) == state;
        }

        public bool supportsStatefulUI()
        {
            return (VisualizationHints & VisualizationHint.stateful) == VisualizationHint.stateful;
        }

        /// <summary>
        /// The dialog is re-activated only for visible processes that support a stateful UI.
        /// </summary>
        public virtual void activate(BWController c)
        {
            if (_dialog != null && !isHidden() && supportsStatefulUI())
            {
                _dialog.activate();
            }
        }

        public virtual void finished(BWController c)
        {

        }

        /// <summary>
        /// Asks the owning session to cancel this process; an unknown global id is ignored.
        /// </summary>
        public virtual void closeRequest(BWController c)
        {
            BWSession ses = c.getSessionByGlobalID(GSID);
            if (ses != null)
                ses.cancelProcess(ProcessHandle);
        }

        /// <summary>
        /// Without an overlay, or with one that failed to load, the base icon is returned as is.
        /// Otherwise both images are drawn onto a bitmap of at least 30×30. Example: a 16×16 base
        /// and a 10×10 overlay put the base centered at (7, 7) and the overlay in the bottom-right
        /// corner at (20, 20).
        /// </summary>
        public Image getImage(BWSession s)
        {
            Image imgBase = s.ImageCache.get(IconSrc);
            if (!string.IsNullOrEmpty(OvlIconSrc))
            {
                Image imgOvl = s.ImageCache.get(OvlIconSrc);
                if (imgOvl != null && imgOvl != BWImageMap.UnknownImage)
                {
                    int w = Math.Max(imgBase.Width, 30);
                    int h = Math.Max(imgBase.Height, 30);
                    Bitmap bm = new Bitmap(w, h);
                    Graphics g = Graphics.FromImage(bm);
                    w = (bm.Width - imgBase.Width) / 2;
                    h = (bm.Height - imgBase.Height) / 2;
                    g.DrawImageUnscaled(imgBase, w, h);
                    w = bm.Width - imgOvl.Width;
                    h = bm.Height - imgOvl.Height;
                    g.DrawImageUnscaled(imgOvl, w, h);
                    g.Dispose();
                    return bm;
                }
            }
            return imgBase;
        }

        /// <summary>
        /// An exclusively bound dialog is disposed at once; a shared one is disposed only when its
        /// count drops to zero or below. After disposal the field is cleared, while a shared dialog
        /// still counted elsewhere stays assigned here.
        /// </summary>
        internal void unrefDlg()
        {
            if (_dialog != null)
            {
                _dialog._prcRefCount--;
                if ((!_isSharedDlg) || _dialog._prcRefCount <= 0)
                {
                    _dialog.dispose(false);
                    _dialog = null;
                }
            }
        }

        /// <summary>
        /// Closes every popup and empties the table, so their ids can be registered again.
        /// </summary>
        internal void closePopupDlgs()
        {
            foreach (BWDialog pd in _popupDialogs.Values)
            {
                pd.close();
            }
            _popupDialogs.Clear();
        }

        /// <summary>
        /// A missing id raises KeyNotFoundException, and a null id also throws; both fall back to
        /// the main dialog.
        /// </summary>
        internal BWDialog lookupDialog(string id)
        {
            try { return _popupDialogs[id]; }
            catch (Exception ) { return _dialog; }
        }

        /// <summary>
        /// The previous dialog is released before the new one is counted, so an instance holds at
        /// most one reference.
        /// </summary>
        internal void refDlg(BWDialog dlg, bool shared)
        {
            unrefDlg();
            dlg._prcRefCount++;
            _dialog = dlg;
            _isSharedDlg = shared;
        }

        /// <summary>
        /// Returns false and keeps the existing entry when the id is already registered.
        /// </summary>
        internal bool registerPopupDlg(string id, BWDialog dlg)
        {
            if (_popupDialogs.ContainsKey(id))
            {
                return false;
            }
            else
            {
                _popupDialogs.Add(id, dlg);
                return true;
            }
        }

        internal bool unregisterPopupDlg(string id)
        {
            if (_popupDialogs.ContainsKey(id))
            {
                _popupDialogs.Remove(id);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True if any registered popup is modal.
        /// </summary>
        public bool isModalPopup()
        {
            foreach (BWDialog dlg in _popupDialogs.Values)
            {
                if (dlg.modal) return true;
            }
            return false;
        }

        /// <summary>
        /// Releases the dialog and closes popups before clearing the argument table, which also
        /// empties it for any other holder of the same table.
        /// </summary>
        public void dispose()
        {
            unrefDlg();
            closePopupDlgs();
            if (_args != null)
            {
                _args.Clear();
            }
        }
    }
}
