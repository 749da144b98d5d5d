using System.ServiceProcess;
using System.Security.Principal;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;

using Microsoft.Win32;

using BWXmlEx;

namespace GarneZo {
    public class ZalmeNia {
        public ZalmeNia() {
        }

        #region Class Constants
        /// <summary>
        /// Name of service under which it'll be registered in the CSA.
        /// </summary>
        public static string SYS_SERVICE_NAME = "BUpdSvc";
        /// <summary>
        /// Display name of service under which it'll be displayed in the CSA.
        /// </summary>
        public static string SYS_SERVICE_DISPLAY_NAME = "B-Updater";

        /// <summary>
        /// Constants for Channels and URI
        /// </summary>
        public static string IPC_SERVICE_PROTOCOL = "ipc://";
        public static string IPC_CHANNEL_NAME = "bwupd";
        public static string IPC_SERVICE_NAME = "bwupd";

        #endregion
    }
}
