/*
 * Describes one process class as the server returns it: its id, name and description, mapped by
 * XML-RPC member name.
 */
using CookComputing.XmlRpc;

namespace BWXmlRpcClient {
    public class ClassInfo {
        [XmlRpcMember("id")] public string ID;
        [XmlRpcMember("name")] public string Name;
        [XmlRpcMember("description")] public string Description;
    }
}
