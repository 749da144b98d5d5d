using System.Configuration;
using System.Drawing;

namespace AlnoLio.Properties
{
	// User settings of the library, saved per user by the settings provider.
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("100, 100, 800, 600")]
		public Rectangle HelpDlgBounds
		{
			get { return (Rectangle)this["HelpDlgBounds"]; }
			set { this["HelpDlgBounds"] = value; }
		}
	}
}
