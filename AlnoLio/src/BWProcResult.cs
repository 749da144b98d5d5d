/*
 * Process result codes, named ResultCode in XML; SUCCESS is zero.
 */
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWProcResult
	{
		[XmlType(TypeName = "ResultCode", IncludeInSchema = false)] public enum Code
		{
			SUCCESS = 0,
			ABORTED = -1,
		};
	}
}
