/*
 * Holds process-wide settings as static members: the file name parts used to build temporary
 * result and data-source paths, the temp and log directories, and a single log4net logger. Setting
 * LogDir configures logging once, and afterwards Log and LogError write to a rolling file. LogDir
 * must be set before either of them is called, because _logger is assigned only in
 * ConfigureLog4Net.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using log4net.Config;
using System.IO;
using Microsoft.Win32;
using System.Reflection;


namespace NordeLor
{
    public class Office
    {
        public static String _strConfigFileName = "NordeLor.config";
        public static string _strSelResultPrefix = "SelResult";
        public static string _strSelResultSuffix = ".xml";
        public static String _strTextDSPrefix = "DataSource";
        public static String _strTextDSSuffix = ".csv";

        private static ILog _logger = null;
        private static String _logDir = null;
        private static string _tempDir = null;

        public static String LogDir
        {
            get
            {
                return _logDir;
            }
            set
            {
                _logDir = value;
                // Only the first assignment affects the log file, because ConfigureLog4Net does
                // nothing once _logger exists.
                Office.ConfigureLog4Net(Office.LogPath);
            }
        }

        public static String TempDir
        {
            get
            {
                return _tempDir;
            }
            set
            {
                _tempDir = value;
            }
        }

        public static String LogPath
        {
            get
            {
                // Example: LogDir "C:/logs" gives "C:\logs\NordeLor.log" on Windows. A null LogDir
                // gives "\NordeLor.log".
                return (LogDir + "/NordeLor.log").Replace('/', System.IO.Path.DirectorySeparatorChar); 
            }
        }


        public static void ConfigureLog4Net(String logPath)
        {
            if (_logger == null)
            {
                RollingFileAppender roller = new RollingFileAppender();
                roller.Layout = new PatternLayout("%date [%thread] %5level %logger - %message%newline");
                roller.File = Office.LogPath;
                // Keeps at most 10 rolled files of up to 50 MB each, appends to an existing log
                // instead of replacing it, and writes Debug level and above.
                roller.MaxSizeRollBackups = 10;
                roller.MaximumFileSize = "50MB";
                roller.AppendToFile = true;
                roller.Threshold = Level.Debug;
                roller.ActivateOptions();
                // Attaches the appender to the root logger, so output from other log4net loggers
                // in the process goes to this file as well.
                BasicConfigurator.Configure(roller);
                // The logger is named after the full name of this class.
                _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
            }
        }

        /// <summary>
        /// Always returns true; the result carries no status.
        /// </summary>
        public static bool Log(String contents)
        {
            _logger.Info(contents);
            return true;
        }

        public static bool LogError(String contents, System.Exception e)
        {
            _logger.Error(contents, e);
            return true;
        }
    }
}
