using System;
using System.Xml;
using AlnoLio;

namespace PluginExample
{
	/// <summary>
	/// Example plug-in (AlnoLio_Subsys.config: pluginits/pluginit type="PluginExample.ClientInfoPlugin").
	/// The server's &lt;extcmd name="clientInfo" type="PluginExample.ClientInfoPlugin"&gt; brings the
	/// plug-in's events; it answers through its "info" event with this machine's name, the client's
	/// version and the "label" parameter of its pluginit entry.
	/// </summary>
	public class ClientInfoPlugin : BWPluginBase
	{
		public void extcmd_clientInfo(XmlNode cmd, XmlNodeList args)
		{
			initEvents(cmd);
			if (!notify("info", this, "@machine;" + Environment.MachineName, "@version;" + BWRuntime.AppVersion,
				"@label;" + getConfigParam("label", "Client")))
				BWLog.warning("clientInfo: no info event to send");
		}
	}
}
