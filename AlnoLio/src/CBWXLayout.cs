/*
 * Exposes the extended HTML namespace constant under a second name.
 */
namespace AlnoLio
{
	public static class CBWXLayout
	{
		public const string BW_EHTML_NS = BWXmlNamespace.EXTENDED_HTML;
	}
}
