// Stand-in for NamedPipeWrapper: pipe client that connects in the background and exchanges messages with the server.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace NamedPipeWrapper {
    public class NamedPipeClient<T> where T : class {
        public event Action<NamedPipeConnection<T, T>, T> ServerMessage;
        public event Action<Exception> Error;

        private readonly string pipeName;
        private readonly ManualResetEvent connected = new ManualResetEvent(false);
        private NamedPipeConnection<T, T> connection;
        private volatile bool running;

        public NamedPipeClient(string pipeName) {
            this.pipeName = pipeName;
        }

        public void Start() {
            running = true;
            new Thread(Connect) { IsBackground = true }.Start();
        }

        private void Connect() {
            NamedPipeClientStream stream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            while (running && !stream.IsConnected) {
                try { stream.Connect(100); } catch (TimeoutException) { } catch (IOException) { Thread.Sleep(100); }
            }
            if (!running) { stream.Dispose(); return; }
            NamedPipeConnection<T, T> conn = new NamedPipeConnection<T, T>(0, stream);
            conn.ReceiveMessage += (c, m) => ServerMessage?.Invoke(c, m);
            conn.Error += e => Error?.Invoke(e);
            connection = conn;
            conn.Open();
            connected.Set();
        }

        public void WaitForConnection(int timeoutMs) {
            if (!connected.WaitOne(timeoutMs))
                throw new TimeoutException("No pipe server '" + pipeName + "' within " + timeoutMs + " ms");
        }

        public void PushMessage(T message) {
            if (connection == null) Error?.Invoke(new IOException("Pipe '" + pipeName + "' is not connected"));
            else connection.PushMessage(message);
        }

        public void Stop() {
            running = false;
            connection?.Close();
        }
    }
}
