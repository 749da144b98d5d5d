using System;
using System.Collections.Generic;

namespace GardaRen {
    [Serializable]
    public class PipeMsg{
        public PipeMsg.Code opCode;
        public string message;
        public Dictionary<string, string> args;

        public PipeMsg.Code OpCode => opCode;
        public String Message => message;
        public Dictionary<string, string> Args => args;

        public enum AppServerState {
            Failed,
            Running,
            Unknown
        }
        
        public enum AppServiceState {
            Running,
            Started,
            Initial,
            Corrupted,
            Failed,
            Unknown
        }

        /// <summary>
        /// Enums for communicating the command/requests with pipe server and client.
        /// 100 s are used for communication between the server and clients
        /// 200 s are used for communication between app and service
        /// </summary>
        public enum Code {
            //100 range are used for server client communication
            ClientConnected = 100,

            //200 range are used for application and service
            StartAppServer = 200,
            StopAppServer = 201,
            StartUpdate = 202,
            AppServerState = 203,
            AppServiceState = 204,
            AppServerResponsive = 205
        }

        /// <summary>
        /// Leaves args and message null and opCode at 0, which is no named Code value.
        /// </summary>
        public PipeMsg() { }
        /// <summary>
        /// Passing null as the params array is what the null check below handles.
        /// </summary>
        public PipeMsg(Code oc, String msg = "") : this(oc, msg, null) { }
        public PipeMsg(Code oc, params KeyValuePair<string, string>[] args) : this(oc, "", args) { }
        public PipeMsg(Code oc, String msg, params KeyValuePair<string, string>[] args) {
            opCode = oc;
            message = msg; 
            // Every constructor except the parameterless one leaves args non-null, even when no
            // pairs are given.
            this.args = new Dictionary<string, string>();
            if (args != null) {
                // Later pairs overwrite earlier ones with the same key instead of throwing.
                foreach (KeyValuePair<string, string> pair in args)
                    this.args[pair.Key] = pair.Value;
            }
        }
    }
}
