/*
 * Wraps the instances array of InstanceInfo entries that getRunningProcesses returns.
 */
using CookComputing.XmlRpc;

namespace BWXmlRpcClient {
    public class InstanceList {
        [XmlRpcMember("instances")] public InstanceInfo[] Instances;
    }
}
