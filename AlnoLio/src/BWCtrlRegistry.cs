using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml.Serialization;

namespace AlnoLio
{
	/// <summary>
	/// One tag table (TypeConfig): the control and decoration types that an assembly contributes.
	/// AlnoLio's own table is its TypeConfig resource, unless a TypeConfig.xml lies beside the program;
	/// a widget extension carries its table in its Properties resources.
	/// </summary>
	public class BWCtrlRegistry
	{
		public BWCtrlSpec[] ctrltypeset;
		public BWDecoSpec[] decotypeset;

		private static XmlSerializer _ser;

		public static void init()
		{
			if (_ser == null) _ser = new XmlSerializer(typeof(BWCtrlRegistry));
		}

		/// <summary>
		/// Reads the file from the program's folder, else AlnoLio's TypeConfig resource.
		/// </summary>
		public static BWCtrlRegistry deserialize(string file)
		{
			string p = BWCtrlTypeRegistry.getCallingPath(file);
			if (File.Exists(p))
			{
				using (StreamReader r = new StreamReader(p))
					return deserialize(r, typeof(BWCtrlRegistry).Assembly);
			}
			return deserialize(new StringReader(Resources.TypeConfig), typeof(BWCtrlRegistry).Assembly);
		}

		/// <summary>
		/// The TypeConfig string of the assembly's Properties resources, or null when it has none.
		/// </summary>
		public static BWCtrlRegistry deserialize(Assembly a)
		{
			try
			{
				ResourceManager rm = new ResourceManager(a.GetName().Name + ".Properties.Resources", a);
				string tc = rm.GetString("TypeConfig");
				return tc != null ? deserialize(new StringReader(tc), a) : null;
			}
			catch (MissingManifestResourceException)
			{
				return null;
			}
		}

		public static BWCtrlRegistry deserialize(TextReader r, Assembly a)
		{
			init();
			BWCtrlRegistry reg = (BWCtrlRegistry)_ser.Deserialize(r);
			if (reg.ctrltypeset == null) reg.ctrltypeset = new BWCtrlSpec[0];
			if (reg.decotypeset == null) reg.decotypeset = new BWDecoSpec[0];
			foreach (BWCtrlSpec s in reg.ctrltypeset) s._asm = a;
			foreach (BWDecoSpec s in reg.decotypeset) s._asm = a;
			return reg;
		}
	}
}
