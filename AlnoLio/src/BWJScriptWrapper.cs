/*
 * Compiles JScript function bodies taken from a "cjscript" XML element into an in-memory assembly
 * and calls them by reflection. init drives the build. It adds compiler options and references,
 * writes the import lines and the JSWrapper class header with its self, Doc and sender fields,
 * appends the element text, and then compile closes the class through getJSCode. After a
 * successful build, one JSWrapper instance is created and shared; self receives the owning element
 * and Doc an IDoc for the session. callMethod and callMethodBySender invoke public methods on that
 * instance, and Dispose clears its fields.
 */
using System;
using System.IO;
using System.Xml;
using System.Security;
using System.Reflection;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Text;

namespace AlnoLio
{
    [XmlRootAttribute("cjscript", Namespace = BWXmlNamespace.EXTENDED_HTML, IsNullable = false)]
    [XmlTypeAttribute("cjscript", Namespace = BWXmlNamespace.EXTENDED_HTML)]
    public class BWJScriptWrapper : IDisposable
    {
        /// <summary>
        /// The provider comes from the shared script helper for the "js" language; init does
        /// nothing if it is null.
        /// </summary>
        private CodeDomProvider _cdp = BWScriptWrapper.createProvider("js");
        /// <summary>
        /// Temporary compiler files go to a subfolder of the system temp path and are not kept; the
        /// assembly is produced in memory.
        /// </summary>
        private CompilerParameters _cp = new CompilerParameters
        {
            TempFiles = new TempFileCollection(Directory.CreateDirectory(Path.GetTempPath() + "bwisexa").FullName, false),
            GenerateInMemory = true
        };
        /// <summary>
        /// Accumulates the whole JScript source; the order of appends across initRefs, addFuncDefs
        /// and getJSCode fixes the layout of the compiled file.
        /// </summary>
        private StringBuilder _codeBuffer = new StringBuilder();
        /// <summary>
        /// Created lazily on first use by setSelf or a call method and then reused, so field values
        /// set on it persist between calls.
        /// </summary>
        object _instance = null;
        [XmlText]
        public string _content;
        private CompilerResults _cres;
        [XmlAttribute]
        public string copts;
        [XmlAttribute]
        public string import;
        private BWSession _session;
        private string[] _stdImports = new string[] { "System", "System.Windows.Forms", "System.Drawing", "{CORE_PATH}AlnoLio" };
        private string[] _addImports = new string[] { };

