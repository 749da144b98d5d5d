/*
 * Declares BWRpcProxy, a public class that has no members.
 */
namespace BWXmlRpcClient {
    public class BWRpcProxy {
    }
}
