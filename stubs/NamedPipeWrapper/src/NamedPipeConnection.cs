// Stand-in for NamedPipeWrapper: one duplex pipe stream carrying BinaryFormatter-serialized messages in length-prefixed frames.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace NamedPipeWrapper {
    public class NamedPipeConnection<TRead, TWrite> where TRead : class where TWrite : class {
        public readonly int Id;
        private readonly PipeStream stream;
        private readonly BlockingCollection<TWrite> outbox = new BlockingCollection<TWrite>();
        private volatile bool closed;

        internal event Action<NamedPipeConnection<TRead, TWrite>> Disconnected;
        internal event Action<NamedPipeConnection<TRead, TWrite>, TRead> ReceiveMessage;
        internal event Action<Exception> Error;

        internal NamedPipeConnection(int id, PipeStream stream) {
            Id = id;
            this.stream = stream;
        }

        internal void Open() {
            new Thread(Read) { IsBackground = true }.Start();
            new Thread(Write) { IsBackground = true }.Start();
        }

        public void PushMessage(TWrite message) {
            try { outbox.Add(message); } catch (InvalidOperationException) { } // closed: dropped
        }

        internal void Close() {
            closed = true;
            outbox.CompleteAdding();
            stream.Dispose();
        }

        private void Read() {
            try {
                byte[] len = new byte[4];
                while (ReadFull(len)) {
                    byte[] data = new byte[BitConverter.ToInt32(len, 0)];
                    if (!ReadFull(data)) break;
                    ReceiveMessage?.Invoke(this, (TRead)new BinaryFormatter().Deserialize(new MemoryStream(data)));
                }
            } catch (Exception e) { if (!closed) Error?.Invoke(e); }
            if (!closed) Close();
            Disconnected?.Invoke(this);
        }

        private bool ReadFull(byte[] buf) {
            for (int n = 0, r; n < buf.Length; n += r)
                if ((r = stream.Read(buf, n, buf.Length - n)) <= 0) return false;
            return true;
        }

        private void Write() {
            try {
                foreach (TWrite message in outbox.GetConsumingEnumerable()) {
                    MemoryStream ms = new MemoryStream();
                    ms.Write(new byte[4], 0, 4);
                    new BinaryFormatter().Serialize(ms, message);
                    byte[] frame = ms.ToArray();
                    BitConverter.GetBytes(frame.Length - 4).CopyTo(frame, 0);
                    stream.Write(frame, 0, frame.Length);
                    stream.Flush();
                }
            } catch (Exception e) { if (!closed) Error?.Invoke(e); }
        }
    }
}
