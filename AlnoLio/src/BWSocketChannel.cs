/*
 * Channel fed by pushed data from the session's RPC client. Instead of the base class's delayed
 * handleConnection, connect subscribes to OnRpcXmlCometData and forwards each payload with
 * response time 0. It queues no requests and reports the websocket type.
 */
using BWXmlRpcClient;

namespace AlnoLio
{

    public class BWSocketChannel : BWBaseChannel
    {
        protected override void handleConnection() { }

        public override void connect(System.Uri u, BWSession s, BWCompression.Mode cp)
    {
      _uri      = u;
      _cprMode  = cp;
      _ses      = s;

            s.ComClient.OnRpcXmlCometData += new RpcXmlCometDataDelegate(xml => notifyDataAvailable(xml, 0));

        }

        public override void cancel() { }
        public override bool useCmdCycles() { return false; }
        public override BWChannelType getType() { return BWChannelType.websocket; }
        public override BWCmdUnit getCurrentUnit() { return null; }
        public override void pushRequest(BWCmdEntry ce) { }
        public override bool hasPendingRequests() { return false; }

    }
}
