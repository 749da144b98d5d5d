/*
 * Lets the runtime find assemblies in the application folder and the configured extension folders.
 * install collects those folders into _paths and hooks AssemblyResolve, the handler probes each
 * folder in order for a matching DLL, and uninstall unhooks it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace AlnoLio
{
	public class BWAssemblyManager
	{
        /// <summary>
        /// Each configured value may list several folders separated by ';' or spaces; relative ones
        /// are taken under BASE_PATH.
        /// </summary>
        internal static string[] EXTS = new string[] {
			BWSubsys.Default.getValue( "extensions\\common", new string[] { "system", "extensions", "common" } ),
			BWSubsys.Default.getValue( "extensions\\serialization", new string[] { "system", "extensions", "serialization" } ),
			BWSubsys.Default.getValue( "extensions\\plugins", new string[] { "system", "extensions", "plugins" } ),
			BWSubsys.Default.getValue( "extensions\\widgets", new string[] { "system", "extensions", "widgets" } )
		};

        internal static string BASE_PATH = BWRuntime.CallingPath;

        public static bool RunsShared
		{
			get 
			{
				// True when the calling path plus a trailing separator differs, ignoring case,
				// from the app domain's base folder.
				return ! BWSysUtils.equalsIgnoreCase(
					BASE_PATH + Path.DirectorySeparatorChar.ToString(), AppDomain.CurrentDomain.BaseDirectory);
			}
		}

        public static Assembly getAssembly(string typeName)
		{
			try 
			{
			    if (BWRuntime.IsMergedExe)
			        return System.Reflection.Assembly.GetEntryAssembly();
                AssemblyName assemblyName = new AssemblyName();
                // Loads by the first dot-separated part of the name, so "Foo.Bar.Baz" loads
                // assembly "Foo"; any load failure yields null.
                assemblyName.Name = typeName.Split('.')[0];
                return Assembly.Load(assemblyName);
            }
			catch(Exception) 
			{
				return null;
			}
		}

        private static List<string> _paths = new List<string>();

        public static void addPath(string path)
		{
			// Every path is recorded for the resolve handler, but only existing ones become
			// private probing paths.
			_paths.Add(path);

			if (Directory.Exists(path))
			{
				AppDomain.CurrentDomain.AppendPrivatePath(path);
			}
		}

		public static void install()
		{
            addPath(BASE_PATH);

            foreach (string ext in EXTS)
			{
                foreach (string item in ext.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string tmpPath = Path.IsPathRooted(item) ? item
                       : string.Format("{0}\\{1}", BASE_PATH, item).Replace('\\', Path.DirectorySeparatorChar);
                    if (Directory.Exists(tmpPath))
                    {
                        addPath(tmpPath);
                        // Subfolders at every depth are added too, so DLLs nested under an
                        // extension folder are found.
                        foreach (string dir in Directory.GetDirectories(tmpPath, "*", System.IO.SearchOption.AllDirectories))
                            addPath(dir);
                    }
                }
            }

            if (!BWRuntime.IsSingleExe)
			    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(BWResolveEventHandler);
		}

		public static void uninstall()
		{
            if (!BWRuntime.IsSingleExe)
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(BWResolveEventHandler);
        }

        private static Assembly BWResolveEventHandler(object sender, ResolveEventArgs args)
		{
			AssemblyName asmName = new AssemblyName(args.Name);

			foreach (string path in _paths)
			{
                // Relative entries are rebased under BASE_PATH, and backslashes become the
                // platform separator; the first existing DLL wins, and null lets the load fail as
                // usual.
                var tmpPath = Path.IsPathRooted(path) ? string.Format("{0}\\{1}.dll", path, asmName.Name)
                    : string.Format("{0}\\{1}\\{2}.dll", BASE_PATH, path, asmName.Name);
                tmpPath = tmpPath.Replace('\\', Path.DirectorySeparatorChar);

                if (File.Exists(tmpPath))
				{
                    return Assembly.LoadFrom(tmpPath);
				}
			}

			return null;
		}

        public static bool resolvePath(string name, out string[] paths)
		{
			if(name.IndexOf('{') > -1)
			{
				// "{CORE_PATH}@data" splits into ["CORE_PATH", "data"] and the first part becomes
				// BASE_PATH; any other shape returns false, leaving paths as the split parts, or
				// null when there is no '{'.
				paths = name.Split(new char[] {'{', '}', '@' }, StringSplitOptions.RemoveEmptyEntries);
				if (paths.Length == 2)
				{
					if (paths[0].Equals("CORE_PATH"))
					{
						paths[0] = BASE_PATH;
						return true;
					}
				}
			}
			else
			{
				paths = null;
			}

			return false;
		}
	}
}
