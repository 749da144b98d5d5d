namespace NordeLor
{
	/// <summary>
	/// Interface BOXmlObject
	/// </summary>
	public interface BOXmlObject
	{
		/// <summary>
		/// FromXml
		/// </summary>
		/// <param name="input">XML input</param>
		void FromXml(BOXmlInput input);
		/// <summary>
		/// ToXml
		/// </summary>
		/// <param name="output">XML output</param>
		void ToXml(BOXmlOutput output);
	}
}
