/*
 * Wraps one NLog logger so that each message is written as a serialized record holding the
 * application version, assembly title, level name, comment and local time. InitLogger has to run
 * first. It loads the XML configuration and then points the named file target at a daily file
 * under dir/logs. Each Log method builds a LogEntry, or a LogEntryException when an exception is
 * given, and passes its serialized form to the matching NLog level. StopLogger flushes pending
 * output and shuts NLog down at exit.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using Shared.Extensions;
using RalriNia.Controller.Utilities;
using System;
using System.IO;
using System.Reflection;

namespace Shared.Services
{
    public static class LoggerService
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static readonly, so the version is read once when the class is first used and is then
        /// reused by every entry.
        /// </summary>
        private static readonly string Version = SettingsUtility.Version();
        /// <summary>
        /// Falls back to an empty string when the executing assembly has no title attribute.
        /// </summary>
        private static readonly string ApplicationName = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? "";

        public static void InitLogger(string config, string filetarget, string dir)
        {
            // CreateDirectory does nothing when the folder already exists, so repeated
            // initialization is harmless.
            Directory.CreateDirectory(dir);
            LogManager.Configuration = new XmlLoggingConfiguration(config);
            // If the configuration has no file target with this name, the file name from the XML
            // stays in force.
            var logTarget = LogManager.Configuration.FindTargetByName<FileTarget>(filetarget);
            if (logTarget != null)
            {
                // NLog expands the date layout at write time, so output rolls into a new file each
                // day, named by day, month and two-digit year.
                logTarget.FileName = System.IO.Path.Combine(dir, "logs", "${date:format=dd-MM-yy}.txt");
                // A target changed after loading needs this call so that existing loggers,
                // including the static one above, use the new file name.
                LogManager.ReconfigExistingLoggers();
            }
        }

        public static void LogInfo(string comment)
        {
            logger.Info(GetLogEntry("Info", comment).Serialize());
        }

        public static void LogWarning(Exception ex, string comment)
        {
            logger.Warn(GetLogEntryException("Warning", comment, ex).Serialize());
        }

        public static void LogWarning(string comment)
        {
            logger.Warn(GetLogEntry("Warning", comment).Serialize());
        }

        public static void LogError(Exception ex, string comment)
        {
            logger.Error(GetLogEntryException("Error", comment, ex).Serialize());
        }

        public static void LogError(Exception ex)
        {
            // The exception message becomes the comment, so it appears twice in the record: as
            // Comment and as Message.
            LogError(ex, ex.Message);
        }

        public static void LogError(string comment)
        {
            logger.Error(GetLogEntry("Error", comment).Serialize());
        }

        public static void LogFatal(Exception ex, string comment)
        {
            logger.Fatal(GetLogEntryException("Fatal", comment, ex).Serialize());
        }

        /// <summary>
        /// DateTime.Now is local time, not UTC, so entries from machines in different time zones
        /// are not directly comparable.
        /// </summary>
        private static LogEntry GetLogEntry(string logLevel, string comment)
        {
            return new LogEntry()
            {
                Version = Version,
                Application = ApplicationName,
                EventType = logLevel,
                Comment = comment,
                DateTime = DateTime.Now
            };
        }

        /// <summary>
        /// StackTrace is null for an exception that was created but never thrown.
        /// </summary>
        private static LogEntryException GetLogEntryException(string logLevel, string comment, Exception ex)
        {
            return new LogEntryException()
            {
                Version = Version,
                Application = ApplicationName,
                EventType = logLevel,
                Message = ex.Message,
                StackTrace = ex.StackTrace,
                Comment = comment,
                DateTime = DateTime.Now
            };
        }

        public static void StopLogger()
        {
            // Flush comes before Shutdown so buffered entries reach their targets.
            LogManager.Flush();
            LogManager.Shutdown();
        }

        public static void Reconfigurate()
        {
            // Reapplies the current LogManager.Configuration to existing loggers after that
            // configuration is changed in code.
            LogManager.ReconfigExistingLoggers();
        }

    }

    /// <summary>
    /// Base record that every log line carries; LogEntryException adds the exception's message and
    /// stack trace.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "-rename", ApplyToMembers = true)]
    class LogEntry
    {
        public string Version { get; set; }
        public string Application { get; set; }
        public string EventType { get; set; }
        public string Comment { get; set; }
        public DateTime DateTime { get; set; }
    }

    [Obfuscation(Exclude = false, Feature = "-rename", ApplyToMembers = true)]
    class LogEntryException : LogEntry
    {
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }
}
