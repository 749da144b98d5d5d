/*
 * Loads the update plugin assembly once and builds plugin service objects by type name for the
 * proxy classes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace AlnoLio
{
	public class BWServiceController
	{
		private static Assembly _asmUpd = null;

		/// <summary>
		/// A failed load leaves _asmUpd null, so IsInstalled is false and getService returns
		/// default(T), which is null for the service interfaces.
		/// </summary>
		static BWServiceController()
		{
			_asmUpd = null;
			try
			{
				// load update plugin...
				string pluginPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\extensions\\plugins\\update".Replace('\\', Path.DirectorySeparatorChar);
				if (Directory.Exists(pluginPath))
				{
					AppDomain.CurrentDomain.AppendPrivatePath(pluginPath);
				}
				AssemblyName aname = new AssemblyName();
				aname.Name = "BWUpdatePlugin";
				_asmUpd = Assembly.Load(aname);
			}
			catch (Exception) { }
		}

		public static bool IsInstalled { get { return _asmUpd != null; } }

		public static T getService<T>(string type, object proxy)
		{
			if (_asmUpd == null)
				return default(T);
			try
			{
				// The type name is matched case-insensitively, and the proxy is passed as the only
				// constructor argument.
				return (T)_asmUpd.CreateInstance("BWUpdatePlugin." + type, true,
					BindingFlags.CreateInstance,
					null, new object[] { proxy }, null, null);
			}
			catch (Exception) { }
			return default(T);
		}
	}
}
