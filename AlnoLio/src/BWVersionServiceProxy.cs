/*
 * Reports the version and build from the version-service plugin when it is loaded, and otherwise
 * from the entry assembly's version.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace AlnoLio
{
	public class BWVersionServiceProxy
	{
		#region static
		private static BWVersionServiceProxy _instance;
		public static BWVersionServiceProxy Default
		{
			get
			{
				if (_instance == null)
					_instance = new BWVersionServiceProxy();
				return _instance;
			}
		}
		#endregion

		private BWVersionServiceIfc _service;

		private BWVersionServiceProxy()
		{
			_service = BWServiceController.getService<BWVersionServiceIfc>("BWVersionService", this);
		}

		public string getVersion()
		{
			if (_service != null)
				return _service.getVersion();
			Version version = fallback();
			return string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Revision, version.Build);
		}
		public string getBuild() { return _service != null ? _service.getBuild() : fallback().Build.ToString(); }

		/// <summary>
		/// Assembly.GetEntryAssembly can return null when called from unmanaged code, so both
		/// fallback paths need a managed entry assembly.
		/// </summary>
		private static Version fallback()
		{
			return Assembly.GetEntryAssembly().GetName().Version;
		}
	}
}
