using Websocket.Client;
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace AlnoLio
{
    public class BWWebSocketChannel : BWBaseChannel
    {
        private WebsocketClient _client;
        private BWCmdUnit _currentUnit;

        protected override void handleConnection()
        {
            notifyResponsive();
        }

        public override void connect(Uri u, BWSession s, BWCompression.Mode cp)
        {
            // A fresh command unit with a new Guid is created on every connect, before the socket
            // is opened.
            _currentUnit = new BWCmdUnit(BWCmdEntry.createCmd(this, BWLog.MTH_COMET), Guid.NewGuid());
            // The task is not awaited, so connect returns before the socket is started, and
            // exceptions from Start are not seen here.
            doConnect(u, s, cp);
        }

        private async Task doConnect(Uri u, BWSession s, BWCompression.Mode cp)
        {
            _uri = u;
            _cprMode = cp;
            _ses = s;
            // The socket uses wss for an https base address and ws otherwise, on the same host and
            // port, and the session id forms the last path segment.
            UriBuilder b = new UriBuilder(u.Scheme == Uri.UriSchemeHttps ? "wss" : "ws", u.Host, u.Port, "comet/" + s.SessionID);
            _client = new WebsocketClient(b.Uri);
            // A null timeout turns off the reconnect that fires when no messages arrive, so a
            // quiet server does not cause reconnects.
            _client.ReconnectTimeout = null;

            _client.ReconnectionHappened.Subscribe(info =>
            {
                Console.WriteLine($"Reconnection happened, type: {info.Type}");                
            });

            _client.MessageReceived.Subscribe(msg => {
                // Only msg.Binary is passed on, so text frames reach the base class as null.
                notifyDataAvailable(msg.Binary, 0);
            });

            _client.DisconnectionHappened.Subscribe(info =>
            {
                Console.WriteLine($"Disconnected: {info.Type} {info.CloseStatus} {info.CloseStatusDescription}");
                // The server's close status is the channel's close reason for the session, which
                // waits after a kick or a logical close before the socket reconnects; any other
                // close by the server ends the channel.
                if (info.Type != DisconnectionType.ByServer || info.CloseStatus == null) return;
                int r = (int)info.CloseStatus.Value;
                info.CancelReconnection = r != (int)BWWebChannelShutdownReason.KickedBeforeTimeout && r != (int)BWWebChannelShutdownReason.LogicalClose;
                notifyClosed(r);
            });

            await _client.Start();
        }

        public override void cancel()
        {
            // Closed is signalled after the stop request and before the client is disposed.
            // Calling cancel before connect throws, because _client is still null.
            _client.StopOrFail(WebSocketCloseStatus.NormalClosure, "Close request");
            notifyClosed(CommTerminationType.Ok);
            _client.Dispose();       
        }

        public override bool useCmdCycles()
        {
            return false;
        }

        public override BWChannelType getType()
        {
            return BWChannelType.websocket;
        }

        public override BWCmdUnit getCurrentUnit()
        {
            return _currentUnit;
        }

        public override void pushRequest(BWCmdEntry ce)
        {            
        }

        public override bool hasPendingRequests()
        {
            return false;
        }
    }
}
