/*
 * Answers questions about how the program runs: packaging, run mode, OS version, deployment
 * version and arguments, and where its log, cache, temp and resource directories are. Directories
 * come from named sysdir entries of the subsystem config and fall back to the user data directory.
 * Arguments come from the ClickOnce activation query when the program is network deployed,
 * otherwise from the command line.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using CookComputing.XmlRpc;

using System.Deployment.Application;
using System.Runtime.CompilerServices;

namespace AlnoLio
{
	public class BWRuntime
	{

		public static bool IsIEEmbedded
		{
			get{return false;}
		}
		
		public static bool IsMergedExe
		{
			get
			{
				// The program counts as merged when the entry assembly itself defines this
				// registry type.
				Type tp = Assembly.GetEntryAssembly().GetType("AlnoLio.BWCtrlRegistry", false);
				return (tp != null);
			}
		}


		public static bool IsSingleExe
		{			
			get
			{
				if(IsIEEmbedded)
					return false;
				string loc = Assembly.GetCallingAssembly().Location;
				// An assembly loaded from bytes has an empty Location.
				return String.IsNullOrEmpty(loc);
			}
		}
		
		public static bool IsHybrid
		{
			get
			{
				string val;
				bool bRetval;
				// A -runmode=vip-hybrid argument decides, ignoring case. Otherwise the RunMode
				// clientarg in the config must match exactly, and any lookup failure gives false.
				if(getArgDict().TryGetValue("-runmode", out val))
					bRetval = "vip-hybrid".Equals(val, StringComparison.CurrentCultureIgnoreCase);
				else{
					try
					{
						val = XMLUtils.selectAttrNode(BWConfig.Com.DocElement,
						                              "name", "RunMode",
						                              "xmlrpc", "clientargs", "clientarg")
							.Attributes["value"].InnerText.Trim();
						bRetval = "vip-hybrid".Equals(val);
					}
					catch(Exception)
					{
						bRetval = false;
					}
				}
				return bRetval;
			}
		}
		
		public static bool IsMag
		{
			get{return "Tr".Equals(BWController._globalDict["Mag"]);}
			// Any assignment stores "Tr", whatever the value.
			set{BWController._globalDict["Mag"]="Tr";}
		}

		public static string LogDir
		{
			get
			{
				return getSysDir("logging", BWConfig.UserDataDir);
			}
		}

		public static string CacheDir
		{
			get
			{
				return getSysDir("caching", BWConfig.UserDataDir);
			}
		}
		
		public static string TempDir
		{
			get
			{
				return getSysDir("temp", BWConfig.UserDataDir);
			}
		}
		
		public static string CustomTempDir
		{
			get
			{
				return getSysDir("customtemp", BWConfig.UserDataDir);
			}
		}

		public static string ResourceDir
		{
			get
			{
				return getSysDir("resources", BWConfig.getUserDataDir());
			}
		}

		public static string getCallingNS(Assembly def)
		{
			string callingNS = null;
            if(IsMergedExe)
			{
				// Skipping two frames drops this method and its caller, so frame 0 is the caller's
				// caller, whose namespace is returned.
				StackTrace ast = new StackTrace(2, false);
				var methodBase = ast.GetFrame(0).GetMethod();
				callingNS = methodBase.DeclaringType.Namespace;
			}
			else
			{
				callingNS = def.GetName().Name;
			}
			return callingNS;
		}

		public static string CallingPath
		{
			get
			{
				if(IsIEEmbedded)
					return ".";
				string loc;
                loc = Assembly.GetCallingAssembly().Location;
				// An assembly without a location falls back to the entry assembly's directory.
				if(string.IsNullOrEmpty(loc))
					loc = Assembly.GetEntryAssembly().Location;
				return Path.GetDirectoryName(loc);
			}
		}

		public static bool WinVerGte8()
		{
            Version osVer = Environment.OSVersion.Version;
            // True for any major version above 6 and for 6.x with minor above 2, for example 10.0
            // or 6.3; 6.1 gives false.
            if(osVer.Major > 6)
            {
                return true; //win10
            }
            else if(osVer.Major == 6 && osVer.Minor > 2)
            {
                return true; //win8.1
            } 
            return false;			
		}
		
		public static bool IsDllInstalled(string dll)
		{
			return Win32.GetModuleHandle(dll) != IntPtr.Zero;
		}

		/// <summary>
		/// Mono's System.Deployment has no ApplicationDeployment: the methods that name it do not
		/// compile there, so only the three below name it, and there nothing is network deployed.
		/// </summary>
		public static bool IsNetworkDeployed
		{
			get
			{
				try { return networkDeployed(); }
				catch (TypeLoadException) { return false; }
			}
		}

		/// <summary>
		/// Keeping each ApplicationDeployment reference in its own non-inlined method makes a
		/// missing type fail at the call inside IsNetworkDeployed's try, not when the caller is
		/// compiled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool networkDeployed() { return ApplicationDeployment.IsNetworkDeployed; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Version deployedVersion() { return ApplicationDeployment.CurrentDeployment.CurrentVersion; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Uri activationUri() { return ApplicationDeployment.CurrentDeployment.ActivationUri; }
		
		public static string AppVersion
		{
			get
			{
				if(IsNetworkDeployed)
				{
				var ver = deployedVersion();
				return string.Format("{0}.{1}.{2}.{3} (Web Edition)", ver.Major, ver.Minor, ver.Revision, ver.Build);
				}
				else
					return BWVersionServiceProxy.Default.getVersion();
			}
		}
		
		public static string AppBuild
		{
			get
			{
				if(IsNetworkDeployed)
					return deployedVersion().Build.ToString();
				else
					return BWVersionServiceProxy.Default.getBuild();
			}
		}

		public static void init()
		{
			BWCtrlTypeRegistry.init();
		}
		
		public static string[] getArguments()
		{
			if(IsNetworkDeployed)
			{
				if(activationUri() != null)
				{
					string q = activationUri().Query;
					if(!String.IsNullOrEmpty(q) && q.StartsWith("?"))
					{
						// Pairs are split on & before unescaping, so an escaped & stays inside its
						// value; "?a=1&b=x%20y" gives the program path, "-a=1" and "-b=x y".
						string[] pairs = q.Substring(1).Split(new char[]{'&'});
						string[] args = new string[pairs.Length+1];
						args[0] = Environment.GetCommandLineArgs()[0];
						for(int i = 0; i < pairs.Length; i++)
						{
							string pair = Uri.UnescapeDataString(pairs[i]);
							args[i+1] = "-"+pair;
						}
						return args;
					}
				}
			}
			return Environment.GetCommandLineArgs();
		}
		
		public static Dictionary<string, string> getArgDict()
		{
			var argDict = new Dictionary<string, string>();
			string[] args = getArguments();
			for(int i = 0; i < args.Length; i++)
			{
				// Only the first = splits, so "-x=a=b" maps "-x" to "a=b". Arguments without = are
				// skipped, and a repeated key makes Add throw.
				var pair = args[i].Split(new char[]{'='}, 2);
				if(pair.Length == 2)
				{
					argDict.Add(pair[0], pair[1]);
				}
			}
			return argDict;
		}
		
		private static string getSysDir(string name, string def)
		{
			try
			{
				string val = XMLUtils.selectAttrNode(BWSubsys.Default.DocElement,
				                                     "name", name,
				                                     "sysdirs", "sysdir")
                    .Attributes["value"].InnerText.Trim();
				val = BWVars.resolveVars(val);
				val = BWSysUtils.normalizePath(val);
				// The directory is created on first use, and any failure, such as a missing entry,
				// returns def.
				if(!Directory.Exists(val))
					Directory.CreateDirectory(val);
				return val;
			}
			catch(Exception)
			{
				return def;
			}
		}
	}
}
