/*
 * Describes one updatable product: its upgrade code, download location and credentials, executable
 * and arguments, version, CRC and flags. FromXml and ToXml map these fields to attributes of an
 * update-project element, and GetXmlText and FromXmlText turn a whole project into text and back
 * through the BWXml reader and writer. GetProcess, StopProcess and StartProcess share the _pid
 * field: StartProcess records the id it started, GetProcess uses it to find the running process,
 * and StopProcess resets it to -1 once that process has exited.
 */
using System;
using System.IO;
using System.Text;
using BWXmlEx;
using System.Threading;
using System.Diagnostics;

namespace GarneZo {
    /// <summary>
    /// 更新工程。
    /// </summary>
    public class UpdateProject : BWXmlObject {

        private String _productUpgradeCode;
        private bool _isPatch;
        private long _fileSize;
        private String _upgrUrl;
        private String _upgrUsr;
        private String _upgrPwd;
        private String _zipPwd;
        private String _cmdLine;
        private String _args; // parameter after starting the application 
        private String _updateArgs; // parameter for the update stub itself.  
        private String _description;
        private String _productCode;
        private String _name;
        private String _version;
        private String _crc;
        private bool _quiet;
        private bool _interactive;
        /// <summary>
        /// Set to the time of construction; FromXml overwrites it with the stored install-date.
        /// </summary>
        private DateTime _installDate = DateTime.Now;
        /// <summary>
        /// Process id: -1 means none known, 0 makes GetProcess search by command line, and a value
        /// above 0 is looked up directly. Neither ToXml nor FromXml carries it.
        /// </summary>
        private int _pid = -1;

        public UpdateProject() {

        }

        public UpdateProject(string productUpgradeCode) {
            _productUpgradeCode = productUpgradeCode;
        }

        public UpdateProject(string productUpgradeCode, string cmdLine) {
            _productUpgradeCode = productUpgradeCode;
            _cmdLine = cmdLine;
        }

        public string ProductUpgradeCode {
            get { return _productUpgradeCode; }
            set { _productUpgradeCode = value; }
        }

        public bool IsPatch {
            get { return _isPatch; }
            set { _isPatch = value; }
        }

