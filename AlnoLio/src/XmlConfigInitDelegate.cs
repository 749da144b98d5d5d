/*
 * Declares a callback that receives one BWXmlConfig.
 */
namespace AlnoLio
{
	public delegate void XmlConfigInitDelegate(BWXmlConfig c);
}
