/*
 * Shared constants: style kinds, the client session id -2, and the per-user data folder.
 */
using System;
using System.IO;

namespace AlnoLio
{
	public class BWConst
	{
		public enum StyleType { attr, backgroundcolor, border, borderleft, bordertop, borderright, borderbottom, color, font, fontfamily, fontsize, fontstyle, padding, width }

		public static int AUTO_CLIENT_SID = -2;
		/// <summary>
		/// This is the AlnoLio subfolder of LocalApplicationData, fixed at class initialization.
		/// </summary>
		public static string USER_DATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlnoLio");
	}
}
