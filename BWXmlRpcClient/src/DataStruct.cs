/*
 * Holds process data from getProcessData: the format code, subtype, id and raw bytes, mapped by
 * XML-RPC member name.
 */
using CookComputing.XmlRpc;

namespace BWXmlRpcClient {
    public class DataStruct {
        [XmlRpcMember("format")] public int Format;
        [XmlRpcMember("subtype")] public string Subtype;
        [XmlRpcMember("id")] public string ID;
        [XmlRpcMember("data")] public byte[] Data;
    }
}
