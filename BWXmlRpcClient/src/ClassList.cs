/*
 * Wraps the classes array of ClassInfo entries that getAvailableProcesses returns.
 */
using CookComputing.XmlRpc;

namespace BWXmlRpcClient {
    public class ClassList {
        [XmlRpcMember("classes")] public ClassInfo[] Classes;
    }
}
