/*
 * Describes one running process instance as the server reports it: a numeric handle, class id,
 * name and numeric state.
 */
using CookComputing.XmlRpc;

namespace BWXmlRpcClient {
    public class InstanceInfo {
        [XmlRpcMember("handle")] public int Handle;
        [XmlRpcMember("classId")] public string ClassID;
        [XmlRpcMember("name")] public string Name;
        [XmlRpcMember("state")] public int State;
    }
}
