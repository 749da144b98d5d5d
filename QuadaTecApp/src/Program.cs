using System;
using System.Net;
using System.Windows.Forms;
using AlnoLio;
using BWXmlRpcClient;

namespace QuadaTecApp
{
	/// <summary>
	/// The client program's start.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			MainForm f = boot();
			if (f == null) return;
			f.Shown += (o, e) => f.showLogin();
			Application.Run(f);
		}

		/// <summary>
		/// The boot steps up to the main window: the update check (the updater, when it ran,
		/// restarts the program, so this instance ends), the configs, the debug file log, the type
		/// registry, the local services, the check of server certificates by BWCert when the Subsys
		/// setting system/usercerts allows certificate errors, the main window with its controller,
		/// the satellite tools, the device scale, the accelerator keys and the window's stored
		/// bounds. Null when an update ran.
		/// </summary>
		public static MainForm boot()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			if (BWSysUtils.checkForUpdate()) return null;
			BWConfig.getEncoding();
			BWSubsys.Default.isValid();
			BWLog.initFileLog();
			BWRuntime.init();
			BWHttpResourceServer.Default.start();
			BWHotKeyHook.init();
			SkyBound.init();
			BWAppServiceProxy.Default.start();
			BWClient.setAllowUnsafeHeaderParsing();
			if (BWCert.handleUserCerts()) ServicePointManager.ServerCertificateValidationCallback = BWCert.validate;
			MainForm f = new MainForm();
			BWSysUtils.startSatelliteTools(f.Controller);
			BWSubsys.initDeviceScale(f);
			BWKeyHook.processAccels(f);
			f.restoreView();
			return f;
		}
	}
}