        /// <summary>
        /// Returns true only when there is content, a provider exists and compilation succeeds; on
        /// compile errors the full error text with the source is logged. Must be called once,
        /// because every step appends to the code buffer.
        /// </summary>
        public bool init(BWElement owner, BWSession s)
        {
            _session = s;
            if (_content != null && _cdp != null)
            {
                // Any of comma, semicolon, colon or space separates entries; empty entries are
                // removed.
                if (import != null)
                    _addImports = import.Split(new char[] { ',', ';', ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                initRefs(_stdImports, _addImports);
                addFuncDefs(_content);
                if (!compile())
                {
                    BWLog.error(getErrorText(), null);
                    return false;
                }
                setSelf(owner);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Empties only the source buffer; compile results and the existing instance are left as
        /// they are.
        /// </summary>
        public void resetCode()
        {
            _codeBuffer.Length = 0;
        }

        /// <summary>
        /// Reads _cres, so it may run only after compile. The printed offset is the number of
        /// standard plus extra import names plus one; with the four standard imports and no extras
        /// it is 5. Each error line is followed by the full source.
        /// </summary>
        public string getErrorText()
        {
            if (_cres.Errors.HasErrors)
            {
                StringBuilder sb = new StringBuilder("[JScript:");
                sb.AppendFormat(" offset={0}]{1}", _stdImports.Length + _addImports.Length + 1, Environment.NewLine);
                foreach (CompilerError ce in _cres.Errors)
                {
                    sb.AppendFormat("Line:{0} Col:{1} {2}{3}", ce.Line, ce.Column, ce.ErrorText, Environment.NewLine);
                }
                sb.AppendLine(_codeBuffer.ToString());
                return sb.ToString();
            }
            return string.Empty;
        }

        private void initRefs(string[] stdRefs, string[] addRefs)
        {
            String[] coptArr;

            if (copts != null)
            {
                // Each option becomes a slash switch: copts "a,b" adds "/a /b " to the compiler
                // options.
                coptArr = copts.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (String s in coptArr)
                    _cp.CompilerOptions += String.Format("/{0} ", s);
            }
            foreach (string name in stdRefs)
            {
                addAssembly(name);
            }
            foreach (string name in addRefs)
            {
                // Extra imports that repeat a standard name are skipped, so no assembly is
                // referenced twice from that pair of lists.
                if (!Array.Exists(stdRefs, (s) => { return name.Equals(s); }))
                {
                    addAssembly(name);
                }
            }
            // Written after the import lines, so user content lands inside the class after these
            // three fields; setSelf, Dispose and callMethodBySender set the fields by these exact
            // names.
            _codeBuffer.AppendLine("public class JSWrapper {");
            _codeBuffer.AppendLine("var self = null;");
            _codeBuffer.AppendLine("var Doc = null;");
            _codeBuffer.AppendLine("var sender = null;");
        }

        /// <summary>
        /// When the name resolves, dlls[0] is used as the folder and dlls[1] as the assembly name
        /// for both the reference and the import line. A single or merged executable references the
        /// running entry assembly instead of a separate DLL. Unresolved names are referenced as
        /// "name.dll". The result is true in every case.
        /// </summary>
        private bool addAssembly(string name)
        {
            string[] dlls;

            if (BWAssemblyManager.resolvePath(name, out dlls))
            {
                if (BWRuntime.IsSingleExe || BWRuntime.IsMergedExe)
                {
                    _cp.ReferencedAssemblies.Add(System.Reflection.Assembly.GetEntryAssembly().Location);
                }
                else _cp.ReferencedAssemblies.Add(String.Format("{0}\\{1}.dll", dlls[0], dlls[1]));
                _codeBuffer.AppendLine(String.Format("import {0};", dlls[1]));
            }
            else
            {
                _cp.ReferencedAssemblies.Add(String.Format("{0}.dll", name));
                _codeBuffer.AppendLine(String.Format("import {0};", name));
            }
            return true;
        }

        public Type getAsmType()
        {
            if (isValid())
                return _cres.CompiledAssembly.GetType("JSWrapper");
            return null;
        }

        /// <summary>
        /// Any failure, such as no compiled type or no field of that name, yields false instead of
        /// an exception.
        /// </summary>
        public bool setStaticField(string name, object obj)
        {
            try
            {
                Type t = getAsmType();
                FieldInfo fi = t.GetField(name);
                fi.SetValue(null, obj);
                return true;
            }
            catch (Exception)
            {
                
            }
            return false;

        }

        /// <summary>
        /// The instance is created only when it does not exist yet; self and Doc are then
        /// overwritten for the given element.
        /// </summary>
        private void setSelf(BWElement elem)
        {
            Type t = getAsmType();
            if (t != null)
            {
                if(_instance == null)
                    _instance = Activator.CreateInstance(t);


                FieldInfo fi = t.GetField("self");
                fi.SetValue(_instance, elem);

                fi = t.GetField("Doc");
                fi.SetValue(_instance, new IDoc(_session, elem));
            }
        }

        /// <summary>
        /// Clears the three script fields so the compiled instance stops referring to the element,
        /// its IDoc and the last sender.
        /// </summary>
        public void Dispose()
        {
            if (_instance != null)
            {
                Type t = _cres.CompiledAssembly.GetType("JSWrapper");

                FieldInfo fi = t.GetField("self");
                fi.SetValue(_instance, null);

                fi = t.GetField("Doc");
                fi.SetValue(_instance, null);

                fi = t.GetField("sender");
                fi.SetValue(_instance, null);
            }
            _instance = null;
            _session = null;

        }

        public void addFuncDefs(string def)
        {
            _codeBuffer.AppendLine(def.Trim());
        }

        /// <summary>
        /// Cuts the text at each occurrence of "function" and writes each piece back with that word
        /// in front, without line breaks between them: "function a(){} function b(){}" becomes
        /// "function a(){}function b(){}".
        /// </summary>
        public void addSplitFuncDefs(string def)
        {
            def = def.Trim();
            string[] defArr = def.Split(new string[]{"function"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in defArr)
            {
                _codeBuffer.Append("function ");
                _codeBuffer.Append(s.Trim());
            }
        }

        public bool isValid()
        {
            return _cres != null && !_cres.Errors.HasErrors;
        }

        public bool compile()
        {
            _cres = _cdp.CompileAssemblyFromSource(_cp, new string[] { getJSCode() });
            return !_cres.Errors.HasErrors;
        }

        /// <summary>
        /// Each call appends the alert helper and the closing brace again, so the source is
        /// complete only when this runs once, after all definitions have been added.
        /// </summary>
        public string getJSCode()
        {
            _codeBuffer.AppendLine("static function alert( msg, title){ MessageBox.Show( msg, title ? title : 'JScript alert'); }");
            _codeBuffer.AppendLine("}");
            return _codeBuffer.ToString();
        }

        public CompilerErrorCollection getErrors()
        {
            if (_cres != null)
                return _cres.Errors;
            return new CompilerErrorCollection();
        }

        /// <summary>
        /// Returns null when the build is not valid, and also when invocation fails, for example
        /// when no method has that name; such failures are logged instead of thrown.
        /// </summary>
        public object callMethod(string method, params object[] args)
        {
            if (isValid())
            {
                Type t = _cres.CompiledAssembly.GetType("JSWrapper");
                if (_instance == null)
                    _instance = Activator.CreateInstance(t);
                try
                {
                    MethodInfo mi = t.GetMethod(method);
                    return mi.Invoke(_instance, args);
                }
                catch(Exception ex)
                {
                    BWLog.error("CJScript invokation exception",ex);
                }
            }
            return null;
        }

        public object callMethodBySender(BWElement sender, string method, params object[] args)
        {
            if (isValid())
            {

                Type t = _cres.CompiledAssembly.GetType("JSWrapper");
                if (_instance == null)
                    _instance = Activator.CreateInstance(t);
                try
                {
                    // The sender field is set before the call so the script can read it; it keeps
                    // that value after the call returns.
                    t.GetField("sender").SetValue(_instance, sender);
                    MethodInfo mi = t.GetMethod(method);
                    return mi.Invoke(_instance, args);
                }
                catch (Exception ex)
                {
                    BWLog.error("CJScript invokation exception", ex);
                }
            }
            return null;


        }



        public bool hasMethodDef(string method)
        {
            return getMethodInfo(method) != null;
        }

        /// <summary>
        /// Null when the build is not valid, the name is null or JSWrapper has no public method of
        /// that name.
        /// </summary>
        private MethodInfo getMethodInfo(string method)
        {
            if (isValid() && method != null)
            {
                Type t = _cres.CompiledAssembly.GetType("JSWrapper");
                return t.GetMethod(method);
            }
            return null;
        }
    }
}
