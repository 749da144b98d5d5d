using CookComputing.XmlRpc;

namespace BWXmlRpcClient {
    /// <summary>
    /// One command of a bundle (execCmdBundle / execStateCmdBundle).
    /// </summary>
    public struct CmdStruct {
        [XmlRpcMember("method")] public string Method;
        [XmlRpcMember("args")] public object[] Args;
    }
}
