/*
 * Finds the widget registries available at startup in one of three ways: from named resources of
 * the entry assembly in a single-file build, from resource classes of the calling assembly in a
 * merged build, or by scanning the widget extension folder for DLLs. getAssemblies supplies the
 * DLL paths for the folder case and getWdgAsm loads each one, and every registry found is appended
 * to the caller's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using CBWSystem = System;

namespace AlnoLio {
	/// <summary>
	/// Description of AssemblyCollector.
	/// </summary>
	public class AssemblyCollector {
		/// <summary>
		/// Returns one path per file name across all subfolders: a later DLL with the same file name
		/// as an earlier entry is skipped, and names starting with a configured prefix are excluded
		/// case-insensitively.
		/// </summary>
		public static List<string> getAssemblies(bool extensionsOnly) {
			List<string> files = new List<string>();
			// With extensionsOnly the widget extension folder from the settings is scanned;
			// otherwise the calling path itself is scanned.
			string pn = BWCtrlTypeRegistry.getCallingPath(extensionsOnly ? BWCtrlTypeRegistry.WDG_EXT : null);
			
			// assembly alle Unterordner schnappen (werden auch eingetragen!)
			if(Directory.Exists(pn)) {
				foreach(string f in Directory.EnumerateFiles(pn, "*.dll", SearchOption.AllDirectories)) {
					string fn = Path.GetFileName(f);
					// Duplicate check by file name, so the first match in enumeration order
					// wins.
					string p = files.Find(existing => Path.GetFileName(existing) == fn);
					if(string.IsNullOrEmpty(p)) {
						// The prefix list is a comma-separated setting under system/extfilter with
						// a built-in default, and it is read again for each new file name.
						string[] exclasmblies = BWSubsys.Default.getValue("DevExpress.,Microsoft.,AForge.,Skybound.", new string[] { "system", "extfilter" }).Split(new char[] { ',' });
						string exClass = Array.Find(exclasmblies, es => fn.StartsWith(es, CBWSystem.StringComparison.InvariantCultureIgnoreCase));
						if (string.IsNullOrEmpty(exClass)) {
							files.Add(f);
						}
					}
				}
			}
			return files;
		}
		
		public static void regLog(params string[] msgs) {
		}

		static BWCtrlRegistry getWdgAsmDomain(string s)
		{
			try {
				var asm = Assembly.ReflectionOnlyLoadFrom(s);
				var aName = asm.FullName.Split(',')[0];
				var rName = aName + ".Properties.Resources.resources";
				var resS = asm.GetManifestResourceStream(rName);
				if(resS != null)
				{
					var asmSetup = new AppDomainSetup() {
						ApplicationName = aName
						,ApplicationBase = AppDomain.CurrentDomain.BaseDirectory
						,PrivateBinPath = Path.GetDirectoryName(asm.FullName)
						,ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
					};
					var domain = AppDomain.CreateDomain(aName+"domain", null, asmSetup);
					var a = domain.Load(asm.FullName);
					return BWCtrlRegistry.deserialize(a);
				}
			}
			catch(Exception ) { }

			return null;
		}

		static BWCtrlRegistry getWdgAsm(string s, bool sec)
		{
			try {
				Assembly asm;

				// The first attempt (sec=true) loads from the path; the retry loads the raw bytes,
				// which gives an assembly with no file location.
				if(!sec)
				{
					asm = Assembly.Load(File.ReadAllBytes(s));
				}
				else
				{
					asm = Assembly.UnsafeLoadFrom(s);
				}

				regLog("getWidgetAsm: "+s+" "+sec+" "+asm);
				return BWCtrlRegistry.deserialize(asm);
			}
			catch(Exception e) {
				// Any load or deserialize failure is logged and turned into null, so
				// collectRegistries tries the other load mode or skips the file.
				BWLog.warning("load asm issue: "+s, e);
				return null;
			}
		}

		public static void collectRegistries(List<BWCtrlRegistry> regs)
		{
			// Single-file build: each resource key in the entry assembly's "app" resources that
			// starts with "wdg@" is treated as an assembly name to load.
			if(BWRuntime.IsSingleExe) {
				var r = new System.Resources.ResourceManager("app", Assembly.GetEntryAssembly());
				var rs = r.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true);
				var de = rs.GetEnumerator();
				while(de.MoveNext()) {
					var key = de.Key.ToString();
					if(key.StartsWith("wdg@")) {
						var a = Assembly.Load(key);
						var creg = BWCtrlRegistry.deserialize(a);
						if(creg != null) regs.Add(creg);
					}
				}
			}
			else if(BWRuntime.IsMergedExe)
			{
				Type[] asmTypes;
				var root = Assembly.GetCallingAssembly();
				try {
					asmTypes = root.GetTypes();
				}
				catch (ReflectionTypeLoadException e) {
					// When some types cannot load, e.Types still lists the loaded ones and holds
					// null in place of each failed one, hence the null check below.
					asmTypes = e.Types;
				}
				
				foreach(var t in asmTypes) {
					if(t != null && t.Name.EndsWith("Resources")) {
						var r = new System.Resources.ResourceManager(t);
						var rs = r.GetResourceSet(System.Globalization.CultureInfo.CurrentCulture, true, true);
						// Only resource classes that carry a TypeConfig entry count; its text is
						// parsed as registry XML against the calling assembly.
						var val = rs.GetObject("TypeConfig");
						if(val != null) {
							var creg = BWCtrlRegistry.deserialize(new StringReader(val.ToString()), root);
							if(creg != null) regs.Add(creg);
						}
					}
				}
			} else { // init widget registry
				// assembly
				List<string> dlls = AssemblyCollector.getAssemblies(true);
				foreach(string s in dlls) {
					var reg = getWdgAsm(s, true);
					// Each DLL gets one try per load mode, and a file that yields no registry in
					// either mode is left out.
					if(reg == null) reg = getWdgAsm(s, false);
					if(reg != null) regs.Add(reg);
				}
			}
		}
	}
}
