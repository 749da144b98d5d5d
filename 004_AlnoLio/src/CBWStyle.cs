namespace AlnoLio
{
	/// <summary>
	/// NS holds the namespace string used by the XML serialization attributes.
	/// </summary>
	class CBWStyle
	{
		public const string NS = "http://www.norrelix-net.com/2001/bwise/ehtml";
	}
}
