/*
 * Defines the handler signature for the OnRpcXmlCometData event, which receives each pushed XML
 * payload as text.
 */
namespace BWXmlRpcClient {
    public delegate void RpcXmlCometDataDelegate(string xml);
}
