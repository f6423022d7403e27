// Stand-in for the maker's Lleap.Common libraries (logger and registry access) and UnifiedTools,
// which no registry serves: only the members the program calls.
using System;
using System.Collections.Specialized;
using System.IO;
using Lleap.Common.Logger.Enums;
using Lleap.Common.Logger.Models;
using Microsoft.Win32;

namespace Lleap.Common.Logger.Enums
{
    public enum LoggingLevel
    {
        Debug,
        Information,
        Warning,
        Error,
    }
}

namespace Lleap.Common.Logger.Models
{
    public class Configuration
    {
        /// <summary>
        /// The log file is named by the appSettings key "LoggingFilePath", else it lies in the
        /// temp folder.
        /// </summary>
        public Configuration(NameValueCollection appSettings)
        {
            CompleteLoggingFilePath = appSettings?["LoggingFilePath"] ?? Path.Combine(Path.GetTempPath(), "WifiNetworkSelector.log");
        }

        public string CompleteLoggingFilePath { get; private set; }
    }
}

namespace Lleap.Common.Logger
{
    public interface ILogger
    {
        Configuration Config { get; }
        void Debug(string format, params object[] args);
        void Debug(string message, Exception ex);
        void Info(string format, params object[] args);
        void Info(string message, Exception ex);
        void Warn(string format, params object[] args);
        void Warn(string message, Exception ex);
        void Error(string format, params object[] args);
        void Error(string message, Exception ex);
    }

    public static class LoggerFactory
    {
        public static ILogger Logger(Configuration configuration)
        {
            return new FileLogger(configuration);
        }

        /// <summary>
        /// Appends one line per call: time, level, text and exception.
        /// </summary>
        private class FileLogger : ILogger
        {
            private readonly object fileLock = new object();

            public FileLogger(Configuration config)
            {
                Config = config;
            }

            public Configuration Config { get; private set; }

            public void Debug(string format, params object[] args) { Write(LoggingLevel.Debug, Format(format, args), null); }
            public void Debug(string message, Exception ex) { Write(LoggingLevel.Debug, message, ex); }
            public void Info(string format, params object[] args) { Write(LoggingLevel.Information, Format(format, args), null); }
            public void Info(string message, Exception ex) { Write(LoggingLevel.Information, message, ex); }
            public void Warn(string format, params object[] args) { Write(LoggingLevel.Warning, Format(format, args), null); }
            public void Warn(string message, Exception ex) { Write(LoggingLevel.Warning, message, ex); }
            public void Error(string format, params object[] args) { Write(LoggingLevel.Error, Format(format, args), null); }
            public void Error(string message, Exception ex) { Write(LoggingLevel.Error, message, ex); }

            private static string Format(string format, object[] args)
            {
                return args == null || args.Length == 0 ? format : string.Format(format, args);
            }

            private void Write(LoggingLevel level, string text, Exception ex)
            {
                var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + level + "\t" + text + (ex == null ? "" : "\t" + ex) + Environment.NewLine;
                lock (fileLock)
                {
                    File.AppendAllText(Config.CompleteLoggingFilePath, line);
                }
            }
        }
    }
}

namespace Lleap.Common.Abstractions
{
    public static class RegistryAccessor
    {
        public static RegistryKey LocalMachine
        {
            get { return Registry.LocalMachine; }
        }
    }
}

namespace UnifiedTools
{
    public class InstallationManager
    {
        public static InstallationManager Instance { get; } = new InstallationManager();

        public enum InstallationEnum
        {
            PrivateNetwork,
        }

        public class Installation
        {
            public bool Installed { get; set; }
            public string InstallPath { get; set; }
        }

        /// <summary>
        /// Reads InstallPath from HKLM\Software\Zalrevel Medical\NAME; installed when that folder
        /// exists.
        /// </summary>
        public Installation GetInstallation(InstallationEnum installation)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"Software\Zalrevel Medical\" + installation))
            {
                var path = key?.GetValue("InstallPath") as string;
                return new Installation { InstallPath = path, Installed = path != null && Directory.Exists(path) };
            }
        }
    }
}
