/*
 * A serializable style attribute whose Name is read and written as the XML "name" attribute.
 */
using System;
using System.Xml.Serialization;

namespace AlnoLio
{
	[Serializable]
	public class BWGenericStyleAttr : BWStyleAttr
	{
		[XmlAttribute("name")]
		public string Name { get { return _name; } set { _name = value; } }
	}
}
