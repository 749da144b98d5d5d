/*
 * Holds the extended HTML XML namespace as a constant string.
 */
namespace AlnoLio
{
	public static class BWXmlNamespace
	{
		public const string EXTENDED_HTML = "http://www.norrelix-net.com/2001/ixsalix/ehtml";
	}
}
