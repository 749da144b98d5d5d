/*
 * Language and region codes, named LangCode in XML serialization.
 */
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWLang
	{
		[XmlType(TypeName = "LangCode", IncludeInSchema = false)] public enum Code 
		{ 
			DEFAULT = 0, 
			DE_DE   = 1, 
			DE_AT   = 2, 
			EN_US   = 3, 
			EN_GB   = 4 
		};
	}
}
