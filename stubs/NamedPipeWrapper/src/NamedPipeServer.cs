// Stand-in for NamedPipeWrapper: pipe server, one server stream per client, broadcasting to all connected clients.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;

namespace NamedPipeWrapper {
    public class NamedPipeServer<T> where T : class {
        public event Action<NamedPipeConnection<T, T>> ClientConnected;
        public event Action<NamedPipeConnection<T, T>> ClientDisconnected;
        public event Action<NamedPipeConnection<T, T>, T> ClientMessage;
        public event Action<Exception> Error;

        private readonly string pipeName;
        private readonly List<NamedPipeConnection<T, T>> connections = new List<NamedPipeConnection<T, T>>();
        private NamedPipeServerStream listening;
        private volatile bool running;
        private int nextId;

        // The ACL is not applied: Mono's pipes (Unix sockets) take none.
        public NamedPipeServer(string pipeName, PipeSecurity pipeSecurity) {
            this.pipeName = pipeName;
        }

        public void Start() {
            running = true;
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen() {
            while (running) {
                try {
                    listening = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    listening.WaitForConnection();
                    if (!running) break;
                    NamedPipeConnection<T, T> conn = new NamedPipeConnection<T, T>(++nextId, listening);
                    conn.ReceiveMessage += (c, m) => ClientMessage?.Invoke(c, m);
                    conn.Error += e => Error?.Invoke(e);
                    conn.Disconnected += c => {
                        lock (connections) connections.Remove(c);
                        ClientDisconnected?.Invoke(c);
                    };
                    lock (connections) connections.Add(conn);
                    ClientConnected?.Invoke(conn);
                    conn.Open();
                } catch (Exception e) {
                    if (!running) break;
                    Error?.Invoke(e);
                    Thread.Sleep(200);
                }
            }
        }

        public void PushMessage(T message) {
            lock (connections) connections.ForEach(c => c.PushMessage(message));
        }

        public void Stop() {
            running = false;
            try { // wake the listener blocked in WaitForConnection
                using (NamedPipeClientStream wake = new NamedPipeClientStream(".", pipeName)) wake.Connect(200);
            } catch (Exception) { }
            listening?.Dispose();
            NamedPipeConnection<T, T>[] all;
            lock (connections) all = connections.ToArray();
            foreach (NamedPipeConnection<T, T> c in all) c.Close();
        }
    }
}
