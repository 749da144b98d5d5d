using CookComputing.XmlRpc;

namespace BWXmlRpcClient {
    /// <summary>
    /// Answer of bws.getServerState; State holds a BWError.Code value (SERVER_BUSY_UPDATING while the server updates),
    /// Version the server's version (the client keeps its disk image cache per host and version).
    /// </summary>
    public class ServerState {
        [XmlRpcMember("state")] public int State;
        [XmlRpcMember("statusText")] public string StatusText;
        [XmlRpcMember("progress")] public int Progress;
        [XmlRpcMember("version")] public string Version;
    }
}
