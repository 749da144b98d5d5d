/*
 * Codes for kinds of process data, named DataCode in XML serialization; each member has an
 * explicit, non-contiguous value with VOID as zero.
 */
using System.Xml.Serialization;

namespace AlnoLio
{
	public class BWProcData
	{
		[XmlType(TypeName = "DataCode", IncludeInSchema = false)] public enum Code 
		{ 
			VOID        = 0,
			ARBITRARY   = 65535,
			GDV2002_256 = 256,
			GDV2002_257 = 257,
			GDV2002_258 = 258,
			XML_USER    = 512,
			XML_PARTNER = 513,
			XML_CONTRACT= 514,
			XML_OFFER   = 516, 
			XML_PRODUCTSTATE =520,
            PDF         = 1024,
			OBJECT_ID   = 2048,
		};
	}
}
