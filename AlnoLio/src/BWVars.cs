/*
 * resolveVars replaces each {NAME} in a string through resolveVar; BaseUrl gives the client bin
 * directory as a file URI ending in a separator.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace AlnoLio
{
	// Resolves {NAME} variables: environment variables, then special folders.
	public static class BWVars
	{
		public static string BaseUrl
		{
			get { return new Uri(Path.GetFullPath(BWIOServiceProxy.Default.getClientBinDir()) + Path.DirectorySeparatorChar).ToString(); }
		}

		public static string resolveVar(string v, string def)
		{
			string name = v.Trim('{', '}');
			string val = Environment.GetEnvironmentVariable(name);
			Environment.SpecialFolder sf;
			// Names that start with a digit are skipped because Enum.TryParse also accepts
			// numbers, so "{5}" would otherwise resolve to a special folder.
			if (val == null && !char.IsDigit(name[0]) && Enum.TryParse(name, true, out sf))
				val = Environment.GetFolderPath(sf);
			return string.IsNullOrEmpty(val) ? def : val;
		}

		public static string resolveVars(string v)
		{
			// The lazy match splits "{A}{B}" into two variables; a variable that does not resolve
			// keeps its braces.
			return v == null ? null : Regex.Replace(v, "\\{(.+?)\\}", m => resolveVar(m.Value, m.Value));
		}
	}
}
