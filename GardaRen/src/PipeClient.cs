/*
 * Wraps a typed named-pipe client that exchanges PipeMsg objects with a server. The constructor
 * wires the library's error and server-message events, logging both and forwarding each incoming
 * message to OnServerMsg subscribers. Start connects, emit sends, and Stop or Dispose stop the
 * client.
 */
using NamedPipeWrapper;
using System;

namespace GardaRen {
    public class PipeClient: IDisposable {
        private NamedPipeClient<PipeMsg> pipeClient;

        public delegate void pipeMsgDelegate(PipeMsg pm);
        public event pipeMsgDelegate OnServerMsg;

        public PipeClient(string pipeName) {
            this.pipeClient = new NamedPipeClient<PipeMsg>(pipeName);

            this.pipeClient.Error += delegate (Exception e) {
                Console.WriteLine(e);
            };

            this.pipeClient.ServerMessage += delegate (NamedPipeConnection<PipeMsg, PipeMsg> conn, PipeMsg pm) {
                Console.WriteLine(pm);
                if(OnServerMsg != null)
                    OnServerMsg(pm);
            };
        }

        public bool Start(int msTimeout) {
            try {
                DateTime startTime = DateTime.Now;

                this.pipeClient.Start();
                this.pipeClient.WaitForConnection(msTimeout);

                TimeSpan diff = DateTime.Now - startTime;

                // Connection success is judged only by elapsed time: for example, msTimeout 500
                // and a 520 ms wait gives false. Any exception thrown while starting also gives
                // false.
                return diff.TotalMilliseconds < msTimeout;
            } catch(Exception) {
                return false;
            }
        }

        public void emit(PipeMsg pm) {
            this.pipeClient.PushMessage(pm);
        }

        public void Stop() {
            this.pipeClient.Stop();
        }

        public void Dispose() {
            this.pipeClient.Stop();
        }
    }
}
