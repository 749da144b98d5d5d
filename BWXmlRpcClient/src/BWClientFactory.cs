using System;
using System.Reflection;

namespace BWXmlRpcClient {
    public class BWClientFactory {
        public static IBWClient create(string uri, bool keepAlive, int timeout, string logfile) {
            Uri lUri = new Uri(uri);
            try {
                string className = string.Format("BWXmlRpc{0}Client", lUri.Scheme);
                Assembly clientLib = Assembly.Load(className);
                string fullClassName = string.Format("{0}.{1}", className, className);
                // An exception from loading or constructing falls back to BWClient; an invalid uri
                // throws before this.
                return (IBWClient)clientLib.CreateInstance(fullClassName, true, BindingFlags.CreateInstance, null, new object[] { uri, keepAlive, timeout, logfile }, null, null);
            } catch (Exception) {
                // fall back to the built-in client
            }
            return new BWClient(uri, keepAlive, timeout, logfile);
        }
    }
}
