/*
 * Compiles the text of an inline script element into an in-memory assembly, as C# or JScript
 * through CodeDom, and calls its methods through reflection. init reads the lang, import and copts
 * attributes and sets up the compiler parameters. It then builds a source buffer of import lines
 * and a wrapper class header, adds the script body, and compiles; compile closes the class with an
 * alert helper and a brace. After a successful compile, setSelf creates one shared wrapper
 * instance and fills its self and Doc fields. The call methods reuse that instance and create it
 * if it is missing, and Dispose clears it.
 */
using System;
using System.CodeDom.Compiler;
using System.Text;
using System.Xml.Serialization;
using Microsoft.CSharp;

namespace AlnoLio
{

	/// <summary>
	/// Deserialized from a script element in the extended HTML namespace: the copts, lang and
	/// import attributes, with the element text as _content.
	/// </summary>
	[XmlRoot("script", Namespace=BWXmlNamespace.EXTENDED_HTML, IsNullable=false)]
	[XmlType(TypeName="script", Namespace = BWXmlNamespace.EXTENDED_HTML)]
	//This instance is passed within the Script engine. It is global for this instance and can be used to provide global state for a HTML page.
	public class BWScriptWrapper : IDisposable
	{
	   static BWScriptWrapper(){}
        public enum Lang { cs, js }

