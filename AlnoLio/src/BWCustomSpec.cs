/*
 * Copies three settings from the custom section of BWConfig: a CefSharp folder, whether to delete
 * it at startup, and a user folder.
 */
namespace AlnoLio
{
	// Customer settings from the "custom" section of BWConfig.
	public class BWCustomSpec
	{
		/// <summary>
		/// The values are read once, when the class is first used.
		/// </summary>
		public static readonly BWCustomSpec Default = new BWCustomSpec(BWXmlConfig.getConfig((System.Type)null, "BWConfig", false, null));

		public string CefSharpDir;
		public bool CefSharpDirDelOnStartup;
		public string UserDir;

		private BWCustomSpec(BWXmlConfig c)
		{
			CefSharpDir = c.getValue(string.Empty, "custom", "cefsharpdir");
			CefSharpDirDelOnStartup = c.getValue(false, "custom", "cefsharpdirdelonstartup");
			UserDir = c.getValue(string.Empty, "custom", "userdir");
		}
	}
}
