/*
 * Appends timestamped lines to a file named after the given name in the given directory.
 */
using System;
using System.IO;

namespace GarneZo {
    public class UpdateLogger {

        private string _dir;
        private string _name;

        public string Dir {
            get {
                return _dir;
            }
        }

        public UpdateLogger(string dir, string name) {
            _dir = dir;
            _name = name;
        }

        public void Log(string msg) {
            try {
                // Any failure to write is swallowed, so logging never throws to the caller.
                File.AppendAllText((_dir + @"/" + _name + ".log").Replace('/', System.IO.Path.DirectorySeparatorChar), DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ff") + " " + msg + "\r\n");
            } catch (Exception e) {
            }
        }
    }
}