        public Lang Language
        {
            get { return _eLang; }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it starts with JScript, and init may
        /// switch languages from the lang attribute.
        /// </summary>
        public BWScriptWrapper():this(Lang.js){}
        public BWScriptWrapper(Lang l)
        {
            _eLang = l;
        }

        private CompilerParameters _cp          = new CompilerParameters();
        private StringBuilder      _codeBuffer  = new StringBuilder();
        private Lang             _eLang       = Lang.js;
        private Object             _instance;
        /// <summary>
        /// Referenced and imported for every script, in this order, before any names from the
        /// import attribute.
        /// </summary>
        private string[]           _stdImports  = { "System", "System.Windows.Forms", "System.Drawing", "{CORE_PATH}AlnoLio"};
        private string[]           _addImports  = {};
        private CodeDomProvider    _cdp;
        private CompilerResults    _cres;
        [XmlAttribute]
        public string copts;
        [XmlAttribute]
        public string lang;
        [XmlAttribute]
        public string import;
        [XmlText]
        public string _content;
        private BWSession          _session;
        /// <summary>
        /// Writes to the console each language name that each installed CodeDom compiler accepts,
        /// then returns the full compiler list.
        /// </summary>
        public static CompilerInfo[] getCompilerInfo() {
            CompilerInfo[]  infoList    = CodeDomProvider.GetAllCompilerInfo();
            
            foreach(CompilerInfo ci in infoList)
                foreach( string lang in ci.GetLanguages())
                    Console.WriteLine(lang);

            return infoList;
        }

        /// <summary>
        /// Returns true only when there is script text, a compiler exists for the language and
        /// compilation succeeds; compile errors are logged and give false. With no content or no
        /// provider nothing is compiled, _cres stays null, isValid is false and every call method
        /// returns null.
        /// </summary>
        public bool init(BWElement owner, BWSession s)
        {
            // The current language is handed to parseEnum as the fallback value.
            _eLang          = BWSysUtils.parseEnum<Lang>(lang, _eLang);
            // The enum name itself, cs or js, is the language name given to CodeDom.
            _cdp            = createProvider(_eLang.ToString());
            _session        = s;


            if (_content != null && _cdp != null)
            {
                if (import != null)
                    _addImports   = import.Split( new char[] { ',', ';', ':', ' ' }, StringSplitOptions.RemoveEmptyEntries );
                initRefs(_stdImports, _addImports);
                addFuncDefs(_content);
                

                if (!compile())
                {
                    BWLog.error(getErrorText(), null);
                    return false;
                }
                else
                {
                    setSelf(owner);
                    return true;
                }
            }
            return false;
            
        }


        /// <summary>
        /// The compiler of a script language, or null (logged) where the runtime has none: Mono has
        /// no JScript provider, so "js" scripts are not compiled there and their functions are not
        /// found.
        /// </summary>
        internal static CodeDomProvider createProvider(string lang)
        {
            try
            {
                return CodeDomProvider.CreateProvider(lang);
            }
            catch (Exception e)
            {
                BWLog.error("No script compiler for language " + lang, e);
                return null;
            }
        }

        public void resetCode()
        {
            _codeBuffer.Length  = 0;
        }
        
        public string getErrorText()
        {
            // Reads _cres, so compile must have run first.
            if (_cres.Errors.HasErrors)
            {
                StringBuilder sb    = new StringBuilder("[Script:");
                    // offset is the number of import entries plus one; for example, 4 standard and
                    // 2 added imports print offset=7.
                    sb.AppendFormat(" offset={0}]{1}",      (_stdImports.Length+_addImports.Length+1), Environment.NewLine);

                foreach(CompilerError e in _cres.Errors)
                {
                    sb.AppendFormat("Line:{0} Col:{1} {2}{3}", e.Line, e.Column, e.ErrorText, Environment.NewLine);
                }

                // The full generated source follows the errors, so their line numbers can be
                // matched against it.
                sb.AppendLine(_codeBuffer.ToString());

                return sb.ToString();
            }

            return string.Empty;
        }

        private void initRefs(string[] stdRefs, string[] addRefs)
        {
            // The result is a library compiled in memory and is reached only through
            // _cres.CompiledAssembly.
            _cp.GenerateInMemory            = true;
            _cp.GenerateExecutable          = false;
            _cp.IncludeDebugInformation     = false;
            _cp.WarningLevel                = 3;
            _cp.TreatWarningsAsErrors       = false;
        
            if (copts != null)
            {
                // Each entry becomes a slash switch followed by a space: copts "optimize;unsafe"
                // gives "/optimize /unsafe ".
                string[] opts   = copts.Split(new char[] {',', ' ', ';'}, StringSplitOptions.RemoveEmptyEntries);
                foreach(string opt in opts)
                    _cp.CompilerOptions     += string.Format("/{0} ", opt);
            }

            foreach(string asmName in stdRefs)
            {
                addAssembly( asmName );
            }

            foreach(string asmName in addRefs)
            {
                // An added name is skipped only when it exactly equals a standard name, using
                // case-sensitive string equality.
                if ( !Array.Exists<string>( stdRefs, delegate(string s) { return asmName.Equals(s); }))
                {
                    addAssembly( asmName );
                }
            }

            // The wrapper class opens after the import lines and stays open until getScriptCode
            // closes it. setSelf, Dispose and callMethodBySender look up the self, Doc and sender
            // fields by these exact names.
            switch(_eLang)
            {
                case Lang.js:
                    _codeBuffer.AppendLine("public class JSWrapper {");
                    _codeBuffer.AppendLine("var self = null;");
                    _codeBuffer.AppendLine("var Doc = null;");
                    _codeBuffer.AppendLine("var sender = null;");
                    break;
            
                case Lang.cs:
                    _codeBuffer.AppendLine("public class CSWrapper {");
                    _codeBuffer.AppendLine("public BWElement self = null;");
                    _codeBuffer.AppendLine("public IDoc Doc = null;");
                    _codeBuffer.AppendLine("public BWElement sender = null;");
                    break;
            }
        }

        /// <summary>
        /// When resolvePath succeeds, index 0 holds a directory and index 1 a name. The reference
        /// is then that name's .dll in that directory, or the entry executable in a single-exe
        /// runtime, and the import uses the resolved name. Otherwise the bare name plus .dll is
        /// referenced and imported as given.
        /// </summary>
        private bool addAssembly(string name)
        {
            string[] resolvedPath;

            if (BWAssemblyManager.resolvePath(name, out resolvedPath))
            {
                if (BWRuntime.IsSingleExe)
                {
                    string filePath     = System.Reflection.Assembly.GetEntryAssembly().Location;
                    _cp.ReferencedAssemblies.Add(filePath);
                }
                else
                    _cp.ReferencedAssemblies.Add( System.IO.Path.Combine(resolvedPath[0], resolvedPath[1] + ".dll"));
                
                // JScript gets "import X;" and C# gets "using X;", one line per assembly.
                _codeBuffer.AppendLine(string.Format("{0} {1};", ( (_eLang==Lang.js) ? "import" : "using"), resolvedPath[1]) );
            }
            else
            {
                _cp.ReferencedAssemblies.Add(name + ".dll");
                _codeBuffer.AppendLine(string.Format("{0} {1};", ( (_eLang==Lang.js) ? "import" : "using"), name) );
            }

            return true;

        }

        private string getAsmName()
        {
            switch(_eLang)
            {
                case Lang.cs: return "CSWrapper";
            
                default:      return "JSWrapper";
            }
        }

         /// <summary>
         /// Null when nothing has been compiled or compilation failed.
         /// </summary>
         public Type getAsmType()
        {
            if (isValid())
                return _cres.CompiledAssembly.GetType(getAsmName());
            return null;
        }

        /// <summary>
        /// Sets a public static field of the wrapper class. Any exception, such as no compiled type
        /// or no field with that name, is swallowed and gives false.
        /// </summary>
        public bool setStaticField(string name, object obj)
        {
            Type t;
            System.Reflection.FieldInfo fi;
            try {
                t   = getAsmType();
                fi  = t.GetField(name);
                fi.SetValue(null, obj);
                return true;
            }
            catch(Exception ) {}

            return false;
        }

        /// <summary>
        /// On the shared instance, which is created if needed, self receives the owning element and
        /// Doc a new IDoc built from the session and element.
        /// </summary>
        private void setSelf(BWElement elem)
        {
            Type t   = getAsmType();
            if (t != null)
            {
                if ( _instance == null)
                    _instance  = Activator.CreateInstance(t);
            
                System.Reflection.FieldInfo fi   = t.GetField("self");
                fi.SetValue(_instance, elem);
                fi   = t.GetField("Doc");
                fi.SetValue(_instance, new IDoc(_session, elem));
            }
        }

        /// <summary>
        /// Clears the injected self, Doc and sender fields before dropping the instance, so the
        /// script object no longer refers to the element or document.
        /// </summary>
        public void Dispose()
        {
            if (_instance != null)
            {
                Type t    = _cres.CompiledAssembly.GetType(getAsmName());
                System.Reflection.FieldInfo fi   = t.GetField("self");
                fi.SetValue(_instance, null);

                fi   = t.GetField("Doc");
                fi.SetValue(_instance, null);

                fi   = t.GetField("sender");
                fi.SetValue(_instance, null);
            }
            _instance   = null;
            _session    = null;
        }


		/// <summary>
		/// The trimmed text lands inside the wrapper class, so a script consists of class members,
		/// not top-level statements.
		/// </summary>
		public void addFuncDefs(string def)
		{
			_codeBuffer.AppendLine(def.Trim());
		}

        public bool isValid()
        {
            return (_cres != null) && !_cres.Errors.HasErrors;
        }
        
        /// <summary>
        /// Depends on init having set _cdp and filled the buffer with the imports, the class header
        /// and the script body.
        /// </summary>
        public bool compile()
        {
            _cres          = _cdp.CompileAssemblyFromSource(_cp, new string[] {getScriptCode()});
            return !_cres.Errors.HasErrors;
        }

        /// <summary>
        /// Appends to the buffer itself a static alert helper that shows a message box, with a
        /// fallback title when title is empty, then the closing brace. Returns the whole buffer.
        /// </summary>
        public string getScriptCode()
        {
            
            switch(_eLang)
            {
                case Lang.cs:
                    _codeBuffer.AppendLine("public static void alert( string msg, string title){ MessageBox.Show( msg, (title != null) ? title : \"Script alert\"); }");
                    break;

                case Lang.js:
                    _codeBuffer.AppendLine("static function alert( msg, title){ MessageBox.Show( msg, title ? title : 'JScript alert'); }");
                    break;
            }

            _codeBuffer.AppendLine("}");

            return _codeBuffer.ToString();
        }

        /// <summary>
        /// Before any compile, returns an empty collection rather than null.
        /// </summary>
        public CompilerErrorCollection getErrors() {
            if (_cres != null)
                return _cres.Errors;
            return new CompilerErrorCollection();
        }

        /// <summary>
        /// Looks the method up by name on the wrapper type and invokes it on the shared instance.
        /// Any exception, including one from a missing method, is logged and gives null. An invalid
        /// script also gives null, so null may also be a method's own result.
        /// </summary>
        public object callMethod(string method, params object[] args)
        {
            if (isValid())
            {
                Type t    = _cres.CompiledAssembly.GetType(getAsmName());

                if ( _instance == null)
                    _instance  = Activator.CreateInstance(t);

                
            
            
                try {
                    System.Reflection.MethodInfo mi = t.GetMethod(method);

                    return mi.Invoke(_instance, args);
                }
                catch( Exception e ) {
                    BWLog.error("Script invokation exception", e);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Works like callMethod but without the catch: lookup failures and exceptions thrown by
        /// the script reach the caller, the latter wrapped in TargetInvocationException by
        /// reflection.
        /// </summary>
        public object callMethodRaw(string method, params object[] args)       
        {
            if (isValid())
            {
                Type t    = _cres.CompiledAssembly.GetType(getAsmName());
                if ( _instance == null)
                    _instance  = Activator.CreateInstance(t);

                System.Reflection.MethodInfo mi  = t.GetMethod(method);
                return   mi.Invoke(_instance, args);
            }
            return null;
        }


        /// <summary>
        /// The sender field is set before the call and is not reset afterwards, so it keeps the
        /// last sender until the next such call or Dispose.
        /// </summary>
        public object callMethodBySender(BWElement sender, string method, params object[] args)
        {
            if (isValid())
            {
                Type t    = _cres.CompiledAssembly.GetType(getAsmName());

                if ( _instance == null)
                    _instance  = Activator.CreateInstance(t);
            
                try {
                    t.GetField("sender").SetValue(_instance, sender);
                    System.Reflection.MethodInfo mi = t.GetMethod(method);

                    return mi.Invoke(_instance, args);
                }
                catch(Exception e) {
                    BWLog.error("Script invokation exception", e);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Also false when the script is invalid or method is null.
        /// </summary>
        public bool hasMethodDef(string method)
        {
            return (getMethodInfo(method) != null);
        }

        private System.Reflection.MethodInfo getMethodInfo(string method)
        {
            if (isValid() && method != null)
            {
                Type t    = _cres.CompiledAssembly.GetType(getAsmName());
                return t.GetMethod(method);
            }
            return null;
        }
	}

}
