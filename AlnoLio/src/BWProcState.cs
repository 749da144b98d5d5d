/*
 * Process state codes, named StateCode in XML; the value 2 is unused.
 */
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWProcState
	{
		[XmlType(TypeName = "StateCode", IncludeInSchema = false)] public enum Code
		{
			PENDING     = 0, 
			INITIALIZED = 1, 
			RUNNING     = 3, 
			SUSPENDED   = 4 
		};
	}
}
