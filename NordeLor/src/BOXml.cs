/*
 * Collects shared static defaults for the XML layer: the default namespace and its prefix, the
 * standard W3C schema namespaces with their usual prefixes, and two encodings.
 */
using System;
using System.Text;

namespace NordeLor
{
    public class BOXML
    {
        public BOXML()
        {}

        // BOX namespaces...
        public static String DefaultXmlns = "http://www.xmlstore.example/xml";  // default Xmlns...
        public static String DefaultXmlnsPrefix = "bissxml";  // default Xmlns prefix...
        public static String XMLSchemaInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        public static String XMLSchemaInstanceNamespacePrefix = "xsi";
        public static String XMLSchemaNamespace = "http://www.w3.org/2001/XMLSchema";
        public static String XMLSchemaNamespacePrefix = "xs";

        // BOX encodings...
        public static Encoding ENCODING_UTF_8 = Encoding.UTF8;
        public static Encoding ENCODING_ISO_8859_1 = Encoding.GetEncoding("iso-8859-1");
        /// <summary>
        /// BOXmlWriter copies this into each new writer's encoding, so changing it affects only
        /// writers created afterwards.
        /// </summary>
        public static Encoding DefaultEncoding = ENCODING_ISO_8859_1;
    } // class BOXML
} // namespace NordeLor
