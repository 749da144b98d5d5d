using CookComputing.XmlRpc;

namespace BWXmlRpcClient {
    /// <summary>
    /// Answer of bws.getServerState; State holds a BWError.Code value (SERVER_BUSY_UPDATING while the server updates).
    /// </summary>
    public class ServerState {
        [XmlRpcMember("state")] public int State;
        [XmlRpcMember("statusText")] public string StatusText;
        [XmlRpcMember("progress")] public int Progress;
    }
}
