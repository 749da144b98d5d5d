/*
 * Fixes the archive locations: the runtime resource directory as the primary one, created in the
 * static constructor if missing, and the client binary directory reported by the IO service proxy
 * as the alternate.
 */
using System;
using System.IO;

namespace AlnoLio
{
    public class BWXmlCryptedUserConfig : BWXmlCryptedConfig
    {
        private static String USER_DIR;
        private static String CLIENT_BIN_PATH;

        static BWXmlCryptedUserConfig()
        { 
            CLIENT_BIN_PATH = BWIOServiceProxy.Default.getClientBinDir();
            USER_DIR = BWRuntime.ResourceDir;
            if (!Directory.Exists(USER_DIR))
                Directory.CreateDirectory(USER_DIR);
        }

        public BWXmlCryptedUserConfig(string name)
            : base(USER_DIR, name, CLIENT_BIN_PATH)
        { }
    }//eoc
}
