using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace BWXmlEx
{
    /// <summary>
    /// Holds the shared namespace, prefix and encoding values used by the reader and writer.
    /// </summary>
    public class BWXml
    {
   
        #region DEFINES
        // XML document namespace and prefix
        public static string DEFAULT_XMLNS = "http://www.schemas.example/xml";
        /// <summary>
        /// Writers use DEFAULT_XMLNS as their namespace unless SetDefaultNamespace replaces it.
        /// </summary>
        public static string DEFAULT_XMLNS_PREFIX = "appxml";

        // XML Schema instance namespace and prefix
        public static string XML_SCHEMA_INSTANCE_NAMESPACE = "http://www.w3.org/2001/XMLSchema-instance";
        public static string XML_SCHEMA_INSTANCE_NAMESPACE_PREFIX = "xsi";

        // XML Schema namespace and prefix
        public static string XML_SCHEMA_NAMESPACE = "http://www.w3.org/2001/XMLSchema";
        public static string XML_SCHEMA_NAMESPACE_PREFIX = "xs";

        // XML document encoding
        public static Encoding ENCODING_UTF_8 = Encoding.UTF8;
        public static Encoding ENCODING_ISO_8859_1 = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// New writers take this encoding.
        /// </summary>
        public static Encoding DEFAULT_ENCODING = ENCODING_ISO_8859_1;

        #endregion

    }// class BWXml
}// namespace BWXmlEx
