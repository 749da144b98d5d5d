/*
 * Exposes the extended HTML namespace under the shorter name NS.
 */
namespace AlnoLio
{
	class CBWStyle
	{
		public const string NS = BWXmlNamespace.EXTENDED_HTML;
	}
}
