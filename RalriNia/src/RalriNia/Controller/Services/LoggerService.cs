/*
 * Writes each log entry through one NLog logger as a JSON object with the version, the assembly
 * title, a level label and the comment. When an exception is given, the object also holds its
 * message and stack trace. The version and title are read once, when the class is first used.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using LogManager = NLog.LogManager;
using System;
using System.Reflection;
using RalriNia.Controller.Utilities;

namespace RalriNia.Controller.Services
{
    public static class LoggerService
    {
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
        private static readonly string Version = SettingsUtility.Version();
        /// <summary>
        /// The title falls back to empty when the assembly has no AssemblyTitle attribute.
        /// </summary>
        private static readonly string ApplicationName = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? "";
        public static void LogInfo(string comment)
        {
            var infoModel = new { Version, ApplicationName, Level = "Info", Comment = comment };

            logger.Info(JsonConvert.SerializeObject(infoModel));
        }

        public static void LogWarning(Exception ex, string comment)
        {
            var warningModel = new { Version, ApplicationName, Level = "Warning", Message = ex.Message, StackTrace = ex.StackTrace, Comment = comment };

            logger.Warn(JsonConvert.SerializeObject(warningModel));
        }

        public static void LogError(Exception ex, string comment)
        {
            // Of the overloads taking an exception, only this one accepts null and writes null
            // message and stack trace fields.
            var warningModel = new { Version, ApplicationName, Level = "Error", Message = ex?.Message, StackTrace = ex?.StackTrace, Comment = comment };

            logger.Error(JsonConvert.SerializeObject(warningModel));
           
        }

        public static void LogError(string comment)
        {
            var infoModel = new { Version, ApplicationName, Level = "Error", Comment = comment };

            logger.Error(JsonConvert.SerializeObject(infoModel));
        }

        public static void LogFatal(Exception ex, string comment)
        {
            var warningModel = new { Version, ApplicationName, Level = "Fatal", Message = ex.Message, StackTrace = ex.StackTrace, Comment = comment };

            logger.Fatal(JsonConvert.SerializeObject(warningModel));
        }
    }
}
