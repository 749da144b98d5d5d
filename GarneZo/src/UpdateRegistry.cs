/*
 * Keeps the registry of update projects for this machine or user and persists it as an XML file in
 * a per-context configuration directory. GetInstance caches one shared instance loaded from that
 * file, Refresh adds or replaces a project by upgrade code and saves at once, and Load, Save,
 * FromXmlText and GetXmlText convert between the object, the file and text. Current is an index
 * into the project array, with -1 meaning none, and Refresh points it at the project it touched.
 */
using System;
using System.IO;
using System.ServiceProcess;
using BWXmlEx;

namespace GarneZo {
    /// <summary>
    /// 在线升级配置数据。
    /// </summary>
    public class UpdateRegistry : BWXmlObject {

        public const String CUSTOMER_NAME = "NORRELIX";
        public const String PRODUCT_NAME = "B-Updater";
        public const String FILE_NAME = "UpdateRegistry.xml";

        private static UpdateRegistry _instance;
        private static bool _userCtx = false;
        private UpdateProjectSet _updateProjectSet;
        private int _current = -1;

        public UpdateRegistry() {
            // Starting with an empty set lets ToXml, which calls UpdateProjectSet.ToXml without a
            // null check, work on a fresh registry.
            UpdateProjectSet = new UpdateProjectSet();
        }

        public static UpdateRegistry GetInstance(bool userCtx) {
            _userCtx = userCtx;
            // The first call decides which file is loaded; later calls return that same instance
            // whatever userCtx they pass.
            if (_instance == null) {
                _instance = Load(userCtx);
                // Load returns null when reading fails, in which case an empty registry is used
                // instead.
                _instance = (_instance == null) ? new UpdateRegistry() : _instance;
            }
            return _instance;
        }