        public long FileSize {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        public string UpgrUrl {
            get { return _upgrUrl; }
            set { _upgrUrl = value; }
        }

        public string UpgrUsr {
            get { return _upgrUsr; }
            set { _upgrUsr = value; }
        }

        public string UpgrPwd {
            get { return _upgrPwd; }
            set { _upgrPwd = value; }
        }

        public string ZipPwd {
            get { return _zipPwd; }
            set { _zipPwd = value; }
        }

        public string CmdLine {
            get { return _cmdLine; }
            set { _cmdLine = value; }
        }

        public string Args {
            get { return _args; }
            set { _args = value; }
        }

        public string UpdateArgs {
            get {
                // Never returns null, so callers can use the value directly; ToXml still writes
                // the raw field, which may be null.
                if (_updateArgs != null) {
                    return _updateArgs;
                }
                else {
                    return "";
                }
            }
            set { _updateArgs = value; }
        }

        public int Pid {
            get { return _pid; }
            set { _pid = value; }
        }

        public string Description {
            get { return _description; }
            set { _description = value; }
        }

        public string ProductCode {
            get { return _productCode; }
            set { _productCode = value; }
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public string Version {
            get { return _version; }
            set { _version = value; }
        }

        public string Crc {
            get { return _crc; }
            set { _crc = value; }
        }

        public bool Quiet {
            get { return _quiet; }
            set {
                // Turning Quiet on forces Interactive off; turning it off leaves Interactive as it
                // is, so setting Quiet true and then false does not bring Interactive back.
                Interactive = !value && Interactive;
                _quiet = value;
            }
        }

        public bool Interactive {
            get { return _interactive; }
            set { _interactive = value; }
        }

        public DateTime InstallDate {
            get { return _installDate; }
            set { _installDate = value; }
        }

        public Process GetProcess() {
            // With the default -1 the lookup ends here, so the command-line search below runs only
            // when Pid is exactly 0.
            if (_pid < 0) {
                return null;
            }
            if (_pid > 0) {
                Process process = null;
                try {
                    // Throws when no process has that id; the catch turns that into a null result.
                    process = System.Diagnostics.Process.GetProcessById(_pid);
                }
                catch (Exception) {
                }
                return process;
            }
            if (_cmdLine != null) {
                Process[] processes = System.Diagnostics.Process.GetProcesses();
                foreach (Process toTest in processes) {
                    try {
                        string fileName = toTest.MainModule.FileName;
                        // Compares the main module path case-insensitively under the current
                        // culture, so CmdLine must hold the full executable path to match.
                        if (StringComparer.CurrentCultureIgnoreCase.Equals(fileName, _cmdLine)) {
                            return toTest;
                        }
                    }
                    catch (System.ComponentModel.Win32Exception) { // likely not have the privilege to inspect this process
                    }
                    catch (Exception) {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 杀掉指定进程，最多等待3秒。
        /// </summary>
        /// <param name="process"></param>
        /// <returns></returns>
        public bool StopProcess(Process process) {
            if (process != null) {
                process.Kill();
                // Polls up to 10 times, 300 ms apart, for about 3 seconds; if the process is still
                // running after that, returns false and keeps _pid.
                for (int i = 0; i < 10; i++) {
                    process.Refresh();
                    if (process.HasExited) {
                        _pid = -1;
                        return true;
                    }
                    Thread.Sleep(300);
                }
                return false;
            }
            // A null process counts as already stopped.
            return true;
        }

        /// <summary>
        /// 按当前配置，启动进程。
        /// </summary>
        /// <returns></returns>
        public bool StartProcess() {
            bool ret = false;
            if (_cmdLine != null) {
                Process process = new Process();
                ProcessStartInfo pi = new ProcessStartInfo();
                pi.FileName = _cmdLine;
                pi.Arguments = _args;
                process.StartInfo = pi;
                // Assigns and tests in one step; the id is kept only when Start reports a new
                // process, and without CmdLine nothing starts and false is returned.
                if (ret = process.Start()) {
                    _pid = process.Id;
                }
            }
            return ret;
        }

        public string GetXmlText() {
            BWXmlWriter writer = new BWXmlWriter();
            string s = null;
            // The element is first recorded into the writer, then the writer emits it into ms,
            // which is rewound and read back with BWXml.DEFAULT_ENCODING.
            using (MemoryStream ms = new MemoryStream()) {
                ToXml(writer);
                writer.ToXml(ms, false);
                ms.Position = 0;
                s = (new StreamReader(ms, BWXml.DEFAULT_ENCODING)).ReadToEnd();
            }
            return s;
        }

        private static Stream GenerateStreamFromString(string s) {
            // Writes s with StreamWriter's default UTF-8 encoding and rewinds so reading starts at
            // the first byte; disposing the writer would also close the stream, so it is left
            // open.
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public static UpdateProject FromXmlText(string text) {
            BWXmlReader reader = new BWXmlReader();
            UpdateProject up = null;
            using (Stream stream = GenerateStreamFromString(text)) {
                // Mapping the element name to the type lets the reader build UpdateProject
                // objects; the first object it returns is taken as the result.
                reader.Map("update-project", typeof(UpdateProject));
                reader.ParseXML(text, false);
                up = (UpdateProject) reader.GetObjects()[0];
            }
            return up;
        }

        /// <summary>
        /// Reads the attributes ToXml writes; _quiet is set directly rather than through the Quiet
        /// setter, so Interactive is neither cleared nor read here.
        /// </summary>
        public void FromXml(BWXmlInput inp) {
            _productCode = inp.GetString("product-code");
            _upgrUrl = inp.GetString("upgr-url");
            _upgrUsr = inp.GetString("upgr-usr");
            _upgrPwd = inp.GetString("upgr-pwd");
            _zipPwd = inp.GetString("zip-pwd");
            _cmdLine = inp.GetString("cmd-line");
            _args = inp.GetString("args");
            _updateArgs = inp.GetString("update-args");
            _description = inp.GetString("description");
            _productUpgradeCode = inp.GetString("product-upgrade-code");
            _isPatch = inp.GetBoolean("is-patch");
            _fileSize = inp.GetLong("file-size");
            _name = inp.GetString("name");
            _version = inp.GetString("version");
            _crc = inp.GetString("crc");
            _quiet = inp.GetBoolean("quiet");
            _installDate = inp.GetDate("install-date");
        }

        public void ToXml(BWXmlOutput outp) {
            // Attribute names must stay the same as the keys FromXml reads, or values are lost on
            // a round trip.
            outp.BeginElement("update-project");
            outp.SetAttr("product-code", _productCode);
            outp.SetAttr("upgr-url", _upgrUrl);
            outp.SetAttr("upgr-usr", _upgrUsr);
            outp.SetAttr("upgr-pwd", _upgrPwd);
            outp.SetAttr("zip-pwd", _zipPwd);
            outp.SetAttr("cmd-line", _cmdLine);
            outp.SetAttr("args", _args);
            outp.SetAttr("update-args", _updateArgs);
            outp.SetAttr("description", _description);
            outp.SetAttr("product-upgrade-code", _productUpgradeCode);
            outp.SetAttr("is-patch", _isPatch);
            outp.SetAttr("file-size", _fileSize);
            outp.SetAttr("name", _name);
            outp.SetAttr("version", _version);
            outp.SetAttr("crc", _crc);
            outp.SetAttr("quiet", _quiet);
            outp.SetAttr("install-date", _installDate);
            outp.EndElement();
        }

    }
}
