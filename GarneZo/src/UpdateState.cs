/*
 * Carries one update status report: a kind from StateType, a message, progress counters and three
 * flags. Constructors fill progressively more fields, each chaining to the shorter one, and ToXml,
 * FromXml, GetXmlText and FromXmlText convert a report to an update-state element or text and
 * back.
 */
using System;
using System.Text;
using BWXmlEx;
using System.IO;

namespace GarneZo {
    /// <summary>
    /// 升级状态。
    /// </summary>
    public class UpdateState : BWXmlObject {

        /// <summary>
        /// Most kinds occupy the high byte in steps of 0x01000000, while FatalExit, Download,
        /// StopDownload and Shutdown use the low values 0 to 3, so every member has a distinct
        /// value.
        /// </summary>
        public enum StateType {
            Warning = 0x02000000,
            User = 0x03000000,
            Info = 0x04000000,
            FatalExit = 0x00000000,
            Download = 0x00000001,
            StopDownload = 0x00000002,
            Shutdown = 0x00000003,
            Error = 0x01000000,
            FilesInUse = 0x05000000,
            ResolveSource = 0x06000000,
            OutOfDiskSpace = 0x07000000,
            ActionStart = 0x08000000,
            ActionData = 0x09000000,
            Progress = 0x0A000000,
            CommonData = 0x0B000000,
            Initialize = 0x0C000000,
            Terminate = 0x0D000000,
            ShowDialog = 0x0E000000,
            RMFilesInUse = 0x19000000,
            InstallStart = 0x1A000000,
            InstallEnd = 0x1B000000
        };

        private string _state;
        private int _progress;
        private int _totalProgress;
        private bool _forwardProgress;
        private bool _scriptInProgress;
        private bool _enableActionData;
        /// <summary>
        /// Defaults to Info when a constructor does not name a kind.
        /// </summary>
        private StateType _stype = StateType.Info;

        public UpdateState() {
        }

        public UpdateState(StateType stype, String state) {
            _stype = stype;
            _state = state;
        }

        public UpdateState(StateType stype, String state, int progress) :
            this(stype, state) {
            _progress = progress;
        }

        /// <summary>
        /// The action-data flag is left to its property, as no constructor sets it.
        /// </summary>
        public UpdateState(StateType stype, String state, int progress, int totalProgress, bool forwardProgress, bool scriptInProgress) :
            this(stype, state, progress) {
            _totalProgress = totalProgress;
            _forwardProgress = forwardProgress;
            _scriptInProgress = scriptInProgress;
        }

        public StateType Stype {
            get {
                return _stype;
            }
            set {
                _stype = value;
            }
        }

        public string State {
            get {
                return _state;
            }
            set {
                _state = value;
            }
        }

        public int Progress {
            get {
                return _progress;
            }
            set {
                _progress = value;
            }
        }

        public int TotalProgress {
            get {
                return _totalProgress;
            }
            set {
                _totalProgress = value;
            }
        }

        public bool ForwardProgress {
            get {
                return _forwardProgress;
            }
            set {
                _forwardProgress = value;
            }
        }

        public bool ScriptInProgress {
            get {
                return _scriptInProgress;
            }
            set {
                _scriptInProgress = value;
            }
        }

        public bool EnableActionData {
            get {
                return _enableActionData;
            }
            set {
                _enableActionData = value;
            }
        }

        public string GetXmlText() {
            BWXmlWriter writer = new BWXmlWriter();
            string s = null;
            using (MemoryStream ms = new MemoryStream()) {
                // As in the other GetXmlText methods, the writer records the element before
                // emitting it into ms, which is rewound and decoded with BWXml.DEFAULT_ENCODING.
                ToXml(writer);
                writer.ToXml(ms, false);
                ms.Position = 0;
                s = (new StreamReader(ms, BWXml.DEFAULT_ENCODING)).ReadToEnd();
            }
            return s;
        }

        private static System.IO.Stream GenerateStreamFromString(string s) {
            // Uses StreamWriter's default UTF-8 encoding and rewinds the stream to the start.
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public static UpdateState FromXmlText(string text) {
            BWXmlReader reader = new BWXmlReader();
            UpdateState state = null;
            using (Stream stream = GenerateStreamFromString(text)) {
                // Only update-state is mapped; the first object parsed from text is returned as
                // the state.
                reader.Map("update-state", typeof(UpdateState));
                reader.ParseXML(text, false);
                state = (UpdateState) reader.GetObjects()[0];
            }
            return state;
        }

        public void FromXml(BWXmlInput inp) {
            _state = inp.GetString("state");
            _progress = inp.GetInt("progress");
            _totalProgress = inp.GetInt("total-progress");
            _forwardProgress = inp.GetBoolean("forward-progress");
            _scriptInProgress = inp.GetBoolean("script-in-progress");
            _enableActionData = inp.GetBoolean("enable-action-data");
            // The stored integer is cast back to StateType; a number not in the enum still casts
            // without error, so callers may see unnamed kinds.
            _stype = (StateType) inp.GetInt("stype");
        }

        public void ToXml(BWXmlOutput outp) {
            outp.BeginElement("update-state");
            outp.SetAttr("state", _state);
            // Progress and total-progress are plain integers; nothing here checks that progress
            // stays within the total.
            outp.SetAttr("progress", _progress);
            outp.SetAttr("total-progress", _totalProgress);
            outp.SetAttr("forward-progress", _forwardProgress);
            outp.SetAttr("script-in-progress", _scriptInProgress);
            outp.SetAttr("enable-action-data", _enableActionData);
            // Written as its integer value, for example 0x0A000000 for Progress, which FromXml
            // casts back.
            outp.SetAttr("stype", (int) _stype);
            outp.EndElement();
        }
    }
}
