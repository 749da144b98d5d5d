/*
 * Hosts a typed named-pipe server for PipeMsg objects behind an access list that is built before
 * the server is created. The constructor wires the library's connect, disconnect, message and
 * error events. Each new client is greeted with a ClientConnected message, and client messages are
 * logged and then forwarded to OnClientMsg subscribers. emit pushes a message through the server,
 * and Stop and Dispose both stop it.
 */
using System;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using NamedPipeWrapper;
namespace GardaRen {
    
public class PipeServer: IDisposable {
    private NamedPipeServer<PipeMsg> pipeServer;

    public delegate void pipeMsgDelegate(PipeMsg pm);
    public event pipeMsgDelegate OnClientMsg;

    public PipeServer(string pipeName) {
        PipeSecurity pipeSa = new PipeSecurity();

        // Local built-in users may read, write and create new pipe instances, but they do not get
        // full control.
        pipeSa.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance, AccessControlType.Allow));

        // Allow the creator owner and the local system full access to the pipe.
        pipeSa.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.CreatorOwnerSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));
        pipeSa.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, AccessControlType.Allow));

        this.pipeServer = new NamedPipeServer<PipeMsg>(pipeName, pipeSa);

        this.pipeServer.ClientConnected += delegate (NamedPipeConnection<PipeMsg, PipeMsg> conn) {
            Console.WriteLine("Client {0} is now connected!", conn.Id);
            // The greeting uses the 100-range code reserved for server-client traffic.
            conn.PushMessage(new PipeMsg(PipeMsg.Code.ClientConnected));
        };

        this.pipeServer.ClientDisconnected += delegate (NamedPipeConnection<PipeMsg, PipeMsg> conn) {
            Console.WriteLine("Client {0} is now disconnected!", conn.Id);
        };

        this.pipeServer.ClientMessage += delegate (NamedPipeConnection<PipeMsg, PipeMsg> conn, PipeMsg pm) {
            Console.WriteLine("Client {0} says: {1}", conn.Id, pm);
            if(OnClientMsg != null)
                OnClientMsg(pm);
        };

        this.pipeServer.Error += delegate (Exception e) {
            Console.WriteLine(e);
        };
    }

    public void Start() {
        this.pipeServer.Start();
    }

    public void emit(PipeMsg pm) {
        this.pipeServer.PushMessage(pm);
    }

    public void Stop() {
        this.pipeServer.Stop();
    }

    public void Dispose() {
        this.pipeServer.Stop();
    }
}
}
