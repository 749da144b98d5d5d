/*
 * Holds the result of getResource: the resource's URL, MIME type and content bytes, mapped by
 * XML-RPC member name.
 */
using CookComputing.XmlRpc;

namespace BWXmlRpcClient {
    public class ResourceStruct {
        [XmlRpcMember("url")] public string Url;
        [XmlRpcMember("mimeType")] public string MimeType;
        [XmlRpcMember("data")] public byte[] Data;
    }
}