        public static String GetConfigDir(bool userCtx) {
            try {
                // 配置参数存储地址：用户上下文用 ApplicationData，否则用 CommonApplicationData。
                string root = ((userCtx ? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) + @"/" + CUSTOMER_NAME).Replace('/', Path.DirectorySeparatorChar);
                if (!Directory.Exists(root)) {
                    Directory.CreateDirectory(root);
                }
                // For example, a user context gives ApplicationData, then CUSTOMER_NAME, then
                // PRODUCT_NAME with Single appended, while the machine context uses
                // CommonApplicationData and no suffix.
                string productDir = (root + @"/" + PRODUCT_NAME + (userCtx ? "Single" : "")).Replace('/', Path.DirectorySeparatorChar);
                if (!Directory.Exists(productDir)) {
                    Directory.CreateDirectory(productDir);
                }
                return productDir;
            }
            catch (Exception e) {
                // If a directory cannot be created, the bare ApplicationData folder is returned
                // instead, even for the machine context.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
        }

        public static string GetConfigFileName(bool userCtx) {
            try {
                return (GetConfigDir(userCtx) + @"/" + FILE_NAME).Replace('/', Path.DirectorySeparatorChar);
            }
            catch (Exception e) {
                // Falls back to the bare file name, which resolves against the current working
                // directory.
                return FILE_NAME;
            }
        }

        public int Current {
            get {
                return _current;
            }
            set {
                _current = value;
            }
        }

        public UpdateProject CurrentUpdateProject {
            get {
                // Any value above -1 must be a valid index into UpdateProjects, as it is not
                // range-checked.
                if (_current > -1) {
                    return UpdateProjectSet.UpdateProjects[_current];
                }
                return null;
            }
        }

        public UpdateProjectSet UpdateProjectSet {
            get {
                return _updateProjectSet;
            }
            set {
                _updateProjectSet = value;
            }
        }

        public void FromXml(BWXmlInput inp) {
            _current = inp.GetInt("current");
            // If several project sets appear the last one wins; without one, the set already held
            // is kept.
            foreach (object o in inp.GetObjects()) {
                if (o is UpdateProjectSet) {
                    _updateProjectSet = (UpdateProjectSet)o;
                }
            }
        }

        public void ToXml(BWXmlOutput outp) {
            outp.BeginElement("update-registry");
            outp.SetAttr("current", _current);
            UpdateProjectSet.ToXml(outp);
            outp.EndElement();
        }

        /// <summary>
        /// 刷新指定更新项目。
        /// </summary>
        /// <returns></returns>
        public UpdateRegistry Refresh(UpdateProject updateProject, bool userCtx) {
            // An empty or null upgrade code changes nothing and saves nothing.
            if (!String.IsNullOrEmpty(updateProject.ProductUpgradeCode)) {
                Current = -1;
                if (UpdateProjectSet == null) {
                    UpdateProjectSet = new UpdateProjectSet();
                }
                if (UpdateProjectSet.UpdateProjects == null) {
                    UpdateProjectSet.UpdateProjects = new UpdateProject[0];
                }
                for (int i = 0; i < UpdateProjectSet.UpdateProjects.Length; i++) {
                    // Each stored project needs a non-null ProductUpgradeCode, since Equals is
                    // called on it.
                    if (UpdateProjectSet.UpdateProjects[i].ProductUpgradeCode.Equals(updateProject.ProductUpgradeCode)) {
                        Current = i;
                        break;
                    }
                }
                if (Current > -1) { // overwriting
                    UpdateProjectSet.UpdateProjects[Current] = updateProject;
                }
                else { // appending item at the beginning
                    // For example, with projects A and B, refreshing C gives C, A, B with Current
                    // 0, while refreshing B replaces it in place with Current 1.
                    UpdateProject[] ups = new UpdateProject[UpdateProjectSet.UpdateProjects.Length + 1];
                    ups[0] = updateProject;
                    Current = 0;
                    for (int i = 1; i < ups.Length; i++) {
                        ups[i] = UpdateProjectSet.UpdateProjects[i - 1];
                    }
                    UpdateProjectSet.UpdateProjects = ups;
                }
                Save(userCtx);
            }
            return this;
        }

        public static UpdateRegistry Load(bool userCtx) {
            return Load(GetConfigFileName(userCtx));
        }

        public static UpdateRegistry Load(string configFileName) {
            // A missing file yields an empty registry, while a file that fails to open or parse
            // yields null.
            if (!File.Exists(configFileName)) {
                return new UpdateRegistry();
            }
            UpdateRegistry ret = null;
            try {
                BWXmlReader reader = new BWXmlReader();
                using (FileStream fs = new FileStream(configFileName, FileMode.Open)) {
                    // All three element names must be mapped so nested elements become registry,
                    // set and project objects.
                    reader.Map("update-registry", typeof(UpdateRegistry));
                    reader.Map("update-projects", typeof(UpdateProjectSet));
                    reader.Map("update-project", typeof(UpdateProject));
                    reader.ParseXML(fs, false);
                    ret = (UpdateRegistry) reader.GetObjects()[0];
                }
            }
            catch (Exception ioe) {
                ret = null;
            }
            return ret;
        }

        private static System.IO.Stream GenerateStreamFromString(string s) {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        public static UpdateRegistry FromXmlText(string text) {
            BWXmlReader reader = new BWXmlReader();
            UpdateRegistry registry = null;
            using (Stream stream = GenerateStreamFromString(text)) {
                reader.Map("update-registry", typeof(UpdateRegistry));
                reader.Map("update-projects", typeof(UpdateProjectSet));
                reader.Map("update-project", typeof(UpdateProject));
                // Parses text with the same three mappings as Load and returns the first object as
                // the registry.
                reader.ParseXML(text, false);
                registry = (UpdateRegistry) reader.GetObjects()[0];
            }
            return registry;
        }

        public string GetXmlText() {
            BWXmlWriter writer = new BWXmlWriter();
            string s = null;
            using (MemoryStream ms = new MemoryStream()) {
                ToXml(writer);
                writer.ToXml(ms, false);
                ms.Position = 0;
                s = (new StreamReader(ms, BWXml.DEFAULT_ENCODING)).ReadToEnd();
            }
            return s;
        }

        public bool Save(bool userCtx) {
            BWXmlWriter writer = new BWXmlWriter();
            bool ret = false;
            // FileMode.Create replaces any existing file; failures throw rather than returning
            // false.
            using (FileStream fs = new FileStream(GetConfigFileName(userCtx), FileMode.Create)) {
                ToXml(writer);
                writer.ToXml(fs, false);
                ret = true;
            }
            return ret;
        }
    }
}
