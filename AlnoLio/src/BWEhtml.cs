namespace AlnoLio
{
	public static class BWEhtml
	{
		/// <summary>
		/// Alias of BWXmlNamespace.EXTENDED_HTML; change the value there.
		/// </summary>
		public const string NS_URI = BWXmlNamespace.EXTENDED_HTML;
	}
}
