/*
 * Defines the handler signature for the OnRpcLogData event, which receives one log message.
 */
namespace BWXmlRpcClient {
    public delegate void RpcLogDataDelegate(string msg);
}
