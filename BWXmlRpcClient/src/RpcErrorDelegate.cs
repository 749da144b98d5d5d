/*
 * Defines the handler signature for the OnRpcError event, which receives a BWCom1Exception.
 */
namespace BWXmlRpcClient {
    public delegate void RpcErrorDelegate(BWCom1Exception e);
}
