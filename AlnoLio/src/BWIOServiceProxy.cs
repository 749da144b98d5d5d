/*
 * Sends file and directory queries to the IO-service plugin when it is loaded, and otherwise works
 * locally: the uri comes back unchanged, directories come from the runtime and config, and files
 * are written directly.
 */
using System;
using System.IO;

namespace AlnoLio
{
	public class BWIOServiceProxy
	{
		#region static
		private static BWIOServiceProxy _instance;
		public static BWIOServiceProxy Default
		{
			get
			{
				if (_instance == null)
					_instance = new BWIOServiceProxy();
				return _instance;
			}
		}

		public static bool IsInstalled
		{
			get { return Default._service != null; }
		}
		#endregion

		private BWIOServiceIfc _service;

		private BWIOServiceProxy()
		{
			_service = BWServiceController.getService<BWIOServiceIfc>("BWIOService", this);
		}

		public string resolveUrlPort(string uri)
		{
			return _service != null ? _service.resolveUrlPort(uri) : uri;
		}

		public string getClientBinDir() { return _service != null ? _service.getClientBinDir() : BWRuntime.CallingPath; }
		public string getFatalLogDir() { return _service != null ? _service.getFatalLogDir() : BWConfig.UserDataDir; }

		public bool writeFile(string pathName, byte[] data)
		{
			if (_service != null)
				return _service.writeFile(pathName, data);
			// Without the plugin the bytes are written in-process, and any exception is swallowed
			// and reported as false.
			try
			{
				File.WriteAllBytes(pathName, data);
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
