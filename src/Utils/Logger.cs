/*
 * Provides a shared log4net logger that writes to a size-rolled file beside the executing
 * assembly; InitLogger configures it, and Log calls InitLogger on first use if nothing has yet.
 */
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using System;
using System.IO;
using System.Reflection;

namespace LanlaZa.DesignServiceApplication.Utils
{
    public static class Logger
    {
        private static volatile bool _initialized;
        private static readonly object InitLock = new object();
        /// <summary>
        /// Initialises lazily on first access, so logging works even if InitLogger was never
        /// called; threads that come first together initialise it once.
        /// </summary>
        public static ILog Log
        {
            get
            {
                if (!_initialized)
                    lock (InitLock)
                        if (!_initialized) InitLogger();
                return LogManager.GetLogger("DesignServiceLogger");
            }
        }

        public static void InitLogger(bool enableLogging = true)
        {
            // The flag is still set, so Log never configures an appender later and log4net stays
            // unconfigured.
            if (!enableLogging)
            {
                _initialized = true;
                return;
            }

            // Falls back to the current directory when the assembly location gives no directory;
            // the machine name in the file name keeps hosts that share a folder apart.
            var strLogfilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (string.IsNullOrEmpty(strLogfilePath)) strLogfilePath = Environment.CurrentDirectory;
            // Rolls at 1MB and keeps 10 backups, so at most 11 files; MinimalLock opens the file
            // only while writing, so other processes can append to it too.
            var fileAppender = new RollingFileAppender
            {
                File = Path.Combine(strLogfilePath, "DesignServiceLogger_" + Environment.MachineName + ".log"),
                Layout = new PatternLayout(@"[%-5level] [%date{dd-MM-yyyy HH:mm:ss}] %message%newline"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "1MB",
                MaxSizeRollBackups = 10,
                Threshold = Level.Info,
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock()
            };
            if (InternalProperties.GetInstance().LogLevelIsDebug)
                fileAppender.Threshold = Level.Debug;
            // Must come after all property changes, including the debug threshold, and before the
            // appender is handed to log4net.
            fileAppender.ActivateOptions();

            log4net.Config.BasicConfigurator.Configure(fileAppender);
            
            _initialized = true;
        }
    }
}
