/*
 * Wraps one shared logger, built once from the application's appSettings, behind static Info,
 * Warning and Error methods. Each method has a plain, a formatted and an exception form. Every
 * call goes through one of two private dispatchers, which map the level onto the logger's matching
 * method. A logger failure is caught and written to the console instead, so logging does not throw
 * to the caller. Every Error overload also raises the static IsError flag, which stays set until
 * someone assigns false.
 */
namespace Zalrevel.Startup
{
    using Lleap.Common.Logger;
    using Lleap.Common.Logger.Enums;
    using System;
    using Configuration = Lleap.Common.Logger.Models.Configuration;

    public static class Log
    {
        /// <summary>
        /// Created during static initialization, on the first use of any Log member, so the
        /// appSettings must be readable by then; every later call reuses this one instance.
        /// </summary>
        private static ILogger _logger = global::Lleap.Common.Logger.LoggerFactory.Logger(GetLoggerConfiguration());

        /// <summary>
        /// Sticky error flag: every Error overload sets it, and nothing inside this class clears
        /// it.
        /// </summary>
        private static bool isError = false;

        /// <summary>
        /// Callers can check whether any error was logged since start, and reset the flag by
        /// assigning false.
        /// </summary>
        public static bool IsError
        {
            get
            {
                return isError;
            }
            set
            {
                isError = value;
            }
        }

        public static string FilePath
        {
            get
            {
                // We want IT Techs to know where the log file is while the app is still running. Hence the full path instead of simply the folder.
                return _logger.Config.CompleteLoggingFilePath;
            }
        }

        public static void Info(string format)
        {
            SendToLogger(format, new object[] { }, LoggingLevel.Information);
        }

        public static void Info(string format, params object[] args)
        {
            SendToLogger(format, args, LoggingLevel.Information);
        }

        public static void Info(Exception ex, string message)
        {
            SendExceptionToLogger(message, ex, LoggingLevel.Information);
        }

        public static void Warning(string format)
        {
            SendToLogger(format, new object[] { }, LoggingLevel.Warning);
        }

        public static void Warning(string format, params object[] args)
        {
            SendToLogger(format, args, LoggingLevel.Warning);
        }

        public static void Warning(Exception ex, string message)
        {
            SendExceptionToLogger(message, ex, LoggingLevel.Warning);
        }

        public static void Error(string format)
        {
            SendToLogger(format, new object[] { }, LoggingLevel.Error);
            // Set after the write attempt, so the flag rises even when the logger itself failed
            // and the message reached only the console.
            IsError = true;
        }

        public static void Error(string format, params object[] args)
        {
            SendToLogger(format, args, LoggingLevel.Error);
            IsError = true;
        }

        public static void Error(Exception ex, string message)
        {
            SendExceptionToLogger(message, ex, LoggingLevel.Error);
            IsError = true;
        }

        /// <summary>
        /// Chooses the logger method by level; a level outside the four handled cases matches no
        /// case and is dropped without any output.
        /// </summary>
        private static void SendToLogger(string format, object[] args, LoggingLevel level)
        {
            try
            {
                switch (level)
                {
                    case LoggingLevel.Debug:
                        _logger.Debug(format, args);
                        break;

                    case LoggingLevel.Warning:
                        _logger.Warn(format, args);
                        break;

                    case LoggingLevel.Information:
                        _logger.Info(format, args);
                        break;

                    case LoggingLevel.Error:
                        _logger.Error(format, args);
                        break;
                }
            }
            catch (Exception error)
            {
                // Catching every exception keeps a broken logger from crashing the caller; this
                // console line is then the only trace of the lost message.
                Console.WriteLine(string.Format("Failed to write to log. Original Message: {0}, Args: {1}. Logger Error: {2}", format, args, error.Message));
            }
        }

        /// <summary>
        /// Same dispatch as SendToLogger, but passes the exception object alongside the message
        /// instead of format arguments.
        /// </summary>
        private static void SendExceptionToLogger(string message, Exception exception, LoggingLevel level)
        {
            try
            {
                switch (level)
                {
                    case LoggingLevel.Debug:
                        _logger.Debug(message, exception);
                        break;

                    case LoggingLevel.Warning:
                        _logger.Warn(message, exception);
                        break;

                    case LoggingLevel.Information:
                        _logger.Info(message, exception);
                        break;

                    case LoggingLevel.Error:
                        _logger.Error(message, exception);
                        break;
                }
            }
            catch (Exception error)
            {
                Console.WriteLine("Failed to write to log. Original Message: " + message + ". Logger Error: " + error.Message);
            }
        }

        /// <summary>
        /// Hands the application's whole appSettings collection to the logger configuration; only
        /// the _logger field initializer calls it.
        /// </summary>
        private static Configuration GetLoggerConfiguration()
        {
            return new Configuration(System.Configuration.ConfigurationManager.AppSettings);
        }
    }
}
