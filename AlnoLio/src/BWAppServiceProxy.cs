/*
 * Wraps an optional app-service plugin behind a lazily created singleton, forwarding start and
 * stop calls when the plugin supplies an implementation and returning false otherwise. The service
 * object is fetched once, in the private constructor, so a plugin that is missing at first access
 * stays missing for the life of the process.
 */
using System;
using System.Windows.Forms;

namespace AlnoLio
{
	public class BWAppServiceProxy
	{
		#region static
		private static BWAppServiceProxy _instance;
		public static BWAppServiceProxy Default
		{
			get
			{
				if (_instance == null)
					_instance = new BWAppServiceProxy();
				return _instance;
			}
		}
		#endregion

		public enum Status { UNKNOWN, IGNORED, SERVICE_NOT_INSTALLED, ALREADY_RUNNING, TIMEOUT, STARTED, NOT_RUNNING }

		private BWAppServiceIfc _service;

		private BWAppServiceProxy()
		{
			_service = BWServiceController.getService<BWAppServiceIfc>("BWAppService", this);
		}

		// start app service if installed+config...
		public bool start()
		{
			return _service == null ? false : _service.start();
		}

		// starting only loopback interface is allowed
		public bool loopStart(string uri)
		{
			if (_service == null)											// appservice not installed
				return false;
			if (BWConfig.getAppServiceMode() != AppServiceInvoke.demand)	// service is not demand-activated
				return false;
			if (uri != null && !new Uri(uri).IsLoopback)					// non-loopback uri
				return false;
			// The loop runs until statStart gives a final answer. On TIMEOUT the user picks Abort
			// (false), Ignore (true) or Retry, which polls again. A null uri skips the loopback
			// test.
			while (true)
				switch (_service.statStart())
				{
					case Status.SERVICE_NOT_INSTALLED:
						return false;
					case Status.STARTED:
						return true;
					case Status.TIMEOUT:
						switch (MessageBox.Show(Resources.COM_ERR_SERVER_SERVICE, Resources.COM_ERR_TITLE, MessageBoxButtons.AbortRetryIgnore))
						{
							case DialogResult.Abort: return false;
							case DialogResult.Ignore: return true;
							case DialogResult.Retry: continue;
						}
						break;
					default:
						return false;
				}
		}

		// stop app
		public bool stop(bool bForce)
		{
			return _service == null ? false : _service.stop(bForce);
		}
	}
}
