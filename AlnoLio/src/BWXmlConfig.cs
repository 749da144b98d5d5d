/*
 * Loads named configuration documents from a chain of directories, from zip archives, or from
 * embedded resources, and registers named instances in a shared dictionary. The static constructor
 * sets the search directories and then reads a bootstrap config whose entries can redirect them,
 * so later configs load from the redirected place. reload fills the document, replaces $variables
 * from a target section chosen by an environment variable, and runs an optional init delegate; a
 * file with a watch attribute is polled by a timer that reloads it on change. Typed getters read
 * element text by path, expand {…} variables and convert the text. Resource helpers turn keys into
 * files, embedded resources, or copies written to the resource directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Timers;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace AlnoLio
{
  public class BWXmlConfig
  {
    private static string BW_CUSTOM_PATH;
    private static string BW_BIN_PATH;
    /// <summary>
    /// Directories, each ending in a separator, searched in order for name.config and then
    /// name.bca; the file name is appended directly to each entry.
    /// </summary>
    private static string[] CFG_LOAD_CHAIN;
    /// <summary>
    /// Save directories; overrideDefaultPaths stores them in the reverse of the load order.
    /// </summary>
    private static string[] CFG_SAVE_CHAIN;
    private const string CFG_EXT = ".config";
    private const string ARC_EXT = ".bca";
    private const string CFG_RES_ASM = "BSCfgRes";
    private const string PWD_ARC = "<ARCHIVE_PASSWORD>";
    public static CultureInfo DEFAULT_CONFIG_CULTURE;
    /// <summary>
    /// Registry keyed by config name; constructors add to it and log an error instead of replacing
    /// an existing key, and getConfig returns the stored instance for a known key.
    /// </summary>
    public static Dictionary<string, BWXmlConfig> AllConfigs;
    private XmlDocument _doc;
    private XmlElement _docElem;
    private string _fName;
    private string _resName;
    private Type _fType;
    private bool _crypt;
    /// <summary>
    /// Matches $ followed by letters and digits and captures the name as vn, e.g. "$root/logs"
    /// captures "root".
    /// </summary>
    private static Regex _vre;
    private static string CURRENT_RESOURCE;
    /// <summary>
    /// Matches text that starts with ././ and continues with dots, slashes, word characters or ')';
    /// it finds references to embedded resources inside text resources.
    /// </summary>
    private static Regex RESOURCE_EXPRESSION;

    public static string DefaultLocation
    {
      get
      {
        // Reports only the first load directory, even after overrideDefaultPaths has set several.
        return CFG_LOAD_CHAIN[0];
      }
    }

    static BWXmlConfig()
    {
      BW_CUSTOM_PATH = Environment.GetEnvironmentVariable("BWCustomConfig");
      BW_BIN_PATH = BWIOServiceProxy.Default.getClientBinDir();
      DEFAULT_CONFIG_CULTURE = CultureInfo.CreateSpecificCulture("en-us");
      AllConfigs = new Dictionary<string, BWXmlConfig>();
      _vre = new Regex("\\$(?<vn>[a-zA-Z0-9]+)");
      CURRENT_RESOURCE = "././";
      RESOURCE_EXPRESSION = new Regex("\\./\\./([\\./\\w)])+");
      if (!Directory.Exists(BWConst.USER_DATA_PATH))
        Directory.CreateDirectory(BWConst.USER_DATA_PATH);
      CFG_LOAD_CHAIN = new string[1]
      {
        BW_BIN_PATH + Path.DirectorySeparatorChar
      };
      CFG_SAVE_CHAIN = new string[1]
      {
        BW_BIN_PATH + Path.DirectorySeparatorChar
      };
      // overrideDefaults constructs a config, which searches CFG_LOAD_CHAIN and registers itself
      // in AllConfigs, so both must be initialized above before this call.
      BWXmlConfig.overrideDefaults();
    }

    /// <summary>
    /// Precedence is custom/resourcepath, then initial/path, then a fallback; each branch rewrites
    /// only the first entry of both chains.
    /// </summary>
    private static void overrideDefaults()
    {
      BWXmlConfig bwXmlConfig = new BWXmlConfig("BWConfig");
      string resourcePath = bwXmlConfig.getValue("", "custom", "resourcepath");
      string initialPath = bwXmlConfig.getValue("", "initial", "path");
      if (!string.IsNullOrEmpty(resourcePath))
      {
        // A relative resourcepath is resolved against the current directory, while an absolute one
        // comes back from Path.Combine unchanged.
        string resourceDir = Path.Combine(Directory.GetCurrentDirectory(), resourcePath);
        BWXmlConfig.CFG_LOAD_CHAIN[0] = resourceDir + Path.DirectorySeparatorChar;
        BWXmlConfig.CFG_SAVE_CHAIN[0] = resourceDir + Path.DirectorySeparatorChar;
        // The chains point at resourceDir even when it does not exist; only adding it to the
        // assembly probing path is skipped.
        if (!Directory.Exists(resourceDir))
          return;
        AppDomain.CurrentDomain.AppendPrivatePath(resourceDir);
      }
      else if (!string.IsNullOrEmpty(initialPath))
      {
        // The tokens @USER, @CUSTOM, @BIN and @CURRENT, compared without regard to case, select a
        // known directory; any other value is a literal path whose '/' becomes the platform
        // separator.
        if (BWSysUtils.equalsIgnoreCase(initialPath, "@USER"))
          initialPath = BWConst.USER_DATA_PATH;
        else if (BWSysUtils.equalsIgnoreCase(initialPath, "@CUSTOM"))
          initialPath = BWXmlConfig.BW_CUSTOM_PATH;
        else if (BWSysUtils.equalsIgnoreCase(initialPath, "@BIN"))
          initialPath = BWXmlConfig.BW_BIN_PATH;
        else if (BWSysUtils.equalsIgnoreCase(initialPath, "@CURRENT"))
          initialPath = Directory.GetCurrentDirectory();
        else
          initialPath = initialPath.Replace('/', Path.DirectorySeparatorChar);
        BWXmlConfig.CFG_LOAD_CHAIN[0] = initialPath + Path.DirectorySeparatorChar;
        BWXmlConfig.CFG_SAVE_CHAIN[0] = initialPath + Path.DirectorySeparatorChar;
      }
      else
      {
        // With neither setting, the binary directory stays in effect when it exists; otherwise the
        // calling path is used.
        if (Directory.Exists(BWXmlConfig.BW_BIN_PATH))
          return;
        string callingPath = BWRuntime.CallingPath;
        BWXmlConfig.CFG_LOAD_CHAIN[0] = callingPath + Path.DirectorySeparatorChar;
        BWXmlConfig.CFG_SAVE_CHAIN[0] = callingPath + Path.DirectorySeparatorChar;
      }
    }

    /// <summary>
    /// Replaces both chains: loads search the directories in the given order and saves use the
    /// reverse, e.g. dirs {A, B} give load {A+sep, B+sep} and save {B+sep, A+sep}.
    /// </summary>
    public static void overrideDefaultPaths(params string[] dirs)
    {
      string[] loadChain = new string[dirs.Length];
      for (int index = 0; index < dirs.Length; ++index)
      {
        loadChain[index] = dirs[index] + Path.DirectorySeparatorChar;
      }
      string[] saveChain = new string[dirs.Length];
      for (int index = dirs.Length - 1; index > -1; --index)
      {
        saveChain[dirs.Length - 1 - index] = dirs[index] + Path.DirectorySeparatorChar;
      }
      BWXmlConfig.CFG_LOAD_CHAIN = loadChain;
      BWXmlConfig.CFG_SAVE_CHAIN = saveChain;
    }

    public XmlElement DocElement
    {
      get
      {
        return this._docElem;
      }
    }

    public BWXmlConfig(string name) : this((Type) null, name, false, null)
    {
    }

    private Timer _timer = null;

    private DateTime _lastWriteTime = DateTime.MinValue;

    private XmlConfigInitDelegate _cfgInitDelegate = null;

    /// <summary>
    /// Used by the namespace/section getConfig overload: fName is both the registry key and the
    /// file name, and rName is the embedded resource read when no file is found.
    /// </summary>
    private BWXmlConfig(string fName, string rName, bool crypt, XmlConfigInitDelegate d)
    {
      this._crypt = crypt;
      this._fType = null;
      this._fName = fName;
      this._cfgInitDelegate = d;
      this._resName = rName;
      this.reload();
      // Registration happens after reload, so the init delegate has already run before the
      // instance appears in AllConfigs; a duplicate key keeps the first instance and only logs an
      // error.
      if (!BWXmlConfig.AllConfigs.ContainsKey(this._fName))
        BWXmlConfig.AllConfigs.Add(this._fName, this);
      else
        BWLog.error("Multiple config definition: " + this._fName);
    }

    public BWXmlConfig(Type t, string name, bool crypt, XmlConfigInitDelegate d)
    {
      this._cfgInitDelegate = d;
      this._crypt = crypt;
      this._fName = name;
      this._fType = t;
      this.reload();
      // A null name skips registration, so getConfig never returns this instance.
      if (!(name != null))
        return;
      if (!BWXmlConfig.AllConfigs.ContainsKey(name))
        BWXmlConfig.AllConfigs.Add(name, this);
      else
        BWLog.error("Multiple config definition: " + name);
    }

    /// <summary>
    /// Wraps an existing element without loading, target substitution or registration; update calls
    /// applyClientTarget itself.
    /// </summary>
    public BWXmlConfig(XmlElement docElement)
    {
      this._doc = docElement.OwnerDocument;
      this._docElem = docElement;
    }

    /// <summary>
    /// For a name that is already registered, the init delegate runs again on the cached instance;
    /// otherwise the new instance runs it during reload.
    /// </summary>
    public static BWXmlConfig getConfig(Type t, string name, bool crypt, XmlConfigInitDelegate d)
    {
      if (name != null && BWXmlConfig.AllConfigs.ContainsKey(name))
      {
        BWXmlConfig bwXmlConfig = BWXmlConfig.AllConfigs[name];
        if (d != null)
          d(bwXmlConfig);
        return bwXmlConfig;
      }
      return new BWXmlConfig(t, name, crypt, d);
    }

    public static BWXmlConfig getConfig(string section, bool crypt, XmlConfigInitDelegate d)
    {
      // GetCallingAssembly here yields the assembly that called this overload, so the namespace
      // comes from the caller.
      string callingNs = BWRuntime.getCallingNS(Assembly.GetCallingAssembly());
      return BWXmlConfig.getConfig(callingNs, section, crypt, d);
    }

    public static BWXmlConfig getConfig(string ns, string section, bool crypt = false, XmlConfigInitDelegate d = null)
    {
      // Namespace and section are joined with '_', e.g. ns "App" and section "Grid" give the key
      // "App_Grid" and the resource name "AppRes.Config_Grid".
      string key = string.Format("{0}_{1}", ns, section);
      if (key != null && BWXmlConfig.AllConfigs.ContainsKey(key))
      {
        BWXmlConfig cfg = BWXmlConfig.AllConfigs[key];
        if (d != null)
          d(cfg);
        return cfg;
      }
      string resName = string.Format("{0}Res.Config_{1}", ns, section);
      return new BWXmlConfig(key, resName, crypt, d);
    }

    /// <summary>
    /// Puts the element into the config whose key equals its name attribute, or registers a new
    /// wrapper; elements without a name are ignored. Only an existing instance reruns its init
    /// delegate, because a new wrapper has none.
    /// </summary>
    public static void update(XmlElement docElement)
    {
      string attrVal = XMLUtils.getAttrVal(docElement, "name", null);
      if (attrVal == null)
        return;
      if (BWXmlConfig.AllConfigs.ContainsKey(attrVal))
      {
        BWXmlConfig cfg = BWXmlConfig.AllConfigs[attrVal];
        cfg._doc = docElement.OwnerDocument;
        cfg._docElem = docElement;
        cfg.applyClientTarget();
        if (cfg._cfgInitDelegate == null)
          return;
        cfg._cfgInitDelegate(cfg);
      }
      else
      {
        BWXmlConfig bwXmlConfig = new BWXmlConfig(docElement);
        bwXmlConfig.applyClientTarget();
        BWXmlConfig.AllConfigs.Add(attrVal, bwXmlConfig);
      }
    }

    /// <summary>
    /// dummyroot marks a config whose load found nothing or failed, as reload sets it.
    /// </summary>
    public bool isValid()
    {
      if (this._docElem != null)
        return !this._docElem.LocalName.Equals("dummyroot");
      return false;
    }

    public bool reload()
    {
      // A fresh document each time, so a reload discards in-memory changes made through setValue
      // or updateElement.
      this._doc = new XmlDocument();
      try
      {
        if (this.loadFrom(this._fName) == null)
        {
          string xml = null;
          // No file was found in the chain, so the embedded resource is chosen by type and file
          // name when a type was given, otherwise by resource name, otherwise by file name.
          xml = this._fType == null ? (this._resName == null ? BWResourceManager.getResource<string>(this._fName) : BWResourceManager.getResource<string>(this._resName)) : BWResourceManager.getResource<string>(this._fType, this._fName);
          if (xml != null)
            this._doc.LoadXml(xml);
        }
        this._docElem = this._doc.DocumentElement;
        // A detached dummyroot element keeps DocElement non-null, so getters return their defaults
        // instead of failing.
        if (this._docElem == null)
          this._docElem = this._doc.CreateElement("dummyroot");
        else
          this.applyClientTarget();
        if (this._cfgInitDelegate != null)
          this._cfgInitDelegate(this);
        return true;
      }
      catch (Exception)
      {
        // Any exception, including malformed XML or one thrown by the init delegate, also ends in
        // dummyroot and false.
        this._docElem = this._doc.CreateElement("dummyroot");
        return false;
      }
    }

    public void updateElement(object o, params string[] path)
    {
      XmlNode n = XMLUtils.selectNode(this.DocElement, path);
      if (n == null)
        return;
      this.updateElement(n, o);
    }

    /// <summary>
    /// Serializes o, removes the xmlns:bw attribute from the first resulting node and puts that
    /// node in place of n, or appends it to the root when n is null.
    /// </summary>
    public void updateElement(XmlNode n, object o)
    {
      XmlDocumentFragment documentFragment = this._doc.CreateDocumentFragment();
      documentFragment.InnerXml = BWSysUtils.serializeRaw(o);
      XmlNode firstChild = documentFragment.FirstChild;
      firstChild.Attributes.RemoveNamedItem("xmlns:bw");
      if (n != null)
        n.ParentNode.ReplaceChild(firstChild, n);
      else
        this.DocElement.AppendChild(firstChild);
    }

    /// <summary>
    /// Zero-length files count as absent, so an empty name.config falls through to the .bca file or
    /// to the next directory.
    /// </summary>
    private bool configFileExists(string pathName)
    {
      if (File.Exists(pathName))
        return new FileInfo(pathName).Length > 0L;
      return false;
    }

    /// <summary>
    /// In each directory a plain .config is preferred over a .bca archive, and the first hit ends
    /// the search; only plain files get a change watchdog.
    /// </summary>
    public XmlDocument loadFrom(string name)
    {
      // Changes this config's file name, which isFile, getPath and unarchive also use.
      this._fName = name;
      foreach (string path in BWXmlConfig.CFG_LOAD_CHAIN)
      {
        string cfgPath = path + name + ".config";
        if (this.configFileExists(cfgPath))
        {
          FileStream stream = File.OpenRead(cfgPath);
          XmlDocument doc = XMLUtils.loadFrom(this._doc, stream);
          this.initWatchdog(doc, cfgPath);
          return doc;
        }
        string pathName = path + name + ".bca";
        if (this.configFileExists(pathName))
        {
          using (FileStream arcStream = File.OpenRead(pathName))
            return this.unarchive(PWD_ARC, arcStream);
        }
      }
      return null;
    }

    private string getTargetVar(XmlDocument dd, string target, string var)
    {
      string str;
      try
      {
        XmlNode varNode = dd.SelectSingleNode("bw:config/bw:targets/bw:target[@name='" + target + "']/bw:var[@name='" + var + "']", XMLUtils.BWNSManager);
        str = varNode.Attributes["value"].Value;
      }
      catch (Exception)
      {
        BWLog.error("Unknown client target: " + target);
        str = "$" + var;
      }
      return str;
    }

    public void applyClientTarget()
    {
      // Runs only when the ClientTarget environment variable is set, e.g. with ClientTarget=prod,
      // "$port" becomes the value of var port under target prod.
      string clientTarget = Environment.GetEnvironmentVariable("ClientTarget");
      if (string.IsNullOrEmpty(clientTarget))
        return;
      this.resolveTargetVars(this._doc, clientTarget, this._docElem);
    }

    /// <summary>
    /// Recurses through child elements and replaces $names in attribute values and in direct text
    /// children; comments, CDATA and other node kinds stay as they are.
    /// </summary>
    private void resolveTargetVars(XmlDocument dd, string target, XmlNode root)
    {
      foreach (XmlAttribute attribute in root.Attributes)
      {
        string input = attribute.Value;
        if (!string.IsNullOrEmpty(input) && input.IndexOf("$") > -1)
          attribute.Value = BWXmlConfig._vre.Replace(input, m => this.getTargetVar(dd, target, m.Groups["vn"].Value));
      }
      foreach (XmlNode childNode in root.ChildNodes)
      {
        if (childNode is XmlText)
        {
          string input = ((XmlText) childNode).Value;
          if (!string.IsNullOrEmpty(input) && input.IndexOf("$") > -1)
            childNode.Value = BWXmlConfig._vre.Replace(input, m => this.getTargetVar(dd, target, m.Groups["vn"].Value));
        }
        else if (childNode is XmlElement)
          this.resolveTargetVars(dd, target, childNode);
      }
    }

    private void initWatchdog(XmlDocument dd, string pathName)
    {
      // The root's watch attribute is the polling interval in milliseconds; zero or an absent
      // attribute disables watching.
      int attrNum = XMLUtils.getAttrNum(dd.DocumentElement, "watch", 0);
      if (attrNum <= 0)
        return;
      if (this._timer == null)
      {
        this._timer = new Timer(attrNum);
        this._timer.Start();
      }
      else
      {
        this._timer.Stop();
        this._timer.Interval = attrNum;
        this._timer.Start();
      }
      this._lastWriteTime = File.GetLastWriteTime(pathName);
      // Each tick compares the file's last write time with the stored one and reloads on a change;
      // the stored time is updated only when reload succeeds, so a failed reload is tried again on
      // the next tick.
      this._timer.Elapsed += (sender, e) =>
      {
        DateTime lastWriteTime = File.GetLastWriteTime(pathName);
        if (lastWriteTime.Equals(this._lastWriteTime))
          return;
        if (this.reload())
          this._lastWriteTime = lastWriteTime;
      };
    }

    /// <summary>
    /// True when either file form exists with content in any load directory; embedded resources do
    /// not count.
    /// </summary>
    public bool isFile()
    {
      foreach (string path in BWXmlConfig.CFG_LOAD_CHAIN)
      {
        foreach (string pathName in new string[2]{ path + this._fName + ".config", path + this._fName + ".bca" })
        {
          if (this.configFileExists(pathName))
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns the directory of the first file found, in the same order as loadFrom. Otherwise it
    /// returns "." when embedded in IE, else the directory of the assembly holding _resName,
    /// falling back to this assembly when that location is empty.
    /// </summary>
    public string getPath()
    {
      foreach (string path in BWXmlConfig.CFG_LOAD_CHAIN)
      {
        foreach (string pathName in new string[2]{ path + this._fName + ".config", path + this._fName + ".bca" })
        {
          if (this.configFileExists(pathName))
            return Path.GetDirectoryName(pathName);
        }
      }
      if (BWRuntime.IsIEEmbedded)
        return ".";
      string location = BWResourceManager.getAssembly(this._resName).Location;
      if (string.IsNullOrEmpty(location))
        location = Assembly.GetExecutingAssembly().Location;
      return Path.GetDirectoryName(location);
    }

    /// <summary>
    /// Reads zip entries until one is named fName.config and parses it from the zip stream at that
    /// entry; returns null when no entry matches, and sets the password only when it is non-empty.
    /// </summary>
    public XmlDocument unarchive(string password, FileStream s)
    {
      ZipInputStream zipInputStream = new ZipInputStream(s);
      if (!string.IsNullOrEmpty(password))
        zipInputStream.Password = password;
      string entryName = this._fName + ".config";
      ZipEntry nextEntry;
      for (nextEntry = zipInputStream.GetNextEntry(); nextEntry != null; nextEntry = zipInputStream.GetNextEntry())
      {
        if (nextEntry.Name.Equals(entryName))
          return XMLUtils.loadFrom(this._doc, zipInputStream);
        zipInputStream.CloseEntry();
      }
      return null;
    }

    /// <summary>
    /// Writes val.ToString() as the text, where the base-class version uses a type converter;
    /// missing path elements are created in the bw namespace one level at a time.
    /// </summary>
    public void setValue(object val, params string[] path)
    {
      XmlNode n = XMLUtils.selectNode(this.DocElement, path);
      if (n != null)
      {
        n.InnerText = val.ToString();
      }
      else
      {
        XmlNode parentNode = this.DocElement;
        foreach (string localName in path)
        {
          XmlNode xmlNode = parentNode.SelectSingleNode("bw:" + localName, XMLUtils.BWNSManager);
          if (xmlNode == null)
          {
            xmlNode = this._doc.CreateElement("bw", localName, "http://www.configschema.example/2001/ehtml");
            parentNode.AppendChild(xmlNode);
          }
          parentNode = xmlNode;
        }
        parentNode.InnerText = val.ToString();
      }
    }

    /// <summary>
    /// e.g. "ui/main/font" gives {"ui","main","font"}, which can be passed as a path argument.
    /// </summary>
    public static string[] split(string path)
    {
      return path.Split('/');
    }

    /// <summary>
    /// Each {...} span (shortest match) goes to BWVars.resolveVar with the whole match, braces
    /// included, as both name and default.
    /// </summary>
    public void resolveVars(ref string s)
    {
      s = Regex.Replace(s, "\\{(.+?)\\}", m => BWVars.resolveVar(m.Value, m.Value));
    }

    /// <summary>
    /// Without the HTTP resource server, uri becomes a file path from getTextResourcePathName.
    /// Otherwise uri is the raw configured value: an existing file needs no content, and any other
    /// value is read as a string resource into cont. A missing resource leaves cont empty and still
    /// returns true, while an empty value or a lookup that throws returns false.
    /// </summary>
    public bool prepareTextResource(ref string uri, ref string cont, string def, params string[] path)
    {
      if (!BWHttpResourceServer.SUPPORTED)
      {
        uri = this.getTextResourcePathName(def, path);
        return true;
      }
      uri = this.getValue(def, path);
      if (string.IsNullOrEmpty(uri))
        return false;
      if (File.Exists(uri))
        return true;
      try
      {
        cont = this.getResource<string>(uri, string.Empty);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Text has {...} variables expanded before conversion; blank text, a type with no converter
    /// from string, or a failing conversion all return def.
    /// </summary>
    public T getValue<T>(T def, params string[] path)
    {
      XmlNode n = XMLUtils.selectNode(this.DocElement, path);
      if (n != null)
      {
        string input = n.InnerText.Trim();
        if (string.IsNullOrEmpty(input))
          return def;
        this.resolveVars(ref input);
        try
        {
          TypeConverter converter = TypeDescriptor.GetConverter(typeof (T));
          if (converter.CanConvertFrom(typeof (string)))
            return (T) converter.ConvertFrom(input);
        }
        catch (Exception)
        {
        }
      }
      return def;
    }

    /// <summary>
    /// Same as above but starts at the given node, which is how BWConfigFrag reads relative to its
    /// scope.
    /// </summary>
    public T getValue<T>(T def, XmlNode rootPath, params string[] relPath)
    {
      XmlNode n = XMLUtils.selectNode(rootPath, relPath);
      if (n != null)
      {
        string input = n.InnerText.Trim();
        if (string.IsNullOrEmpty(input))
          return def;
        this.resolveVars(ref input);
        try
        {
          TypeConverter converter = TypeDescriptor.GetConverter(typeof (T));
          if (converter.CanConvertFrom(typeof (string)))
            return (T) converter.ConvertFrom(input);
        }
        catch (Exception)
        {
        }
      }
      return def;
    }

    public string getAttrValue(string def, string attr, params string[] path)
    {
      XmlNode n = XMLUtils.selectNode(this.DocElement, path);
      if (n != null)
        return XMLUtils.getAttrVal(n, attr, def);
      return def;
    }

    /// <summary>
    /// Unlike the generic form, blank text comes back as an empty string rather than def.
    /// </summary>
    public string getValue(string def, params string[] path)
    {
      XmlNode n = XMLUtils.selectNode(this.DocElement, path);
      if (n == null)
        return def;
      string s = n.InnerText.Trim();
      this.resolveVars(ref s);
      return s;
    }

    /// <summary>
    /// Substitutes the directory of this assembly for ${CLIBIN}, e.g. "${CLIBIN}/plugins".
    /// </summary>
    public string getPath(string def, params string[] path)
    {
      string val = this.getValue(def, path);
      if (val.IndexOf("${CLIBIN}", StringComparison.CurrentCultureIgnoreCase) > -1)
        val = val.Replace("${CLIBIN}", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
      return val;
    }

    public bool hasElement(params string[] path)
    {
      return XMLUtils.selectNode(this.DocElement, path) != null;
    }

    public bool getValue(bool def, params string[] path)
    {
      return this.getValue<bool>(def, path);
    }

    public int getValue(int def, params string[] path)
    {
      return this.getValue<int>(def, path);
    }

    public Font getValue(Font def, params string[] path)
    {
      string val = this.getValue(string.Empty, path);
      if (!string.IsNullOrEmpty(val))
        return BWFontElement.Parse(val, def);
      return def;
    }

    public Color getColor(Color def, params string[] path)
    {
      string val = this.getValue(string.Empty, path);
      if (!string.IsNullOrEmpty(val))
        return BWColorElement.Parse(val, def);
      return def;
    }

    /// <summary>
    /// First dot-separated segment of _resName, e.g. "AppRes.Config_Grid" gives "AppRes"; empty
    /// when no resource name was set.
    /// </summary>
    private string getResourceAssembly()
    {
      if (!string.IsNullOrEmpty(this._resName))
        return this._resName.Split('.')[0];
      return string.Empty;
    }

    /// <summary>
    /// Keys that start with ././ lose everything up to the last slash and get the resource assembly
    /// as a prefix, e.g. "././img/logo.png" becomes "AppRes.logo.png".
    /// </summary>
    private string expandResource(string r)
    {
      if (r.StartsWith(BWXmlConfig.CURRENT_RESOURCE))
        return Regex.Replace(r, "^.*\\/", string.Format("{0}.", this.getResourceAssembly()));
      return r;
    }

    /// <summary>
    /// An existing file path is returned as is. Otherwise the embedded resource for the expanded
    /// key is written into the resource directory under that key, and the path is returned whether
    /// or not a resource was found.
    /// </summary>
    private string resolveSingleResource(string sv, string def)
    {
      if (string.IsNullOrEmpty(sv))
        return def;
      if (File.Exists(sv))
        return sv;
      sv = this.expandResource(sv);
      string resourceDir = BWRuntime.ResourceDir;
      object resource = BWResourceManager.getResource<object>(sv);
      string path = Path.Combine(resourceDir, sv);
      if (resource is string)
        File.WriteAllText(path, resource as string);
      else if (resource is Image)
      {
        if (resource != null)
          ((Image) resource).Save(path);
      }
      else if (resource is byte[])
        File.WriteAllBytes(path, resource as byte[]);
      return path;
    }

    /// <summary>
    /// Existing files are read according to T, testing Image, then string, then byte[] with
    /// IsAssignableFrom, so T=object reads an Image. Any other key, expanded when it starts with
    /// ././, is looked up as an embedded resource and returned only when its type fits T.
    /// </summary>
    public T getResource<T>(string key, T def)
    {
      if (string.IsNullOrEmpty(key))
        return def;
      Type c = typeof (T);
      if (File.Exists(key))
      {
        if (c.IsAssignableFrom(typeof (Image)))
          return (T) (object) Image.FromFile(key);
        if (c.IsAssignableFrom(typeof (string)))
          return (T) (object) File.ReadAllText(key);
        return c.IsAssignableFrom(typeof (byte[])) ? (T) (object) File.ReadAllBytes(key) : def;
      }
      if (key.StartsWith(BWXmlConfig.CURRENT_RESOURCE))
        key = this.expandResource(key);
      object resource = BWResourceManager.getResource<object>(key);
      if (resource != null && c.IsAssignableFrom(resource.GetType()))
        return (T) resource;
      return def;
    }

    /// <summary>
    /// A src attribute naming an existing file takes priority; if no readable type fits tt it
    /// returns false without trying the resource attribute. val is assigned the looked-up resource
    /// even when its type does not fit.
    /// </summary>
    public bool tryGetResource(XmlNode n, Type tt, ref object val)
    {
      string src = XMLUtils.getAttrVal(n, "src", null);
      if (!string.IsNullOrEmpty(src) && File.Exists(src))
      {
        if (tt.IsAssignableFrom(typeof (Image)))
        {
          val = Image.FromFile(src);
          return true;
        }
        if (tt.IsAssignableFrom(typeof (Icon)))
        {
          val = new Icon(src);
          return true;
        }
        if (tt.IsAssignableFrom(typeof (string)))
        {
          val = File.ReadAllText(src);
          return true;
        }
        if (!tt.IsAssignableFrom(typeof (byte[])))
          return false;
        val = File.ReadAllBytes(src);
        return true;
      }
      string resourceKey = XMLUtils.getAttrVal(n, "resource", null);
      if (!string.IsNullOrEmpty(resourceKey))
      {
        if (resourceKey.StartsWith(BWXmlConfig.CURRENT_RESOURCE))
          resourceKey = this.expandResource(resourceKey);
        val = BWResourceManager.getResource<object>(resourceKey);
        if (val != null && tt.IsAssignableFrom(val.GetType()))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Same order as the node overload but uses the key itself; val is assigned the looked-up
    /// resource even when false is returned.
    /// </summary>
    public bool tryGetResource(string key, Type tt, ref object val)
    {
      if (string.IsNullOrEmpty(key))
        return false;
      if (File.Exists(key))
      {
        if (tt.IsAssignableFrom(typeof (Image)))
        {
          val = Image.FromFile(key);
          return true;
        }
        if (tt.IsAssignableFrom(typeof (Icon)))
        {
          val = new Icon(key);
          return true;
        }
        if (tt.IsAssignableFrom(typeof (string)))
        {
          val = File.ReadAllText(key);
          return true;
        }
        if (!tt.IsAssignableFrom(typeof (byte[])))
          return false;
        val = File.ReadAllBytes(key);
        return true;
      }
      if (key.StartsWith(BWXmlConfig.CURRENT_RESOURCE))
        key = this.expandResource(key);
      val = BWResourceManager.getResource<object>(key);
      return val != null && tt.IsAssignableFrom(val.GetType());
    }

    /// <summary>
    /// Files open with FileMode.Open; a ././ key keeps only the part after its last slash, without
    /// the assembly prefix that expandResource would add.
    /// </summary>
    public Stream getResourceStream(string key)
    {
      if (string.IsNullOrEmpty(key))
        return null;
      if (File.Exists(key))
        return new FileStream(key, FileMode.Open);
      if (key.StartsWith(BWXmlConfig.CURRENT_RESOURCE))
        key = Regex.Replace(key, "^.*\\/", "");
      return BWResourceManager.getResourceStream(key);
    }

    /// <summary>
    /// Writes a text resource into the resource directory. Each ././ reference inside it becomes a
    /// bare name, and the referenced resource, looked up in the assembly named by the key's first
    /// segment, is written beside it under that name. e.g. "././img/a.png" becomes "a.png" and the
    /// image is saved as a.png.
    /// </summary>
    private string verifyTextResource(string sv, string def)
    {
      if (string.IsNullOrEmpty(sv))
        return def;
      if (File.Exists(sv))
        return sv;
      sv = this.expandResource(sv);
      string content = BWResourceManager.getResource<string>(sv);
      if (content == null)
        return def;
      string[] parts = sv.Split('.');
      string baseDir = BWRuntime.ResourceDir;
      content=BWXmlConfig.RESOURCE_EXPRESSION.Replace(content, m =>
      {
        int slash = m.Value.LastIndexOf('/');
        string name = m.Value.Substring(slash + 1);
        object resource = BWResourceManager.getResource<object>(parts[0], name);
        if (resource is Image)
        {
          if (resource != null)
            ((Image) resource).Save(Path.Combine(baseDir, name));
        }
        else if (resource is byte[])
          File.WriteAllBytes(Path.Combine(baseDir, name), resource as byte[]);
        else if (resource is string)
        {
          // References inside a referenced text are reduced to bare names in the same way before
          // that text is written.
          string input = resource as string;
          string replacement=BWXmlConfig.RESOURCE_EXPRESSION.Replace(input, mm =>
          {
            int startIndex = mm.Value.LastIndexOf('/');
            return mm.Value.Substring(startIndex+1);
          });
          File.WriteAllText(Path.Combine(baseDir, name), replacement);
        }
        return name;
      });
      // The main text is written last, with the expanded key as its file name, and that path is
      // returned; a missing resource returns def earlier without writing.
      string path = Path.Combine(baseDir, sv);
      File.WriteAllText(path, content);
      return path;
    }

    public string getResourcePathName(XmlNode n, string attr)
    {
      string attrVal = XMLUtils.getAttrVal(n, attr, null);
      return this.resolveSingleResource(attrVal, null);
    }

    /// <summary>
    /// Reads the configured key, or def when absent, and turns it into a file on disk through
    /// verifyTextResource.
    /// </summary>
    public string getTextResourcePathName(string def, params string[] path)
    {
      return this.verifyTextResource(this.getValue(def, path), def);
    }
  }
}
