/*
 * Decodes HTML entities in a string with WebUtility.HtmlDecode.
 */
using System.Net;

namespace AlnoLio
{
	public static class BWHtmlUtils
	{
		public static string HtmlDecode(string s)
		{
			return WebUtility.HtmlDecode(s);
		}
	}
}
