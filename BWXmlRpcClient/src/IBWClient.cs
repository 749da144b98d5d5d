/*
 * Declares the bws.* calls of the application server as one interface, so a caller works the same
 * whatever the transport behind it. An implementation is disposable and raises events for RPC
 * errors, pushed XML comet data and log messages. Most calls name a session by an int sid and a
 * process by an int process handle.
 */
using System;
using System.Net;

namespace BWXmlRpcClient {
    /// <summary>
    /// The bws.* calls of the application server, whatever the transport.
    /// </summary>
    public interface IBWClient : IDisposable {
        event RpcErrorDelegate OnRpcError;
        event RpcXmlCometDataDelegate OnRpcXmlCometData;
        event RpcLogDataDelegate OnRpcLogData;

        ServerState getServerState();
        int reconnect(int sid, string securityToken);
        int login(string user, string passwd, int lang, string token,
                  string clientSpec, string shellProcID, string clientID, string foreignKey);
        int trustedLogin(string securityToken, int lang, string clientSpec, string shellProcID,
                         string clientID, string foreignKey);
        int logout(int sid, bool force);
        object execCmd(Guid g, int timeout, int sid, string cmd, params object[] args);
        object execStateCmd(Guid g, int timeout, int sid, string stateID, string cmd, params object[] args);
        /// <summary>
        /// Each CmdStruct carries one method name and its args, so several commands go to the
        /// server in a single call.
        /// </summary>
        object execCmdBundle(Guid g, int timeout, int sid, params CmdStruct[] cmds);
        object execStateCmdBundle(Guid g, int timeout, int sid, string stateID, params CmdStruct[] cmds);
        ClassList getAvailableProcesses(int sid, string searchPattern);
        InstanceList getRunningProcesses(int sid);
        ClassInfo getProcessClassInfo(int sid, string prcID);
        InstanceInfo getProcessInstanceInfo(int sid, int prcHndl);
        int startProcess(int sid, string processName);
        /// <summary>
        /// MainForm's sendProcessFile counts a result of zero or more as accepted and a negative
        /// one as refused.
        /// </summary>
        int setProcessData(int sid, int prcHndl, byte[] data, int dataFormat);
        DataStruct getProcessData(int sid, int prcHndl, int dataFormat, string subtype, string id);
        int killProcess(int sid, int prcHndl, bool force);
        int shutdown();
        ResourceStruct getResource(int sid, string relUrl);
        /// <summary>
        /// As MainForm calls it for a 614400-byte file: one filHndl for all chunks, chunks at
        /// offsets 0, 262144 and 524288 with bytesRead 262144, 262144 and 90112, totalLength
        /// "614400" as text, and ready true only on the last.
        /// </summary>
        int sendFileChunk(int sid, int prcHndl, string filHndl, string path, int offset, int bytesRead,
                          string totalLength, bool ready, byte[] data);
        int checkVersion(string versNr, string clientID);
        object getDOM(int sid, int prcHndl, string path);
        object callPrcMethod(int sid, int prcHndl, string methodName, params object[] args);
        bool isCloseable(int sid);
        void setTimeout(int timeout);
        T getProperty<T>(string key, T def);
        void setProperty(string key, object val);
        void setSessionCookie(Cookie c);
    }
}
