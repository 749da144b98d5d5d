/*
 * Exposes process-wide settings read from the "Com" XML config, plus user data and browser cache
 * paths built from BWCustomSpec.Default and BWConst.USER_DATA_PATH.
 */
using System;
using System.IO;
using System.Security.Permissions;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace AlnoLio
{
	public class BWConfig
	{
		public static BWXmlConfig Com;

		static BWConfig()
		{
			Com = BWXmlConfig.getConfig("Com", false, delegate(BWXmlConfig c)
			{ 
			});

			/* Ruins normal proxy access on LAN: http://www.microsoft.com/technet/archive/itsolutions/ecommerce/maintain/optimize/proxybp.mspx?mfr=true */
			if (BWXmlConfigUtils.getValue<bool>(Com, false, "proxy", "ignore"))
				WebRequest.DefaultWebProxy = null;
		}

		public static Encoding getEncoding()
		{
			// The xmlrpc/encoding setting defaults to ISO-8859-1; an unknown configured name makes
			// GetEncoding throw here.
			string encodingIdent = Com.getValue("ISO-8859-1", "xmlrpc", "encoding");
			return Encoding.GetEncoding(encodingIdent);
		}

		public static Encoding getEncoding(string enc)
		{
			// A null, empty or unrecognised name falls back to the configured encoding.
			if (!string.IsNullOrEmpty(enc))
			{
				try
				{
					return Encoding.GetEncoding(enc);
				}
				catch (ArgumentException)
				{
				}
			}

			return getEncoding();
		}

		public static string getUserDataDir()
		{
			string udd = UserDataDir;
			
			// On a network drive the user data folder is replaced by the per-user Internet cache
			// folder.
			if (BWSysUtils.isOnNetworkDrive(udd)) 
				udd = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);

			return udd;
		}

		public static string getBrowserCacheLocation()
		{
			string loc = Com.getValue(Path.Combine(BWRuntime.CacheDir, "bwbcache.html"), "browser", "cache");
			try
			{
				// A failed write-permission demand, or any other exception, makes the method
				// return a fixed path on drive C.
				new FileIOPermission(FileIOPermissionAccess.Write, loc).Demand();
				return loc;
			}
			catch (System.Exception)
			{
				return @"C:\bwbcache.html";
			}
		}

		public static AppServiceInvoke getAppServiceMode()
		{
			string aso = Com.getValue(AppServiceInvoke.never.ToString(), "appservice");
			// A missing setting gives never, which is also passed to parseEnum as the default.
			return BWSysUtils.parseEnum<AppServiceInvoke>(aso, AppServiceInvoke.never);
		}

		public static string CefSharpDir
		{
			get
			{
				// An empty string means no CefSharp folder is configured; otherwise it is resolved
				// under the user data path.
				return string.IsNullOrEmpty(BWCustomSpec.Default.CefSharpDir) ? "" :
					BWSysUtils.normalizePath(Path.Combine(BWConst.USER_DATA_PATH, BWCustomSpec.Default.CefSharpDir));
			}
		}

		public static string UserDataDir
		{
			get
			{
				return BWSysUtils.normalizePath(Path.Combine(BWConst.USER_DATA_PATH, BWCustomSpec.Default.UserDir));
			}
		}

		public static bool CefSharpDirDelOnStartup
		{
			get
			{
				return BWCustomSpec.Default.CefSharpDirDelOnStartup;
			}
		}
	}
}
