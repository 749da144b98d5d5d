/*
 * Gathers static helpers that the rest of the client calls directly. They cover starting processes
 * and updates, registry lookups, array and string utilities, and XML (de)serialization through the
 * type registry's serializers. They also cover reflection-based property access and binding,
 * WinForms control-tree searches, focus and tab navigation, timers, and marshalling work onto the
 * UI thread. Shared state is limited to the binary formatter and memory stream used by the
 * deep-copy methods and to BWController._globalDict, which the global-value helpers read and
 * write. String deserialization funnels into deserialize<T>(Type, string), which reuses a
 * registered serializer or creates one, then logs InvalidOperationException through guessXmlError
 * and returns default(T).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Configuration;
using System.Runtime.Serialization.Formatters.Binary;

namespace AlnoLio
{
    /// <summary>
    /// All members are static, so callers use the class name directly; deepCopy and
    /// deepCopySimpleFormat share one formatter, and uiThreadAction and the global-value helpers go
    /// through BWController._globalDict.
    /// </summary>
    public class BWSysUtils
    {
        /// <summary>
        /// True whenever a managed debugger is attached, whether or not an IDE is involved; both
        /// update checks return false at once when it is set.
        /// </summary>
        public static bool IsRunningInIDE
        {
            get { return Debugger.IsAttached; }
        }

        /// <summary>
        /// Shared by deepCopy and deepCopySimpleFormat; deepCopySimpleFormat changes its assembly
        /// format, filter level and type format, and those settings stay in effect for every later
        /// deepCopy call.
        /// </summary>
        static BinaryFormatter formatter = new BinaryFormatter();
        /// <summary>
        /// Scratch buffer reused by every deepCopy call; it is truncated before each use and
        /// guarded by locking on itself, so concurrent copies run one after another.
        /// </summary>
        static MemoryStream memStream = new MemoryStream();

        /// <summary>
        /// Exit the system [@see Application.Exit()]
        /// </summary>
        public static void exitSystem() 
        {
          // While a message loop is running, Application.Exit is posted to the active form's
          // thread, with up to 1000 ms of waiting. Without a message loop the process ends
          // immediately with exit code 1. Mono clears MessageLoop when a nested (modal) loop ends, so
          // an open form of this thread also tells that its loop runs.
          if (Application.MessageLoop || Application.OpenForms.Cast<Form>().Any(f => f.IsHandleCreated && !f.InvokeRequired))
            uiOp(Form.ActiveForm,() => {
              Application.Exit();
            },1000);
          else
            System.Environment.Exit(1);
        }

        /// <summary>
        /// Stops a console process by sending it Ctrl+C. It attaches this process to the target's
        /// console, stops this process from reacting to Ctrl+C, raises the event for process group
        /// 0 (all processes sharing that console) and waits for the target to exit. Returns false
        /// if attaching or raising the event fails.
        /// </summary>
        public static bool killProcess(Process prc)
        {
            if (Win32.AttachConsole((uint)prc.Id))
            {
                // Ignoring Ctrl+C here must come before raising the event, because after attaching
                // this process shares the target's console and would receive the same Ctrl+C.
                Win32.SetConsoleCtrlHandler(null, true);
                try
                {
                    if (!Win32.GenerateConsoleCtrlEvent(Win32.CTRL_C_EVENT, 0))
                        return false;
                    // Waits with no timeout, so this call returns only once the target has exited.
                    prc.WaitForExit();
                }
                finally
                {
                    // Runs on every path after a successful attach, including a failed
                    // GenerateConsoleCtrlEvent, so the console is detached and Ctrl+C handling is
                    // switched back on before returning.
                    Win32.FreeConsole();
                    Win32.SetConsoleCtrlHandler(null, false);
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Reads the open command of the HTTP protocol from HKEY_CLASSES_ROOT, lowercases it and,
        /// when it does not already end in exe, cuts it down to the executable path. Example:
        /// "c:\app\b.exe" -- "%1" has ".exe" at index 9, so Substring(1, 12) starts after the
        /// leading quote and yields c:\app\b.exe.
        /// </summary>
        public static string getDefaultBrowser()
        {
            string value = System.String.Empty;
            RegistryKey key = null;
            try
            {
                key = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command");
                if (key != null)
                    value = key.GetValue(null).ToString().ToLower();
                if (!value.EndsWith("exe"))
                    value = value.Substring(1, value.LastIndexOf(".exe") + 3);
            }
            finally
            {
                // Closing in finally releases the key even when GetValue or Substring throws; the
                // exception itself still reaches the caller.
                if (key != null) key.Close();
            }
            return value;
        }

        /// <summary>
        /// Starts the external updater with a download URL and blocks until it exits; returns true
        /// only when the updater was started. It is skipped under a debugger, when -noupdate is an
        /// argument, when the URL is null or empty, and when neither -autoupdate is given nor the
        /// system/autoupdate setting is true.
        /// </summary>
        public static bool checkForUpdate_old(string updUrl) 
        {
            string noUpd = "-noupdate";
            string forceUpd = "-autoupdate";
            bool isForced = false;

            if (IsRunningInIDE)
                return false;

            // -noupdate wins over -autoupdate in any order, because the loop returns as soon as
            // -noupdate is seen.
            foreach( string arg in Environment.GetCommandLineArgs() )
            {
                if (noUpd.Equals(arg))
                    return false;
                if (forceUpd.Equals(arg))
                    isForced = true;
            }

            if (!isForced && !BWSubsys.Default.getValue<bool>(false, "system", "autoupdate"))
                return false;

            if (String.IsNullOrEmpty(updUrl))
                return false;

            try
            {
                string exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                DirectoryInfo di = new DirectoryInfo(exeFolder);
                // The base directory handed to the updater is two levels above the folder holding
                // this assembly, e.g. C:\App\bin\x86 gives C:\App.
                string basedir = di.Parent.Parent.FullName;

                RegistryKey pathKey = Registry.LocalMachine;
                pathKey = pathKey.OpenSubKey(@"SOFTWARE\NORRELIX\BWUpdater");
                if (pathKey != null)
                {
                    // InstallDir is joined to the relative updater path by plain concatenation, so
                    // the stored value has to end with a directory separator.
                    string path = pathKey.GetValue("InstallDir").ToString();
                    pathKey.Close();

                    Process updater = new Process();
                    updater.StartInfo.FileName = path + @"NORRELIX\BWUpdater\BWUpdGUI.exe";
                    // -noupdate is passed as the application arguments, and a process started with
                    // that argument returns false from both update checks.
                    updater.StartInfo.Arguments = String.Format(" -url:{0} -basedir:{1} -pid:{2} -appargs:{3}",
                        updUrl, 
                        basedir,
                        Process.GetCurrentProcess().Id,
                        noUpd
                        );
                    updater.Start();
                    updater.WaitForExit();
                    return  true;
                }
            }
            catch (Exception)
            {
            }
            // Reached when the updater key is absent or when anything in the try block threw.
            return false;
        }

        /// <summary>
        /// Starts the external updater found through the PathName value of its key under
        /// HKEY_LOCAL_MACHINE and blocks until it exits. It passes the running executable, this
        /// process id and the dash-prefixed command-line arguments. The same skip rules apply as in
        /// checkForUpdate_old, except that no URL is needed.
        /// </summary>
        public static bool checkForUpdate()
        {
            string noUpd = "-noupdate";
            string forceUpd = "-autoupdate";
            bool isForced = false;

            if (IsRunningInIDE)
                return false;

            List<string> cmdArgs = new List<string>();

            foreach( string arg in Environment.GetCommandLineArgs() )
            {
                if (noUpd.Equals(arg))
                    return false;
                if (forceUpd.Equals(arg))
                    isForced = true;
                // Only dash-prefixed arguments are forwarded, so positional ones, such as the
                // executable path at index 0, are dropped; -autoupdate itself is forwarded too.
                if (arg.StartsWith("-"))
                    cmdArgs.Add(arg);
            }

            // Appended last, so a process started with the forwarded list returns false here.
            // Example: app.exe -autoupdate -x:1 yields -args=-autoupdate,-x:1,-noupdate.
            cmdArgs.Add(noUpd);

            if (!isForced && !BWSubsys.Default.getValue<bool>(false, "system", "autoupdate"))
                return false;

            try
            {
                RegistryKey pathKey = Registry.LocalMachine;
                pathKey = pathKey.OpenSubKey(@"SOFTWARE\NORRELIX\BWUpdater");
                if (pathKey != null)
                {
                    string path = pathKey.GetValue("PathName").ToString();
                    pathKey.Close();

                    Process updater = new Process();
                    updater.StartInfo.FileName = path;
                    // The executable path is wrapped in quotes; the argument list is joined with
                    // commas and not quoted.
                    updater.StartInfo.Arguments = String.Format("/e -refpath=\"{0}\" -processid={1} -args={2}",
                        Application.ExecutablePath,
                        Process.GetCurrentProcess().Id,
                        String.Join(",", cmdArgs.ToArray())
                        );
                    updater.Start();
                    updater.WaitForExit();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Copies a directory and its content.
        /// </summary>
        /// <param name="src">The source directory to copy.</param>
        /// <param name="dst">The target directory to copy in.</param>
        /// <param name="recursive">Specifies if subdirectories should be copied too.</param>
        public static void dirCopy(string src, string dst, bool recursive)
        {
            // Creates the target folder on demand. File.Copy is called without overwrite, so a
            // file that already exists in dst throws IOException, and files copied before it stay
            // in place.
            if (!Directory.Exists(dst))
                Directory.CreateDirectory(dst);

            foreach( string file in Directory.GetFiles(src) )
            {
                string target = Path.Combine(dst, Path.GetFileName(file));
                File.Copy(file, target);
            }

            if (recursive)
            {
                // Each subdirectory recurses with the same flag, so the whole tree is mirrored; an
                // empty subdirectory is still created by the CreateDirectory step of its own call.
                foreach( string s in Directory.GetDirectories(src))
                {
                    string target = Path.Combine(dst, Path.GetFileName(s));
                    dirCopy(s, target, recursive);
                }
            }
        }

        /// <summary>
        /// Lists one method signature per frame, innermost first, so the first line is getCallStack
        /// itself; no file or line information is included.
        /// </summary>
        public static string getCallStack()
        {
	        StringBuilder sb = new StringBuilder();
	        StackTrace st = new StackTrace();
	        StackFrame[] frames= st.GetFrames();
	        foreach( StackFrame sf in frames ) 
	        {
                string line = string.Format("{0}", sf.GetMethod().ToString());
                sb.AppendLine(line);
	        }
	        return sb.ToString();
        }

        /// <summary>
        /// Copies stream s from its current position to the end into a new or truncated file, in
        /// chunks of up to 4095 bytes, until Read returns 0.
        /// </summary>
        public static void writeFileStream(Stream s, string pathName)            
        {
            FileStream fs = new FileStream(pathName, FileMode.Create);
		    byte[] buffer = new byte[4095];
		    int countBytes = -1;
		    do 
		    {
			    countBytes = s.Read(buffer, 0, buffer.Length);
			    if (countBytes > 0) 
				    fs.Write(buffer, 0, countBytes);
		    } 
		    while(countBytes > 0);
		    fs.Close();
        }

        /// <summary>
        /// Clones an object graph by binary-serializing it into the shared stream and reading it
        /// back, so o and every object it reaches must be serializable. The result is cast to T,
        /// which throws InvalidCastException if the root is not a T.
        /// </summary>
        public static T deepCopy<T>(Object o)
        {
            lock (memStream)
            {
                // Resets length and position to 0; otherwise Serialize would append after the
                // previous copy, and the Seek to 0 would read the previous object back.
                memStream.SetLength(0);

                formatter.Serialize(memStream, o);
                memStream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(memStream);
            }
        }

        /// <summary>
        /// Performs the same round trip as deepCopy, but through a private stream, after setting
        /// the shared formatter to simple assembly names, a low filter level and type information
        /// only where needed.
        /// </summary>
        static public T deepCopySimpleFormat<T>(object o)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                formatter.FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
                formatter.TypeFormat = System.Runtime.Serialization.Formatters.FormatterTypeStyle.TypesWhenNeeded;

                formatter.Serialize(ms, o);
                ms.Seek(0, SeekOrigin.Begin);
                T ret = (T)formatter.Deserialize(ms);
                ms.Close();
                ms.Dispose();
                return ret;
            }
        }

        /// <summary>
        /// Bit 0 is written first, so the text follows index order, e.g. bits {true, false, true,
        /// true} give "1011"; an empty BitArray gives an empty string.
        /// </summary>
        public static string toBitString(BitArray bits)
        {
            StringBuilder sb = new StringBuilder();
            for(int i=0; i < bits.Count; i++)
            {
                char c = bits[i] ? '1': '0';
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the position of the first entry that matches value ignoring case, and -1 for a
        /// null or empty value or when nothing matches.
        /// </summary>
        public static int indexOf(string value, params string[] range)
        {
            if (string.IsNullOrEmpty(value))
                return -1;
            for (int i = 0; i < range.Length; i++)
            {
                if (equalsIgnoreCase(value, range[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Calls a public static method on type asmName.typeName through reflection and returns its
        /// result, so the namespace must equal the assembly name. For a merged executable the type
        /// is looked up in the entry assembly instead of loading asmName. Any failure, including
        /// the invoked method throwing, yields null.
        /// </summary>
        public static object startSatelliteTool(string asmName, string typeName, string method, params object[] args)
        {
            try
            {
                Assembly asm;
                // there is a satellite pattern, when merged into the main exe (ilmerge style)
                if (BWRuntime.IsMergedExe)
                {
                    // just search in the main assembly then
                    asm = Assembly.GetEntryAssembly();
                }
                else
                {
                    AssemblyName an = new AssemblyName();
                    an.Name = asmName;
                    asm = Assembly.Load(an);
                }

                if (asm != null)
                {
                    // An unknown type makes GetType return null and the next line throw; the catch
                    // turns that into a null result, just like an unknown method.
                    Type tool = asm.GetType(asmName + "." + typeName);
                    MethodInfo mi = tool.GetMethod(method);
                    // The method is found by name only, so an overloaded name throws
                    // AmbiguousMatchException, which also ends in null.
                    if (mi != null)
                        return mi.Invoke(null, args);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads every DLL in the satellites folder and, for each, calls a public static initTool
        /// on type &lt;first name segment&gt;.Tool, passing the controller. The folder is the one
        /// beside this assembly, or a fixed path under the user's local application data when that
        /// one is absent.
        /// </summary>
        public static void startSatelliteTools(BWController c)
        {
            // Backslashes in the literal are turned into the platform separator, so the same
            // relative path also works where the separator is '/'.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\extensions\\satellites".Replace('\\', Path.DirectorySeparatorChar);
            if (!Directory.Exists(dir))
                dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                    + "\\IxsaLix\\SmartClient\\extensions\\satellites".Replace('\\', Path.DirectorySeparatorChar);
            // With no folder in either place, no satellites are started.
            if (!Directory.Exists(dir))
                return;

            // One try wraps the whole loop, so an exception while loading or initialising any DLL
            // skips all DLLs after it.
            try
            {
                string[] files = Directory.GetFiles(dir, "*.dll");
                foreach (string file in files)
                {
                    Assembly tool = Assembly.LoadFile(file);
                    if (tool != null)
                    {
                        // patternistically this is the name of the satellite dll and namespace
                        string asmName = tool.ManifestModule.Name.Split('.')[0];
                        // Example: a module named Foo.Bar.dll gives Foo, so the type looked up is
                        // Foo.Tool.
                        Type t = tool.GetType(asmName + ".Tool");
                        if (t != null)
                        {
                            MethodInfo mi = t.GetMethod("initTool");
                            if (mi != null)
                                mi.Invoke(null, new object[] { c });
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds or overwrites the entry in the static dictionary held by BWController, which
        /// getGlobalValue, isAutoClientPlay and uiThreadAction read.
        /// </summary>
        public static void setGlobalKeyValue(string key, object value)
        {
            BWController._globalDict[key] = value;
        }

        /// <summary>
        /// Returns def both when the key is absent and when the stored value is not a T. Example: a
        /// stored int read with T = long gives def, because a boxed int is not a long.
        /// </summary>
        public static T getGlobalValue<T>(string key, T def)
        {
            if (BWController._globalDict.ContainsKey(key))
            {
                object o = BWController._globalDict[key];
                if (o is T)
                    return (T)o;
            }
            return def;
        }

        /// <summary>
        /// A missing "RobotMode" reads null; only an exact "play" value counts.
        /// </summary>
        public static bool isAutoClientPlay()
        {
            if (BWController._globalDict["RobotMode"] as string == "play")
                return true;
            return false;
        }

        public static bool isSameServer(string s1, string s2)
        {
            Uri u1, u0;
            IPHostEntry he;
            IPAddress ipa;
            bool ret;

            try
            {
                u0 = new Uri(s1);
                u1 = new Uri(s2);
            }
            catch (Exception)
            {
                return false;
            }

            // ports must be equal
            if (u0.Port != u1.Port)
                return false;

            try
            {
                // Both lookups block on DNS; DnsSafeHost drops the brackets of an IPv6 literal, so
                // literal addresses resolve too.
                he = Dns.GetHostEntry(u0.DnsSafeHost);
                IPHostEntry he1 = Dns.GetHostEntry(u1.DnsSafeHost);

                // Returns the first address of the first host that also appears in the second
                // host's list; any shared address is enough, whatever its position.
                ipa = Array.Find<IPAddress>(he.AddressList,ee => {
                    foreach (IPAddress e in he1.AddressList)
                        if (e.Equals(ee))
                            return true;
                    return false;
                });

                ret = (ipa != null);
            }
            catch (Exception)
            {
                return false;
            }

            return ret;
        }

        /// <summary>
        /// Writes through the settings indexer, which throws for a key that is not a defined
        /// setting; Save persists every pending change of sb, not only this key.
        /// </summary>
        public static void setSetting( SettingsBase sb, string key, object val, bool save )
        {
            sb[key] = val;
            if (save )
                sb.Save();
        }

        /// <summary>
        /// Adds the key when it is absent and replaces its value otherwise, so a key is never added
        /// twice.
        /// </summary>
        public static void updateArg( Hashtable args, string key, object val )
        {
            if (args.Contains(key))
                args[key] = val;
            else
                args.Add(key,val);
        }

        /// <summary>
        /// An absent key and a stored null both yield def; a stored value of another type makes the
        /// cast throw InvalidCastException, e.g. a boxed int read as long.
        /// </summary>
        public static T argData<T>( Hashtable dict, string key, T def )
        {
            object o = dict[key];
            return o == null ? def : (T) o;
        }

        /// <summary>
        /// Builds a readable chain from the outer exception inward. Each level shows its message
        /// after two dots per depth and its target method on the next line, and only the innermost
        /// exception's stack trace is added. Example: an outer exception with one inner one gives
        /// "..Outer", its target, "....Inner", its target, then the inner stack trace.
        /// </summary>
        public static string unwindException( Exception x, string title )
        {
            StringBuilder dbgMsg = new StringBuilder(title + "\n\n");
            int depth = 0;
            while (x != null)
            {
                dbgMsg.Append('.', (++depth)*2).AppendLine(x.Message);
                dbgMsg.Append(' ', depth*2).Append(" (").Append(x.TargetSite).AppendLine(" )");
                if (x.InnerException == null)
                    dbgMsg.AppendLine("\nStacktrace:").AppendLine(x.StackTrace);
                x = x.InnerException;
            }
            return dbgMsg.ToString();
        }
        
        /// <summary>
        /// Creates a System.Windows.Forms type by its short name from the assembly that holds
        /// DataGridView, ignoring case, e.g. "textbox" yields a TextBox. An unknown name makes
        /// CreateInstance return null, which the cast passes through for a reference type T.
        /// </summary>
        public static T createFormsObject<T>( string type )
        {
            object o = Assembly.GetAssembly(typeof(DataGridView)).
                CreateInstance("System.Windows.Forms." + type, true);
            return (T)o;
        }

        public static string toString(object o)
        {
            return toString(o, null);
        }

        /// <summary>
        /// Convert object to string or any of it´s member variables using prop as key.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="prop"></param>
        /// <returns></returns>
        public static string toString( object o, string prop )
        {
            if (o == null)
                return "N/A";
            // An unknown property name falls back to o.ToString(); a known property whose value is
            // null throws from ToString.
            if (prop != null)
            {
                PropertyInfo pi = o.GetType().GetProperty(prop);
                if (pi != null)
                    return pi.GetValue(o, null).ToString();
            }
            return o.ToString();
        }

        public static void dbg(string msg)
        {
        }

        public static void winDbg(string title, string msg)
        {
            MessageBox.Show(msg, title);            
        }
      
        public static void fatalError(string msg)
        {
            MessageBox.Show(msg, "Fatal error:");
        }

        /// <summary>
        /// Shows a modal window with the parser message in red above the XML text and selects three
        /// characters at the error spot. The line and position are cut out of XmlException.Message:
        /// the text after "Line " up to the next comma, and after "position " up to the next
        /// period. A message laid out differently makes IndexOf return -1, and the parse throws.
        /// </summary>
        public static void showXmlException(XmlException x, string xmlContent)
        {
            Form f = new Form();
            f.Text = "Fatal Error [Xml Parse Exception]";
            Label l = new Label();
            l.Text = x.Message;
            l.AutoSize = false;
            l.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            l.Height = 50;
            l.ForeColor = System.Drawing.Color.Red;
            l.Dock = DockStyle.Top;
            RichTextBox rtb = new RichTextBox();
            rtb.Dock = DockStyle.Fill;
            rtb.Multiline = true;
            rtb.SelectionBackColor = System.Drawing.Color.Red;
            rtb.SelectionColor = System.Drawing.Color.Red;
            rtb.ShowSelectionMargin = true;
            rtb.Text = xmlContent;
            int i = x.Message.IndexOf("Line ");
            int j = x.Message.IndexOf(',', i + 5);
            int errLine = int.Parse(x.Message.Substring(i + 5, j - i - 5));
            i = x.Message.IndexOf("position ", j);
            j = x.Message.IndexOf('.', i + 9);
            int p = int.Parse(x.Message.Substring(i + 9, j - i - 9));
            int lineNo = 0;
            int c = 0;
            // Adds the lengths of all lines before errLine, plus one each for the newline that
            // RichTextBox.Lines strips, giving the offset where the error line starts. Example:
            // lines of 10 and 7 characters with errLine 3 give c = 11 + 8 = 19.
            foreach (string line in rtb.Lines)
            {
                if (lineNo < errLine - 1)
                    c += line.Length + 1;
                else
                    break;
                lineNo++;
            }
            // The position in the message is 1-based, hence the -1; selecting three characters
            // makes the red selection colour mark the spot.
            rtb.Select(c + p - 1, 3);
            f.Controls.Add(rtb);
            f.Controls.Add(l);
            f.SetBounds(0, 0, 600, 400);
            f.ShowDialog();
        }

        /// <summary>
        /// Returns one of the inputs itself, not a copy, when the other is null or empty. A new
        /// array, a followed by b, is built only when both have elements.
        /// </summary>
        public static T[] combine<T>(T[] a, T[] b)
        {
            // simple, no prerequisite matching
            if (b == null || b.Length == 0)
                return a;
            else if (a == null || a.Length == 0)
                return b;
            ArrayList al = new ArrayList(a);
            al.AddRange(b);
            return (T[])al.ToArray(typeof(T));
        }

        /// <summary>
        /// Accepts a plain integer, a percentage of max, or a pixel value with a px suffix in any
        /// case. Example: with max 800, "25%" sets val to 200, "12PX" to 12 and "7" to 7. On
        /// failure val keeps its old value. A null s throws from EndsWith.
        /// </summary>
        public static bool tryParseInt( string s, ref int val, int max )
        {
            int i;

            if (int.TryParse(s, out i))
            {
                val = i;
                return true;
            }
            else
            {
                if (s.EndsWith("%"))
                {
                    if (int.TryParse(s.Substring(0, s.Length - 1), out i))
                    {
                        // Multiplying before dividing keeps small percentages from rounding to
                        // zero; the integer result truncates toward zero, e.g. 33% of 10 is 3.
                        val = (max * i) / 100;
                        return true;
                    }
                }
                else if (s.ToLower().EndsWith("px"))
                {
                    if (int.TryParse(s.Substring(0, s.Length - 2), out i))
                    {
                        val = i;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Parses case-insensitively and accepts only values that are named members. A numeric
        /// string such as "99", which TryParse accepts, still falls back to def unless 99 is
        /// defined. A flag combination such as "A, B" also gives def, because the combined value is
        /// not itself defined.
        /// </summary>
        public static TEnum parseEnum<TEnum>(string value, TEnum def = default(TEnum)) where TEnum: struct
        {
            if (string.IsNullOrEmpty(value))
                return def;

            TEnum eVal;
            if (Enum.TryParse(value, true, out eVal))
            {
                if (Enum.IsDefined(typeof(TEnum), eVal))
                {
                    return eVal;
                }
            }
            return def;
        }

        /// <summary>
        /// Follows the same rules as parseEnum, but writes into def only on success and reports
        /// success through the return value.
        /// </summary>
        public static bool tryParseEnum<TEnum>(string value, ref TEnum def) where TEnum : struct
        {
            if (string.IsNullOrEmpty(value))
                return false;

            TEnum eVal;
            if (Enum.TryParse(value, true, out eVal))
            {
                if (Enum.IsDefined(typeof(TEnum), eVal))
                {
                    def = eVal;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns element instance of choice-interface like XPath elements
        /// </summary>
        /// <typeparam name="T">Array type of choice element instances</typeparam>
        /// <typeparam name="TImp">Implementation interface, which defines the elements</typeparam>
        /// <param name="field">Name of the array field</param>
        /// <param name="n">XmlNode of choice-element</param>
        /// <returns></returns>
        public static T getChoiceElemInst<T, TImp>(string field, System.Xml.XmlNode n)
        {
            // The node's local name picks the concrete type from the XmlElement attributes on the
            // named field of TImp; the node's outer XML is then deserialized as that type, and
            // default(T) is returned when no attribute matches.
            Type t = getChoiceElemType(typeof(TImp), field, n.LocalName);
            if (t != null)
                return deserialize<T>(t, n.OuterXml);
            return default(T);
        }

        /// <summary>
        /// Reads the XmlElement attributes on the public field of iCls named field and returns the
        /// Type of the first one whose ElementName equals xmlName ignoring case, or null.
        /// </summary>
        public static Type getChoiceElemType(Type iCls, string field, string xmlName)
        {
            MemberInfo mi = iCls.GetField(field);
            XmlAttributes xa = new XmlAttributes(mi);
            foreach (XmlElementAttribute xea in xa.XmlElements)
            {
                if (equalsIgnoreCase(xea.ElementName, xmlName))
                {
                    return xea.Type;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends by allocating a new array of element type t one slot longer and copying, so each
        /// call costs time proportional to the length and replaces the caller's reference. A null
        /// array becomes a one-element array. The result is always true.
        /// </summary>
        public static bool addArrayElem( ref System.Array a, object o, Type t )
        {
            int len = 0;
            if (a == null)
            {
                a = Array.CreateInstance(t, 1);
            }
            else
            {
                len = a.Length;
                Array na = Array.CreateInstance(t, len + 1);
                Array.Copy(a, na, len);
                a = na;
            }
            a.SetValue(o, len);
            return true;
        }

        /// <summary>
        /// Generic form of the same append: e.g. [a, b] plus c becomes a new array [a, b, c], and a
        /// null array becomes [c].
        /// </summary>
        public static bool addArrayElem<T>(ref T[] a, T o)
        {
            int len = 0;
            if (a == null)
            {
                a = (T[])Array.CreateInstance(typeof(T), 1);
            }
            else
            {
                len = a.Length;
                Array na = Array.CreateInstance(typeof(T), len + 1);
                Array.Copy(a, na, len);
                a = (T[])na;
            }
            a.SetValue(o, len);
            return true;
        }

        /// <summary>
        /// Inserts at idx, or appends for any negative idx; an idx greater than the length throws
        /// ArgumentOutOfRangeException from List.Insert. A null array counts as empty.
        /// </summary>
        public static bool insertArrayElem<T>(ref T[] a, T o, int idx)
        {
            List<T> l = new List<T>();
            if (a != null)
                l.AddRange(a);
            if (idx > -1)
                l.Insert(idx, o);
            else
                l.Add(o);
            a = l.ToArray();
            return true;
        }

        /// <summary>
        /// Remove obj from two correspondent arrays at same time.
        /// Optional call ArrayChangeDelegate to update dependent arrays, when an elem has been removed.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="T1"></typeparam>
        /// <param name="a">prim removal array</param>
        /// <param name="b">depending removal array</param>
        /// <param name="acd">opt. update of other depending arrays</param>
        /// <param name="elems">elems to remove</param>
        /// <returns></returns>
        public static bool removeArrayElems<T,T1>( ref T[] a, ref T1[] b, ArrayChangeDelegate acd, params T[] elems)
        {
            // Treats the arrays as parallel: the index found in a is also removed from b, so b
            // must be at least as long as a. Each elem removes only its first occurrence. When acd
            // returns true after a removal, the remaining elems are not processed.
            if (a != null && elems != null)
            {
                List<T> la = new List<T>(a);
                List<T1> lb = new List<T1>(b);
                foreach (T elem in elems)
                {
                    int idx = la.IndexOf(elem);
                    if (idx > -1)
                    {
                        la.RemoveAt(idx);
                        lb.RemoveAt(idx);

                        if (acd != null && acd(elem))
                            break;
                    }
                }
                // Both arrays are rebuilt and handed back through ref even when nothing matched.
                a = la.ToArray();
                b = lb.ToArray();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the first element that o.Equals, so o must not be null, and returns the removed
        /// element, or null when nothing matched; a null array returns the boxed value false
        /// instead.
        /// </summary>
        public static object removeArrayElem<T>(ref T[] a, T o)
        {
            if (a == null)
                return false;
            object ret = null;
            int i = -1;
            for (int j = 0; j < a.Length; j++)
            {
                object o0 = a.GetValue(j);
                if (o.Equals(o0))
                {
                    ret = o0;
                    i = j;
                    break;
                }
            }
            if (i > -1)
            {
                // Copies the part before and the part after index i into an array one shorter.
                // Example: removing b from [a, b, c] copies a, then c, giving [a, c].
                Array na = Array.CreateInstance(typeof(T), a.Length - 1);
                Array.Copy(a, na, i);
                Array.Copy(a, i + 1, na, i, a.Length - i - 1);
                a = (T[])na;
            }
            return ret;
        }

        /// <summary>
        /// Untyped form of the same removal; t becomes the element type of the shorter array, so it
        /// must accept every remaining element for Array.Copy to succeed.
        /// </summary>
        public static object removeArrayElem(ref System.Array a, object o, System.Type t)
        {
            if (a == null)
                return false;
            object ret = null;
            int i = -1;
            for (int j = 0; j < a.Length; j++)
            {
                object o0 = a.GetValue(j);
                if (o.Equals(o0))
                {
                    ret = o0;
                    i = j;
                    break;
                }
            }
            if (i > -1)
            {
                Array na = Array.CreateInstance(t, a.Length - 1);
                Array.Copy(a, na, i);
                Array.Copy(a, i + 1, na, i, a.Length - i - 1);
                a = na;
            }
            return ret;
        }

        /// <summary>
        /// Returns the index of the first entry equal to s0 under current-culture comparison, with
        /// or without case, or -1. Unlike indexOf, a null s0 is compared rather than rejected and
        /// matches a null entry.
        /// </summary>
        public static int getEqual(string s0, bool ignoreCase, params string[] cmps)
        {
            StringComparer comp = ignoreCase ? StringComparer.CurrentCultureIgnoreCase : StringComparer.CurrentCulture;
            for (int i = 0; i < cmps.Length; i++)
            {
                if (comp.Equals(s0, cmps[i]))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Uses the current culture's case rules; two nulls compare equal, and null never equals a
        /// non-null string.
        /// </summary>
        public static bool equalsIgnoreCase(string s0, string s1)
        {
            return String.Compare(s0, s1, true) == 0;
        }

        /// <summary>
        /// Gets the XmlSerializer for a given type from the type registry.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static XmlSerializer createSerializer(Type type)
        {
            // Always asks the registry's getSerializer; getSerializer below tries checkSerializer
            // first and only then comes here.
            return BWCtrlTypeRegistry.Instance.getSerializer(type);
        }
        public static XmlSerializer getSerializer(Type t)
        {
            XmlSerializer ser = BWCtrlTypeRegistry.Instance.checkSerializer(t);
            if (ser == null)
                ser = createSerializer(t);

            return ser;
        }

        /// <summary>
        /// Reports failure when deserialization returned null or a value equal to default(T), so a
        /// successfully read default value such as 0 or false also counts as failure.
        /// </summary>
        public static bool tryDeserialize<T>(out T t, string ser) 
        {
            t = deserialize<T>(ser);
            return t != null && !t.Equals(default(T));
        }

        public static T deserialize<T>(XmlNode n)
        {
            return deserialize<T>(typeof(T), n);
        }

        public static T deserialize<T>(string ser )
        {
            return deserialize<T>(typeof(T), ser);
        }

        public static T deserialize<T>(XmlSerializer s, XmlNode n)
        {
            // After reading, a result that is a BDomContainer is handed the source node through
            // setDOM.
            T o = deserialize<T>(s, n.OuterXml);
            if (o != null && o is BDomContainer)
                ((BDomContainer)(object)o).setDOM(n);
            return o;
        }

        /// <summary>
        /// Catches only InvalidOperationException, which XmlSerializer raises for malformed or
        /// unexpected XML, logs it with a snippet near the error and returns default(T). Other
        /// exceptions, including a failed cast to T, reach the caller.
        /// </summary>
        public static T deserialize<T>(XmlSerializer s, string ser)
        {
            try
            {
                object o = s.Deserialize(new StringReader(ser));
                return (T)o;
            }
            catch (System.InvalidOperationException x)
            {
                BWLog.warning(guessXmlError(ser, x), x);
                return default(T);
            }
        }

        public static T deserialize<T>(Type t, XmlNode n)
        {
            T o = deserialize<T>(t, n.OuterXml);
            if (o != null && o is BDomContainer)
                ((BDomContainer)(object)o).setDOM(n);
            return o;
        }

        /// <summary>
        /// Main deserialization path: reuses a serializer the registry already has, and otherwise
        /// creates one. For a created serializer, the logging/unknownElems and logging/unknownAttrs
        /// settings decide whether handlers are attached that log each unknown element or attribute
        /// with its line and position.
        /// </summary>
        public static T deserialize<T>(Type t, string ser)
        {
            XmlSerializer s = BWCtrlTypeRegistry.Instance.checkSerializer(t);
            
            if ( s == null )
            {
                s = createSerializer(t);

                if (BWConfig.Com.getValue(false, "logging", "unknownElems"))
                {
                // Handlers are attached only to a serializer this call created, so a serializer
                // that checkSerializer already returned logs nothing about unknown content.
                s.UnknownElement += new System.Xml.Serialization.XmlElementEventHandler(
                    (o, args) => {
                        string msg = string.Format("Unknown element:\nLine: {0} Pos: {1}\n{2}\n", args.LineNumber, args.LinePosition, args.Element.OuterXml);
                        BWLog.log(LogLevel.warning, msg);
                    });
                }

                if (BWConfig.Com.getValue(false, "logging", "unknownAttrs"))
                {
                s.UnknownAttribute += new System.Xml.Serialization.XmlAttributeEventHandler(
                    (o, args) => {
                        string context = args.ObjectBeingDeserialized.ToString();
                        string msg = string.Format("Unknown attribute: {0}=\"{1}\" [Line: {2} Pos: {3}]\nNear: {4}...\n",
                            args.Attr.Name, args.Attr.Value, args.LineNumber, args.LinePosition, context);
                        BWLog.log(LogLevel.warning, msg);
                    });
                }
            }

            try
            {
                object o = s.Deserialize(new StringReader(ser));
                return (T)o;
            }
            catch( InvalidOperationException x )
            {
                BWLog.warning(guessXmlError(ser, x), x);
                return default(T);
            }
        }

        /// <summary>
        /// Takes the last two numbers from the exception message, which XmlSerializer writes as
        /// "... (a, b).", and uses the last one directly as a character index into content.
        /// Example: for "(1, 12)." the search starts at content[12], walks back to the nearest
        /// '&lt;' and takes offs + 40 characters from there. A parse error or an index out of range
        /// returns an empty string.
        /// </summary>
        public static string guessXmlError(string content, Exception x)
        {
            string[] parts = x.Message.Split(new char[] { '(', ',', ' ', ')', '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 2)
            {
                try
                {
                    int p = short.Parse(parts[parts.Length - 2]);
                    int line = short.Parse(parts[parts.Length - 1]);
                    int offs = 0;
                    // search back until begin of tag is found
                    int beg = line;
                    while (beg > 0 && content[beg] != '<')
                    {
                        beg--;
                        offs++;
                    }
                    StringBuilder sb = new StringBuilder("Error near:\n  ... ");
                    sb.Append(content.Substring(beg, offs + 40)).Append(" ...");
                    return sb.ToString();
                }
                catch(Exception e ) { }
            }
            return string.Empty;
        }

        /// <summary>
        /// Lets XMLUtils.guessType choose the type from the XML text and deserializes it as object;
        /// returns null when no type is found.
        /// </summary>
        public static object deserialize( string ser )
        {
            Type iClass = XMLUtils.guessType(ser);
            if ( iClass != null )
                return deserialize<object>(iClass, ser);
            return null;
        }

        /// <summary>
        /// Serializes with the shared namespace table XMLUtils.BWSerNSS into a StringBuilder; the
        /// text keeps whatever XML declaration the writer emits, and serializeRaw strips it.
        /// </summary>
        public static string serialize(object e)
        {
            XmlSerializer s = createSerializer(e.GetType());

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            XmlWriter xw = XmlWriter.Create(sb);

            s.Serialize(xw, e, XMLUtils.BWSerNSS);
            return sb.ToString();
        }

        /// <summary>
        /// Gives the same output with a leading &lt;?...?&gt; declaration removed. When the root
        /// element has no bw: prefix, every opening and closing tag text with the root name also
        /// gets one. Example: &lt;item a="1"&gt;&lt;x/&gt;&lt;/item&gt; becomes &lt;bw:item
        /// a="1"&gt;&lt;x/&gt;&lt;/bw:item&gt;.
        /// </summary>
        public static string serializeRaw(object e)
        {
            XmlSerializer s = createSerializer(e.GetType());

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            XmlWriter xw = XmlWriter.Create(sb);

            s.Serialize(xw, e, XMLUtils.BWSerNSS);
            string res = sb.ToString();
            // remove heading xml anotation 
            if (res.StartsWith("<?") )
                res = res.Substring(res.IndexOf("?>") + 2);
            if (!res.StartsWith("<bw:"))
            {
                // The root name ends at the first '>' or space. Replace works on plain text, so
                // any tag text starting with the root name, such as <itemList inside <item>, is
                // prefixed too.
                string tag = res.Substring(1, res.IndexOfAny(new char[] { '>', ' ' }) - 1);
                res = res.Replace("<" + tag, "<bw:" + tag);
                res = res.Replace("</" + tag, "</bw:" + tag);
            }
            return res;
        }

        /// <summary>
        /// Exceptions from creating the serializer or writing are swallowed, so on failure s keeps
        /// whatever was already written and the caller gets no signal.
        /// </summary>
        public static void serialize(object e, XmlWriter s)
        {
            try
            {
                XmlSerializer ser = createSerializer(e.GetType());
                ser.Serialize(s, e, XMLUtils.BWSerNSS);
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Same silent handling as the XmlWriter overload, writing to a TextWriter instead.
        /// </summary>
        public static void serialize(object e, TextWriter s)
        {
            try
            {
                XmlSerializer ser = createSerializer(e.GetType());
                ser.Serialize(s, e, XMLUtils.BWSerNSS);
            }
            catch (System.Exception x) { }
        }

        /// <summary>
        /// Walks Parent links to the outermost control: the form for a control inside one, or c
        /// itself when it has no parent.
        /// </summary>
        public static Control getRootContainer(Control c)
        {
            Control rc=c;
            while (rc.Parent != null)
                rc = rc.Parent;
            return rc;
        }

        /// <summary>
        /// Searches the whole tree under c's root container for controls with this Name and returns
        /// the first found; null for a null name or no match.
        /// </summary>
        public static Control getRelativeControl(Control c, string name)
        {
            if (name != null)
            {
                Control[] ctrls = getRootContainer(c).Controls.Find(name, true);
                return (ctrls != null && ctrls.Length > 0) ? ctrls[0] : null;
            }
            return null;
        }

        /// <summary>
        /// Sibling means the neighbour in the parent's Controls collection, which follows z-order,
        /// not tab or visual order. Returns false with ps null when c is first or has no parent.
        /// </summary>
        public static bool getPrevSibling(Control c, out Control ps)
        {
            Control p = c.Parent;
            ps = null;
            if (p != null)
            {
                for (int i = 0; i < p.Controls.Count; i++)
                {
                    Control ctrl = p.Controls[i];
                    if (ctrl == c)
                    {
                        if (i > 0)
                        {
                            ps = p.Controls[i - 1];
                            return true;
                        }
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of getPrevSibling: false with ns null when c is last in its parent's collection
        /// or has no parent.
        /// </summary>
        public static bool getNextSibling(Control c, out Control ns)
        {
            Control p = c.Parent;
            ns = null;
            if (p != null)
            {
                for( int i = 0; i < p.Controls.Count; i++  )
                {
                    Control ctrl = p.Controls[i];
                    if (ctrl == c)
                    {
                        if (i < p.Controls.Count-1)
                        {
                            ns = p.Controls[i + 1];
                            return true;
                        }
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tries each non-null target in turn and returns the value of the first readable property
        /// found along the dotted path name; null when no target has it, which looks the same as a
        /// property whose value is null.
        /// </summary>
        public static object getProperty( string name, params object[] targets )
        {
            foreach( object t in targets )
            {
	            if (t != null)
	            {
                    object o;
                    PropertyInfo p = getPropertyInfo(name, t, out o);
                    if (p != null && p.CanRead)
                    {
                        return p.GetValue(o, null);
                    }
	            }
            }
            return null;
        }

        public static PropertyInfo getPropertyInfoShort( string name, object target )
        {
            // Public instance lookup ignoring case; throws AmbiguousMatchException when two public
            // properties differ only in case.
            return target.GetType().GetProperty(name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Expects "a.b..c(.x.y)*".
        /// </summary>
        /// <param name="name"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static PropertyInfo getPropertyInfo( string name, object target, out object tgt )
        {
            // Example: "Font.Size" on a control finds Font, reads its value, then finds Size on
            // that Font; the Size PropertyInfo is returned and tgt is the Font object.
            // Intermediate values are read with GetValue, so a null in the middle of the chain
            // throws at the next lookup.
            string [] names = name.Split('.');
            tgt = null;
            if (target != null)
            {
                PropertyInfo p = null;
                object t = target;
                for (int i = 0; i < names.Length; i++)
                {
                    p = getPropertyInfoShort(names[i], t);
                    if (p == null)
                        return null;
                    // Note: Need to remember last element of the chain, as this is the one used for the conversion.
                    tgt = t;
                    // The last segment's value is not read, only its PropertyInfo, so the caller
                    // can read or write it on tgt.
                    if (i < names.Length - 1)
                        t = p.GetValue(t, null);
                }
                return p;
            }
            return null;
        }

        /// <summary>
        /// Assigns directly when the value's runtime type equals the property type; otherwise the
        /// property type's TypeConverter converts it, e.g. the string "12" into an int property. A
        /// failed conversion is logged and returns false. A null value throws from GetType, and
        /// SetValue exceptions reach the caller.
        /// </summary>
        public static bool setProperty( PropertyInfo pi, object value, object target)
        {
            if (pi != null && pi.CanWrite)
            {
                object val;
                if (pi.PropertyType.Equals(value.GetType()))
                    val = value;
                else
                {
                    try
                    {
                        TypeConverter pc = TypeDescriptor.GetConverter(pi.PropertyType);
                        val = pc.ConvertFrom(value);
                    }
                    catch (Exception x)
                    {
                        BWLog.warning(string.Format("Inconvertible prop value: {0} {1}",
                            pi.Name, value), x);
                        return false;
                    }
                }
                pi.SetValue(target, val, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the property on the first target whose dotted path resolves to a writable property
        /// and whose conversion succeeds; later targets are left untouched.
        /// </summary>
        public static bool setProperty( string name, object value, params object[] targets )
        {
            foreach( object t in targets )
            {
	            if (t != null)
	            {
                    object o;
                    if (setProperty(getPropertyInfo(name, t, out o), value, o))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a window message to the BWCtrl stored in the Tag of the control that owns its
        /// window handle, falling back to the control that contains that handle as a child window.
        /// </summary>
        public static BWCtrl getMsgSource(System.Windows.Forms.Message m)
        {
            Control c = Control.FromHandle(m.HWnd);
            if ( c == null )
            {
                c = Control.FromChildHandle(m.HWnd);
            }
            if (c != null && c.Tag is BWCtrl)
                return (c.Tag as BWCtrl);
            return null;
        }

        public static void beep()
        {
            System.Media.SystemSounds.Beep.Play();
        }
        
        /// <summary>
        /// The property type must be exactly T; a derived or convertible type returns def, e.g. an
        /// int property read with T = long gives def.
        /// </summary>
        public static T getProperty<T>(object o, string name, T def)
        {
            PropertyInfo pi = o.GetType().GetProperty(name);
            if (pi != null)
            {
                if (pi.PropertyType == typeof(T))
                    return (T)pi.GetValue(o, null);
            }
            return def;
        }

        /// <summary>
        /// Sets properties from "chain" of targets. first match disalows further setting.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="targets"></param>
        /// <returns></returns>
        public static bool setProperty_cached(string name, object value, params object[] targets)
        {
            // Unlike setProperty(string, ...), name is one property, not a dotted path, and a
            // failed conversion throws instead of being logged.
            foreach( object t in targets )
            {
                if (t != null)
                {
                    PropertyInfo pi = t.GetType().GetProperty(name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                    if (pi != null && pi.CanWrite)
                    {
                        object val;
                        if (pi.PropertyType.Equals(value.GetType()))
                            val = value;
                        else
                        {
                            TypeConverter pc = TypeDescriptor.GetConverter(pi.PropertyType);
                            val = pc.ConvertFrom(value);
                        }
                        pi.SetValue(t, val, null);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// One-way binding: copies refCtrl's property to the same-named property of ctrl now, and
        /// again each time refCtrl raises &lt;prop&gt;Changed. The handler is stored in handle for
        /// unbindProperty, and a non-null handle skips the whole call. If the event is absent, the
        /// value is still copied once, but false is returned and handle stays null.
        /// </summary>
        public static bool bindProperty(ref object handle, Control ctrl, string prop, Control refCtrl)
        {
            if ( handle == null )
            {
                PropertyInfo pi = refCtrl.GetType().GetProperty(prop);
                if (pi == null)
                    return false;

                // The lambda captures pi, refCtrl and ctrl, so each event reads the live value at
                // that moment.
                EventHandler eh = (object s, EventArgs e) =>
                {
                    object o = pi.GetValue(refCtrl, null);
                    BWSysUtils.setProperty(prop, o, ctrl);
                };

                object ov = pi.GetValue(refCtrl, null);
                setProperty(prop, ov, ctrl);

                // The event is found by naming convention, e.g. prop Text gives TextChanged; its
                // delegate type must be EventHandler for AddEventHandler to accept eh.
                EventInfo ei = refCtrl.GetType().GetEvent(prop + "Changed");
                if (ei != null)
                {
                    ei.AddEventHandler(refCtrl, eh);
                    handle = eh;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the bytes into a new expandable MemoryStream and rewinds it, so reading starts at
        /// the first byte.
        /// </summary>
        public static System.IO.MemoryStream createStream(byte[] data)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            ms.Write(data, 0, data.Length);
            ms.Flush();
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }

        /// <summary>
        /// Detaches the handler stored by bindProperty; handle must hold that same EventHandler,
        /// and it is cleared only when the event exists.
        /// </summary>
        public static bool unbindProperty(ref object handle, Control ctrl, string prop, Control refCtrl)
        {
            if (handle != null)
            {
                EventInfo ei = refCtrl.GetType().GetEvent(prop + "Changed");
                if (ei != null)
                {
                    ei.RemoveEventHandler(refCtrl, (EventHandler)handle);
                    handle = null;
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Rooted paths are made absolute and lose trailing separators, e.g. C:\a\..\b\ gives C:\b,
        /// while a drive root C:\ becomes C:. If GetFullPath throws, the input comes back
        /// unchanged. Relative paths only have '/' replaced by the directory separator.
        /// </summary>
        public static string normalizePath(string p)
        {
            if ( p == null )
                return string.Empty;

            if (Path.IsPathRooted(p))
            {
                try
                {
                    string s = Path.GetFullPath(p);
                    s = s.TrimEnd(Path.DirectorySeparatorChar);
                    return s;
                }
                catch (Exception) { return p; }
            }
            return p.Replace(
                '/',
                Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Prefers a strict absolute parse for well-formed strings; anything else, relative
        /// references included, goes through TryCreate with RelativeOrAbsolute, so the result may
        /// be a relative Uri. Returns null only when both parses fail.
        /// </summary>
        public static Uri getAbsoluteUri(string u)
        {
            if (Uri.IsWellFormedUriString(u, UriKind.Absolute))
            {
                try
                {
                    return new Uri(u);
                }
                catch (Exception x) { }
            }
            Uri c;
            if (Uri.TryCreate(u, UriKind.RelativeOrAbsolute, out c))
            {
                return c;
            }
            return null;
        }

        /// <summary>
        /// Measures the control's text in its font without a width limit, with the height capped at
        /// the height the layout assigns from the parent's size, and truncates to whole pixels; the
        /// control needs a parent.
        /// </summary>
        public static int getPreferredWidth(BWElement c)
        {
            using (Graphics g = c._ctrl.CreateGraphics())
            {
                Rectangle bounds = c.Layout.getBounds(c._ctrl.Parent.Size);
                SizeF sf = g.MeasureString(c._ctrl.Text, c._ctrl.Font, new SizeF(float.MaxValue, bounds.Height));
                g.Dispose();
                return (int)sf.Width;
            }
        }

        /// <summary>
        /// Measures the text wrapped to the width the layout assigns, so the result is the height
        /// that text needs at that width, truncated to whole pixels.
        /// </summary>
        public static int getPreferredHeight(BWElement c)
        {
            using (Graphics g = c._ctrl.CreateGraphics())
            {
                Rectangle bounds = c.Layout.getBounds(c._ctrl.Parent.Size);
                SizeF sf = g.MeasureString(c._ctrl.Text, c._ctrl.Font, bounds.Width);
                g.Dispose();
                return (int)sf.Height;
            }
        }

        /// <summary>
        /// True when no Form is found among the control's ancestors; false for null.
        /// </summary>
        public static bool isEmbeddedClient(Control c)
        {
            if (c != null)
            {
                Form f = c.FindForm();
                return f == null;
            }
            return false;
        }

        /// <summary>
        /// Performs the same walk as getRootContainer; the loop ends at the first control without a
        /// parent.
        /// </summary>
        public static Control getToplevelCtrl(Control c)
        {
            Control c0 = c;
            while (true)
            {
                if (c0.Parent == null)
                    return c0;
                c0 = c0.Parent;
            }
        }

        public static Control getActiveControl(Control c0)
        {
            // search for toplevel form and then ask for active control as it keeps track in container subj:=topform
            ContainerControl form = null;
            // form ends up as the outermost ContainerControl, the top-level form itself included.
            for( Control c = c0; c != null; c = c.Parent ) 
                if ( c as ContainerControl != null )
                    form = c as ContainerControl;

            if (form != null)
            {
                // Descends through nested containers' ActiveControl, so the result is the
                // innermost active control, e.g. form, then a UserControl, then its text box gives
                // the text box.
                Control ret = form.ActiveControl;
                while (ret is ContainerControl)
                    ret = ((ContainerControl)ret).ActiveControl;
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Recursive form starting at root: it follows ActiveControl down through containers and
        /// assigns the first non-container it reaches. That is root itself when root is not a
        /// container, or null when a container has no active control.
        /// </summary>
        public static void getActiveControl(Control root, ref Control active)
        {
            if (root as ContainerControl != null)
                getActiveControl(((ContainerControl)root).ActiveControl, ref active);
            else
                active = root;            
        }

        /// <summary>
        /// Depth-first search for the control whose Focused is true; fc must be null on entry, and
        /// once it is set every remaining branch returns at once.
        /// </summary>
        public static void getFocusedControl(Control root, ref Control fc)
        {
            if (fc != null || root == null)
                return;
            if (root.Focused)
                fc = root;
            else if (root.HasChildren)
            {
                foreach (Control c in root.Controls)
                    getFocusedControl(c, ref fc);
            }
        }

        /// <summary>
        /// Depth-first search by exact, case-sensitive Name, checking a parent before its children;
        /// the first match wins and stops the rest of the search. name must not be null.
        /// </summary>
        public static void getControlByName(string name, Control root, ref Control fc)
        {
            if (fc != null || root == null)
                return;
            if (name.Equals(root.Name))
                fc = root;
            else if (root.HasChildren)
            {
                foreach (Control c in root.Controls)
                    getControlByName(name, c, ref fc);
            }
        }

        /// <summary>
        /// Collects, from each open form, the innermost visible control under the screen point,
        /// putting a match that is its form's active control first. Returns null, not an empty
        /// list, when nothing is hit.
        /// </summary>
        public static List<Control> getControlsAtScreenPoint( Point pos )
        {
            List<Control> res = null;
            foreach( Form f in Application.OpenForms )
            {
                Point clPos = f.PointToClient(pos);
                Control c = getControlAtPoint(f, clPos);
                if (c != null)
                {
                    if (res == null)
                        res = new List<Control>();
                	if (f.ActiveControl == c)
                        res.Insert(0, c);
                    else
                        res.Add(c);
                }
            }
            return res;
        }

        /// <summary>
        /// pos is in container's client coordinates. The first visible child in collection order
        /// whose bounds contain it is chosen, and the search recurses with the point shifted into
        /// that child's coordinates. Example: point (50, 40) over a child at (30, 20) is passed on
        /// as (20, 20).
        /// </summary>
        public static Control getControlAtPoint(Control container, Point pos)
        {
            Control c, res;
            foreach (Control cv in container.Controls)
            {
                if (cv.Visible && cv.Bounds.Contains(pos))
                {
                    res = getControlAtPoint(cv, new Point(pos.X - cv.Left, pos.Y - cv.Top));
                    if (res == null)
                        return cv;
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the application-wide wait cursor and sends WM_SETCURSOR to the form to make the new
        /// cursor take effect. Unless the UI is stateful, it also switches the wait cursor of every
        /// browser element on the form.
        /// </summary>
        public static void setWaitCursor(Form f, bool b)
        {
            Application.UseWaitCursor = b;
            // since winforms 1.x
            // this event was already often "broken" for some OSs, so we need "the other door"
            Win32.SendMessage(f.Handle, Win32.WM_SETCURSOR, f.Handle, (IntPtr)1);

            if (BWSubsys.StatefulUI)
                return;

            // iterate thru all tags with references to ctrl
            List<BWElement> res = new List<BWElement>();
            getCtrlInstances<WebBrowser>(f, res);
            // The foreach casts each collected BWElement to BWBrowser, so every WebBrowser control
            // found must carry a BWBrowser in its Tag.
            foreach (BWBrowser browser in res)
            {
                browser.useWaitCursor(b);
            }
        }

        /// <summary>
        /// Suppresses the beep of the Enter key.
        /// </summary>
        /// <param name="e"></param>
        public static void suppressKeyEnterBing(System.Windows.Forms.KeyEventArgs e)
        {
            // Only a bare Enter matches, because KeyData includes modifiers; Shift+Enter passes
            // through.
            if (e.KeyData == Keys.Return)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Walks the whole tree from root, root included, and appends the BWElement tag of every
        /// control that is a T. A control of type T without such a tag is skipped, but its children
        /// are still searched.
        /// </summary>
        public static void getCtrlInstances<T>(Control root, List<BWElement> ctrls)
        {
            Type t = typeof(T);
            if ( t.IsInstanceOfType(root) )
            {
                if (root.Tag as BWElement != null)
                    ctrls.Add(root.Tag as BWElement);
            }

            if (root.HasChildren)
            {
                foreach (Control c in root.Controls)
                    getCtrlInstances<T>(c,ctrls);
            }
        }

        public static string getFocusedControlName(BWElement root)
        {
            // Returns the Name of the focused control under the element's control; null when the
            // element is not a BWCtrl, has no control or nothing is focused.
            if ( root is BWCtrl && root._ctrl != null)
            {
                Control c = null;
                BWSysUtils.getFocusedControl(root._ctrl, ref c);            
                return c != null ? c.Name : null;
            }
            return null;
        }

        public static bool focusControlByName(BWElement root, string name)
        {
            // Resolves name as a one-segment path from root and focuses that element's control;
            // true whenever such a BWCtrl with a control exists, whatever Focus returns.
            if (!string.IsNullOrEmpty(name))
            {
                BWElement c0 = root.getElementByPath(
                    new string[] { name }, 0);

                if (c0 is BWCtrl && c0._ctrl != null)
                {
                    c0._ctrl.Focus();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This method will retrieve the next ordinary Control ignoring the containers. 
        /// If all containers can be left intentionally, use container.GoToControl(cCur).
        /// </summary>
        /// <param name="cCur"></param>
        /// <param name="cNext"></param>
        /// <returns></returns>
        public static bool getNextTab(Control cCur, ref Control cNext)
        {
            Control cb = cCur;
            do
            {
                // Steps forward in tab order from cCur and returns the first focusable control
                // whose tag is a BWCtrl not in the readOnly state; focusable controls without a
                // BWCtrl tag are passed over. cCur must have a parent.
                cb = cb.Parent.GetNextControl(cb, true);                
                if (cb != null && cb.CanFocus )
                {
                    if (cb.Tag is BWCtrl)
                    {
                        BWCtrl c = cb.Tag as BWCtrl;
                        if (!equalsIgnoreCase(BWStateStyles.State.readOnly.ToString(), c.State))
                        {
                            cNext = cb;
                            return true;
                        }
                    }
                }
            } while (cb != null);

            cNext = null;
            return false;
        }

        public static Control getNextTab(ScrollableControl container, Control cCur)
        {
            // Scans forward in the container's tab order and returns the first leaf control that
            // can take focus, is a tab stop and is enabled; null at the end, with no wrap to the
            // start.
            for (Control c = container.GetNextControl(cCur, true); c != null; c = container.GetNextControl(c, true))
            {
                if (!c.HasChildren && c.CanFocus && c.TabStop && c.Enabled)
                {
                    return c;
                }
            }
            return null;
        }

        public static Control getLastTab(ScrollableControl container, Control cCur)
        {
            Control lastC = null;
            // Walks to the end of the tab order from cCur and keeps the last qualifying leaf whose
            // direct parent is the container itself; nested leaves are not counted.
            for (Control c = container.GetNextControl(cCur, true); c != null; c = container.GetNextControl(c, true))
            {
                if (!c.HasChildren && c.CanFocus && c.TabStop && c.Enabled)
                {
                    if ( c.Parent == container )
                        lastC = c;
                }
            }
            return lastC;
        }
        
        /// <summary>
        /// Convert string to boolean with allowed "true" => true and others like "false" => false.
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool parseBool(string b)
        {
            return BWSysUtils.equalsIgnoreCase("true", b);
        }

        /// <summary>
        /// Converts milliseconds since 1970 to a DateTime and back. It scales to 100 ns ticks from
        /// 1601 and then shifts by the ticks from 1601 to 1970. Example: 0 maps to 1970-01-01 UTC.
        /// </summary>
        public static DateTime dateTimeFromUTime(long tm)
        {
            return DateTime.FromFileTimeUtc(tm*10000L + FILETIME_1970);
        }
        private const long FILETIME_1970 = 116444736000000000L;

        /// <summary>
        /// Inverse of dateTimeFromUTime: a Local value is converted to UTC by ToFileTimeUtc, and
        /// the division drops sub-millisecond ticks.
        /// </summary>
        public static long utimeFromDateTime(DateTime dt)
        {
            return (dt.ToFileTimeUtc() - FILETIME_1970)/10000L;
        }

        /// <summary>
        /// Recognises a string that begins with key followed by values split on ',', ';' or ']',
        /// converting each piece with T's TypeConverter and dropping empty pieces. Example: key
        /// "range[" and "range[5,10]" give {5, 10}. A string not starting with key gives false and
        /// null.
        /// </summary>
        public static bool splitRange<T>(object o, string key, out T[] range)
        {
            string str = o.ToString();

            if (str.StartsWith(key))
            {
                string[] pars = str.Substring(key.Length).Split(new char[] { ',', ';', ']' }, StringSplitOptions.RemoveEmptyEntries);
                range = new T[pars.Length];
                for (int i=0; i < pars.Length; i++ )
                    range[i] = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(pars[i]);
                return true;
            }
            else
            {
                range = null;
                return false;
            }
        }

        /// <summary>
        /// Checks val against every entry in c that starts with key: the first number is an
        /// inclusive lower bound and the second an inclusive upper bound. Example: an entry
        /// "range[3,8]" with key "range[" accepts 3 to 8 and rejects 9. Entries without the key are
        /// ignored, and an empty collection accepts everything.
        /// </summary>
        public static bool isInRange(ICollection c, string key, int val)
        {
            int[] range;
            foreach (object o in c)
            {
                if (BWSysUtils.splitRange(o, key, out range))
                {
                    if (range.Length != 0 && range[0] > val)
                        return false;
                    if (range.Length > 1 && range[1] < val)
                        return false;
                }
            }
            return true;
        }

        public static bool hasTransparentState(Control c, bool def)
        {
            // An erroneous or required state forces false and a disabled state forces true,
            // ignoring case; any other state, or a null tag, returns def. A Tag that is not a
            // BWCtrl makes the cast throw.
            BWCtrl tag = (BWCtrl)c.Tag;
            if (tag != null)
            {
                if (BWSysUtils.equalsIgnoreCase("erroneous", tag.State) || BWSysUtils.equalsIgnoreCase("required", tag.State))
                {
                    return false;
                }
                if (BWSysUtils.equalsIgnoreCase("disabled", tag.State))
                {
                    return true;
                }
            }
            return def;
        }
        
        public static void processLater<T>(int delay, T obj, Action<T> action)
        {
          // Runs action(obj) once after about delay ms with a WinForms timer, then stops and
          // disposes the timer. Tick is raised through the message loop of the calling thread, so
          // that thread must have one, and delay must be positive.
          System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
          t.Interval = delay;
          t.Start();
          // Attaching after Start is still in time, because Tick can only be raised from this
          // thread's message loop after this method returns.
          t.Tick += (o, e) =>
            {
              action(obj);
              t.Stop();
              t.Dispose();
            };            
        }

        /// <summary>
        /// Calls fs every interval on thread-pool threads, passing the number of tries left, until
        /// it returns true or maxloop tries are used; fa then gets the elapsed ms, or -1 on the
        /// tick after the last failed try. Example: maxloop 5, interval 100 ms, fs true on the
        /// second tick: repeats goes 5, 4, 3, fs(3) is true and fa gets (5-3)*100 = 200.
        /// </summary>
        public static void periodicTask(Func<int, bool> fs, Action<double> fa, TimeSpan interval, int maxloop)
        {
            int repeats = maxloop;
            // AutoReset keeps the timer firing until one of the two Stop calls runs inside the
            // handler.
            var timer = new System.Timers.Timer
            {
                AutoReset = true,
                Enabled = true,
                Interval = interval.TotalMilliseconds
            };
            timer.Elapsed += (o, e) =>
            {
                if (repeats-- > 0)
                {
                    if (fs(repeats))
                    {
                        timer.Stop();
                        fa((maxloop - repeats) * interval.TotalMilliseconds);
                    }
                }
                else
                {
                    timer.Stop();
                    fa(-1);
                }
            };

            timer.Start();
        }

        /// <summary>
        /// Imitates that subj ctrl´s input is interrupted and some other ctrl gets focus
        /// </summary>
        /// <param name="emitter"></param>
        public static bool pretendFocusChange(Control emitter)
        {
            // Finds the active control in the emitter's top-level tree and, if it is another
            // control with a focuslost event, processes that event so the control acts as if it
            // lost focus; focus itself does not move.
            Control cl=null;

            BWSysUtils.getActiveControl(BWSysUtils.getToplevelCtrl(emitter), ref cl);
            if (cl != null && !cl.Equals(emitter))
            {
                BWCtrl ctrl = cl.Tag as BWCtrl;
                BWEvent be = (ctrl != null && ctrl._events != null) ? ctrl._events.getEvent("focuslost") : null;
                if (be != null)
                {
                    ctrl.processEvent(be, null);
                    return true;
                }
            }
            return false;
        }

        public static bool handleScrolled( Control cc, int op )
        {
            // Raises the control's scrolled event with the code in @vscroll; false when the Tag is
            // not a BWCtrl or has no such event.
            BWCtrl cl = cc.Tag as BWCtrl;
            BWEvent be = (cl != null && cl._events != null) ? cl._events.getEvent("scrolled") : null;
            if (be != null)
            {
                Dictionary<string,object> args = new Dictionary<string,object>();
                args.Add("@vscroll", op);
                cl.processEvent(be, args);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A due time of zero or less runs the callback at once on the caller's thread. Otherwise a
        /// one-shot threading timer runs it; the callback holds the timer, so it is not collected
        /// before it fires, and disposes it.
        /// </summary>
        public static void processLater(TimerCallback tb, int dueTime)
        {
            if (dueTime <= 0)
            {
                tb(null);
            }
            else
            {
                System.Threading.Timer t = null;
                // The timer is created disarmed and armed with Change only after t is assigned, so
                // the callback can never run while t is still null.
                t = new System.Threading.Timer(o => { t.Dispose(); tb(o); }, null, Timeout.Infinite, Timeout.Infinite);
                t.Change(dueTime, Timeout.Infinite);
            }
        }

        public static bool handleScrollChange(ScrollableControl cc, ScrollEventArgs se)
        {
            // Turns a vertical scroll into a scrolled event with a code: 1 when scrolling up
            // reaches the minimum, 2 when scrolling down reaches the last page (Maximum -
            // LargeChange), 3 for the end of any other scroll. An unchanged value raises nothing.
            // Example: Maximum 100 and LargeChange 20, scrolling down to 80 gives code 2.
            int c = se.NewValue - se.OldValue;
            if (c == 0)
                return false;
            // Only vertical scrollbar events invoke the scrolled event.
            if (se.ScrollOrientation == ScrollOrientation.VerticalScroll)
            {
                int i = 0;
                if (c < 0 && !(se.NewValue > cc.VerticalScroll.Minimum))
                    i = 1;
                else if (c > 0 && !(se.NewValue < (cc.VerticalScroll.Maximum - cc.VerticalScroll.LargeChange)))
                    i = 2;
                else if (se.Type == ScrollEventType.EndScroll)
                    i = 3;

                if (i > 0)
                {
                    BWSysUtils.handleScrolled(cc, i);
                    return true;
                }
            }
            return false;
        }
        
        public static Dictionary<string,string> parseDict(byte[] data)
        {
            Dictionary<string, string> res = new Dictionary<string, string>();
            try
            {
                // Decodes with Encoding.Default and reads one "tag: value" pair from the first
                // line, trimming both sides, e.g. "Mode : fast" gives Mode -> fast; later lines
                // are not read. A line without ':' makes Substring throw, and the catch returns an
                // empty dictionary.
                using (StringReader reader = new StringReader(Encoding.Default.GetString(data)))
                {
                    string line = reader.ReadLine();
                    if (line != null)
                    {
                        int idx = line.IndexOf(':');
                        string tag = line.Substring(0, idx).Trim();
                        string val = line.Substring(idx + 1).Trim();
                        res.Add(tag, val);
                    }
                }
            }
            catch (Exception) 
            {
            }
            return res;
        }

        /// <summary>
        /// Replaces forward slashes with the directory separator.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string normalizeSlashes(string path)
        {
            if ( path == null )
                return string.Empty;
            return path.Replace(
                '/',
                Path.DirectorySeparatorChar);
        }

        public static string buildPath(string bb, string path)
        {
            if (!string.IsNullOrEmpty(bb))
            {           
                Uri u;
                if (Uri.TryCreate(new Uri(bb), path, out u))
                    return u.ToString();
            }
            return path;
        }

        public static bool isOnNetworkDrive(string pathName)
        {
            if (Path.IsPathRooted(pathName))
            {
                try
                {
                    // Builds the drive root from the text before the first volume separator, e.g.
                    // X:\data\f.txt gives X:\, and asks the drive-type call whether that root is a
                    // remote drive.
                    string[] pn = pathName.Split(Path.VolumeSeparatorChar);
                    string s = pn[0] +
                        Path.VolumeSeparatorChar + Path.DirectorySeparatorChar;
                    Win32.DriveType dt = Win32.GetDriveType(s);
                    return (dt == Win32.DriveType.Remote);
                }
                catch (Exception) { }
            }
            return false;
        }

        public static Uri createLocalUri(string src)
        {
            Uri un = new Uri(src, UriKind.RelativeOrAbsolute);
            if (!un.IsAbsoluteUri)
            {
                string cp = Directory.GetCurrentDirectory().Replace('\\', '/');
                un = new Uri("file:///" + cp + "/" + src, UriKind.Absolute);
            }
            return un;
        }

        public static string getQuotedCmdlineArgs(string[] args)
        {
            // Quotes each argument in place, so the caller's array is changed, then joins the
            // results with spaces.
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = getQuotedCmdlineArg(args[i]);
            }
            return String.Join(" ", args);
        }

        public static string getQuotedCmdlineArg(string s)
        {
            // Quotes only when a space appears after the first character and the text does not
            // already start with a quote; embedded quotes are not escaped. Example: my file.txt
            // becomes "my file.txt".
            if (s.IndexOf(' ') > 0 && !s.StartsWith("\""))
                return String.Format("\"{0}\"", s);
            return s;
        }

        public static Rectangle screenAdjust(Rectangle r)
        {
            // Clamps against the size of the primary screen's working area, taken as starting at
            // (0, 0).
            constrainTo(ref r, Screen.PrimaryScreen.WorkingArea.Size);
            return r;
        }

        /// <summary>
        /// Moves the rectangle inside 0..ss and shrinks a side only when it is larger than the
        /// area. Example: ss 1000x700 and rectangle (900, -20, 300, 200) gives (700, 0, 300, 200).
        /// </summary>
        public static void constrainTo(ref Rectangle rb, Size ss)
        {
            // keep window always visible
            if (rb.X < 0)
                rb.X = 0;
            if (rb.Y < 0)
                rb.Y = 0;
            if (rb.X + rb.Width > ss.Width)
            {
                if (rb.Width < ss.Width)
                    rb.X = ss.Width - rb.Width;
                else
                {
                    rb.X = 0;
                    rb.Width = ss.Width;
                }
            }
            if (rb.Y + rb.Height > ss.Height)
            {
                if (rb.Height < ss.Height)
                    rb.Y = ss.Height - rb.Height;
                else
                {
                    rb.Y = 0;
                    rb.Height = ss.Height;
                }
            }
        }

        public static Process[] getOtherRunningInstances()
        {
            Process cp = Process.GetCurrentProcess();
            // Keeps processes with the same name and the same executable file, excluding this one;
            // a process whose main module cannot be read, for example one owned by another user,
            // is skipped by the catch.
            Process[] prcs = System.Diagnostics.Process.GetProcessesByName(cp.ProcessName);
            List<Process> ap = new List<Process>();
            foreach (Process p0 in prcs)
            {
                try
                {
                    if (p0.Id != cp.Id && p0.MainModule.FileName.Equals(Application.ExecutablePath))
                        ap.Add(p0);
                }
                catch (Exception) { }
            }
            return ap.ToArray();
        }

        public static bool instancesToFront(Process[] procs)
        {
            // Restores minimised instances and asks for each main window to come to the
            // foreground; the results are or-ed together, so true is returned only when every one
            // of those calls returned zero.
            int val = 0;
            foreach (Process p in procs)
            {
                IntPtr h = p.MainWindowHandle;
                if (Win32.IsIconic(h) != 0)
                {
                    val |= Win32.OpenIcon(h);
                }
                val |= Win32.SetForegroundWindow(h);
            }
            return val == 0;
        }

        public static bool uiOp( object co, MethodInvoker d, int timeout=1000 )
        {
            // Runs d on the control's thread when called from another thread, waiting up to
            // timeout ms. The return value tells whether d was posted to that thread, not whether
            // it finished. For a non-Control, or when called on the control's own thread, d runs
            // synchronously and false is returned.
            if (co == null || !(co is Control))
            {
                d.Invoke();
                return false;
            }
            Control c = co as Control;
            if (!c.InvokeRequired)
            {
                d.Invoke();
                return false;
            }
            try
            {
                // BeginInvoke with a bounded wait, instead of Invoke, keeps the caller from
                // blocking indefinitely on a busy UI thread; after a timeout, d may still run
                // later.
                IAsyncResult r = c.BeginInvoke(d);
                // se must consume the handle, whether results are needed or not; but only once d
                // has completed, since completing sets the handle (a closed one throws on the UI
                // thread)
                bool b = r.AsyncWaitHandle.WaitOne(timeout);
                if (b)
                {
                    try
                    {
                        c.EndInvoke(r);
                    }
                    catch (Exception x) { }
                    r.AsyncWaitHandle.Close();
                }
                return true;
            }
            catch (Exception x)
            {
                try
                {
                    BWLog.error("uiOp issue (unlocked anyway)", x);
                    // If posting failed, for example because the control has no handle, d runs on
                    // the calling thread instead and its own exceptions are swallowed.
                    d.Invoke();
                }
                catch (Exception x0) { }
            }
            return false;
        }

        public static bool uiOpOld( object co, MethodInvoker d )
        {
            // When BWRuntime.WinVerGte8() is true, this hands off to uiOp with a 5000 ms timeout;
            // otherwise it uses the blocking Invoke and logs, rather than rethrows, the exceptions
            // it raises.
            if (BWRuntime.WinVerGte8())
            {
                return uiOp(co, d, 5000);
            }
            else
            {
                // this is necessary to ensure all of the system is running in the same
                // thread in context of a windows forms solution (weak but true...). 
                if (co is Control)
                {
                    Control c = co as Control;
                    if (c.InvokeRequired)
                    {
                        try
                        {
                            c.Invoke(d);
                        }
                        catch (Exception x)
                        {
                            BWLog.warning("uiOp issue", x);
                        }
                        return true;
                    }
                }
                d.Invoke();
                return false;
            }
        }

        public static bool uiThreadAction(SendOrPostCallback cb, object state = null)
        {
            // Posts cb asynchronously to the WindowsFormsSynchronizationContext stored in the
            // global dictionary under "UITheadContext"; returns false without running cb when none
            // is stored.
            if (BWController._globalDict.ContainsKey("UITheadContext"))
            {
                WindowsFormsSynchronizationContext ctx = (WindowsFormsSynchronizationContext) BWController._globalDict["UITheadContext"];
                ctx.Post(cb, state);
                return true;
            }
            return false;
        }

        public static void invokeAssignProperty(Control c, string prop, object value)
        {
            // Marshals assignProperty onto the control's thread with a blocking Invoke when
            // needed; the bool result is discarded in both branches.
            if (c.InvokeRequired)
            {
               c.Invoke((MethodInvoker)(()=>assignProperty(c,prop,value)));      
            }
            else
            {
                assignProperty(c,prop,value);
            }
        } 

        public static bool assignProperty(Control c, string prop, object value)
        {
            // Case-insensitive public property lookup. The value is set only when its runtime type
            // is assignable to the property type, with no conversion, so a string for an int
            // property returns false. A null value throws from GetType.
            PropertyInfo pi = c.GetType().GetProperty(prop, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty);
            if (pi != null && pi.PropertyType.IsAssignableFrom(value.GetType()))
            {
                pi.SetValue(c, value, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gathers candidate programs for an extension given with its dot, e.g. .txt, from the
        /// current user's Explorer data. First come OpenWithList entries in MRUList order that have
        /// an App Paths entry pointing to an existing file, then the command lines of the ProgIDs
        /// listed under OpenWithProgids.
        /// </summary>
        public static List<string> RecommendedPrograms(string ext)
        {
            List<string> lp = new List<string>();
            string extKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts" + @"\" + ext;
            using (RegistryKey openWithList = Registry.CurrentUser.OpenSubKey(extKey + @"\OpenWithList"))
            {
                if (openWithList != null)
                {
                    string mrulist = (string)openWithList.GetValue("MRUList");
                    if (mrulist != null)
                    {
                        for (int i = 0; i < mrulist.Length; i++)
                        {
                            // Each character of MRUList is used as the name of a value that holds
                            // an executable name.
                            char app = mrulist[i];
                            object cu = openWithList.GetValue(app.ToString());
                            string ups = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + cu;
                            using (RegistryKey appDat = Registry.LocalMachine.OpenSubKey(ups))
                            {
                                if (appDat != null && appDat.GetValue("Path") != null)
                                {
                                    // The full path is the App Paths Path value, a separator and
                                    // the executable name; only existing files are added.
                                    string fp = appDat.GetValue("Path").ToString() + System.IO.Path.DirectorySeparatorChar + cu;
                                    if (File.Exists(fp))
                                        lp.Add(appDat.GetValue("Path").ToString() + System.IO.Path.DirectorySeparatorChar + cu);
                                }
                            }
                        }
                    }
                }
            }
            using (RegistryKey progIDs = Registry.CurrentUser.OpenSubKey(extKey + @"\OpenWithProgids"))
            {
                if (progIDs != null)
                {
                    foreach (string valueName in progIDs.GetValueNames())
                    {
                        using (RegistryKey shellOpenCmd = Registry.ClassesRoot.OpenSubKey(valueName + @"\shell\open\command"))
                        {
                            // A ProgID without an open command, or with an empty one, is skipped.
                            if (shellOpenCmd == null || shellOpenCmd.ValueCount == 0) continue;
                            // Takes the first value of the command key, which need not be the
                            // default one, and adds the raw command line, arguments included.
                            string subKey = shellOpenCmd.GetValue(shellOpenCmd.GetValueNames()[0]).ToString();
                            Console.WriteLine(subKey);
                            lp.Add(subKey);
                        }
                    }
                }
            }
            return lp;
        }

        public static string lookupShellExtension(string ext,string def)
        {
            // Accepts txt, .txt or *.txt. It takes the first application under the extension's
            // OpenWithList, then the first verb under that application's shell key in
            // HKEY_LOCAL_MACHINE\SOFTWARE\Classes\Applications. It returns the first quoted part
            // of that verb's command. A missing key, an empty list or an unquoted command throws,
            // and def is returned.
            if (string.IsNullOrEmpty(ext))
                return def;
            try
            {
                if (ext.StartsWith("*"))
                    ext = ext.Substring(1);
                if (!ext.StartsWith("."))
                    ext = "." + ext;

                RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey(ext);

                string appName = (extensionKey.OpenSubKey("OpenWithList").GetSubKeyNames()[0]);

                RegistryKey appKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Applications\" + appName);
                string subPath = (appKey.OpenSubKey("shell").GetSubKeyNames()[0]);
                string cmd = appKey.OpenSubKey(@"shell\" + subPath + @"\command")
                    .GetValue("").ToString().Split('"')[1];
                return cmd;
            }
            catch (Exception)
            {
                return def;
            }
        }
    }
}
