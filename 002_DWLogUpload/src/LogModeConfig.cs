/*
 * Builds one process-wide log4net setup on first use and hands out its logger. The first
 * GetInstance call fixes the appender threshold; the arguments of later calls are ignored. The
 * root level is All, so only the appender's threshold filters records.
 */
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace DWLogUpload
{
    /// <summary>
    /// Sets up the program's own log once: a rolling file DWLogUpload.log in the temp folder.
    /// Debug logging (Logmode bit 0) writes every record, upload logging (bit 1) the Info
    /// records of the upload, and otherwise only errors are written.
    /// </summary>
    class LogModeConfig
    {
        private static readonly object locker = new object();
        private static LogModeConfig instance;

        public readonly ILog m_log;

        private LogModeConfig(bool isFileDebug, bool isUpload)
        {
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LogModeConfig).Assembly);
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %message%newline%exception");
            layout.ActivateOptions();
            RollingFileAppender appender = new RollingFileAppender
            {
                File = Path.Combine(Path.GetTempPath(), "DWLogUpload.log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 3,
                MaximumFileSize = "1MB",
                Layout = layout,
                Threshold = isFileDebug ? Level.All : (isUpload ? Level.Info : Level.Error),
            };
            appender.ActivateOptions();
            // Each construction adds another appender to the root, so building twice would write
            // every record twice; the singleton prevents that.
            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.Level = Level.All;
            hierarchy.Configured = true;
            m_log = LogManager.GetLogger(typeof(LogModeConfig).Assembly, "DWLogUpload");
        }

        /// <summary>
        /// If this is the first call, the setup logs every level, since it passes isFileDebug as
        /// true.
        /// </summary>
        public static LogModeConfig GetInstance()
        {
            return GetInstance(true, false);
        }

        public static LogModeConfig GetInstance(bool isFileDebug, bool isUpload)
        {
            // The lock keeps two first calls on different threads from each adding an appender.
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new LogModeConfig(isFileDebug, isUpload);
                }
                return instance;
            }
        }
    }
}
