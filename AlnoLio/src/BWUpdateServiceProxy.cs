/*
 * Sends update operations to the update-service plugin through a lazy singleton, and gives false,
 * empty or no-op results when the plugin is absent. The cmd_ handlers react to incoming commands.
 * Two of them reply by posting config data or the version string through the session's command
 * queue, and three parse command XML and start a download or install on the plugin.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace AlnoLio
{
	public class BWUpdateServiceProxy
	{
		#region static
		private static BWUpdateServiceProxy _instance;
		public static BWUpdateServiceProxy Default
		{
			get
			{
				if (_instance == null)
					_instance = new BWUpdateServiceProxy();
				return _instance;
			}
		}
		#endregion

		private BWUpdateServiceIfc _service;
		public bool IsServiceInstalled { get { return _service != null; } }

		private BWUpdateServiceProxy()
		{
			_service = BWServiceController.getService<BWUpdateServiceIfc>("BWUpdateService", this);
		}

		public bool check() { return _service != null ? _service.check() : false; }

		public byte[] getConfigData() { return _service != null ? _service.getConfigData() : new byte[0]; }
		public string getMagicNumber() { return _service != null ? _service.getMagicNumber() : String.Empty; }

		public bool start(BWSession s, Form owner, string uri, string user, string passwd)
		{
			return _service != null ? _service.start(s, owner, uri, user, passwd) : false;
		}

		public bool install(BWSession s, int current, int total, byte[] data)
		{
			return _service != null ? _service.install(s, current, total, data) : false;
		}

		public bool download(BWSession s, string uri, int size, bool install)
		{
			return _service != null ? _service.download(s, uri, size, install) : false;
		}

		public void cmd_sendInstallationProfile(BWSession s, XmlNode cmd, XmlNodeList cmdParams)
		{
			// With no plugin the reply carries an empty array.
			byte[] cfg = getConfigData();
			BWCmdQueue.post(s, BWCmdEntry.createCmd(this, "setInstallationProfile", cfg));
		}
		public void cmd_sendVersionNumber(BWSession s, XmlNode cmd, XmlNodeList cmdParams)
		{
			string version = getMagicNumber();
			BWCmdQueue.post(s, BWCmdEntry.createCmd(this, "setVersionNumber", version));
		}

		public void cmd_setUpdateInfo(BWSession s, XmlNode cmd, XmlNodeList cmdArgs)
		{
			XmlNode xInfo = XMLUtils.findNode(cmdArgs, "updateInfo");
			if (xInfo != null)
			{
				string[] vals = null;
				// Values come back in the order requested, so vals[0] is size and vals[3] is uri.
				// A download with install=true starts only when the size is above zero and the uri
				// is non-empty, so size 0 does nothing.
				if (XMLUtils.tryGetNodeValues(xInfo, out vals, "size", "clientVersion", "serverVersion", "uri"))
				{
					int nSize = int.Parse(vals[0]);
					string url = vals[3];
					if (!string.IsNullOrEmpty(url) && nSize > 0)
					{
						Default.download(s, url, nSize, true);
					}
				}
			}
		}

		public void cmd_installUpdate(BWSession s, XmlNode cmd, XmlNodeList cmdParams)
		{
			// A missing idx or cnt node gives -1. A missing data node sends an empty payload;
			// otherwise the node's text is decoded from Base64.
			int current = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "idx"), -1);
			int total = XMLUtils.getNumValue(XMLUtils.selectNode(cmd, "cnt"), -1);
			byte[] data = new byte[0];
			// get data
			XmlNode xData = XMLUtils.selectNode(cmd, "data");
			if (xData != null)
				data = Convert.FromBase64String(xData.InnerText);
			Default.install(s, current, total, data);
		}

		/// <summary>
		/// download update
		/// </summary>
		/// <param name="s"></param>
		/// <param name="cmd"></param>
		/// <param name="cmdParams"></param>
		public void cmd_updateAvailable(BWSession s, XmlNode cmd, XmlNodeList cmdParams)
		{
			XmlNode xUri = XMLUtils.selectNode(cmd, "uri");
			if (xUri != null)
			{
				// Size is passed as -1 because this command supplies only the uri, which is
				// trimmed first.
				Default.download(s, xUri.InnerText.Trim(), -1, true);
			}
		}
	}
}
