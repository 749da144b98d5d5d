/*
 * Contract for objects that take an XML node through setDOM.
 */
using System.Xml;

namespace AlnoLio
{
	public interface BDomContainer
	{
		void setDOM(XmlNode n);
	}
}
