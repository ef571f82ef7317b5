/*
 * Implements the logging repository on top of NLog, writing every message to a single file target.
 * The logger is built lazily on the first logging call: it creates an NLog configuration, installs
 * it process-wide through LogManager.Configuration and caches the logger. Assigning LogFilePath
 * clears the cache, so the next call rebuilds the configuration for the new path. Each public
 * method forwards to the NLog call for its level.
 */
using System;
using System.IO;
using NLog;
using NLog.Targets;
using VALVITRA.AppContainer.Core.SharedDomainModels.Repositories;

namespace VALVITRA.AppContainer.Infrastructure.ExternalServices.Logging.nLog
{
    public class NLogRepository : ILoggingRepository
    {
        #region Fields

        private Logger _logger;
        private string _logFilePath;

        #endregion

        #region Properties

        public string LogFilePath
        {
            get => _logFilePath;
            set
            {
                _logFilePath = value;
                // Dropping the cached logger makes the next _Logger access rebuild the file
                // target, so a path change takes effect on the next message.
                _logger = null;
            }
        }
        #endregion

        #region Functions

        private Logger _Logger
        {
            get
            {
                if (_logger == null)
                {
                    var currentDir = Directory.GetCurrentDirectory();

                    // The default file sits in a logs folder under the working directory and is
                    // stamped with the time the logger is built, so each rebuild starts a new
                    // file.
                    var finalLogFilePath = string.Format("{0}\\logs\\log_{1:MM.dd.yyyy HH.mm.ss}.txt", currentDir, DateTime.Now);

                    var config = new NLog.Config.LoggingConfiguration();

                    // Archives roll daily, and at most 20 archived files are kept.
                    var logfile = new NLog.Targets.FileTarget("logfile")
                    {
                        FileName = string.IsNullOrWhiteSpace(LogFilePath) ? finalLogFilePath : LogFilePath,
                        Layout = "${longdate} | ${pad:padding=5:inner=${level}} | ${message} | ${callsite}:${callsite-linenumber} ${exception:format=toString}",
                        MaxArchiveFiles = 20,
                        ArchiveEvery = FileArchivePeriod.Day
                    };


                    config.AddRule(LogLevel.Debug, LogLevel.Fatal, logfile);

                    // This replaces the global NLog configuration, so it affects every NLog logger
                    // in the process, not just this one.
                    LogManager.Configuration = config;

                    _logger = LogManager.GetCurrentClassLogger();
                }

                return _logger;
            }
        }

        #region ILoggingRepository Members

        public void LogError(Exception exception)
        {
            _Logger.Error(exception);
        }

        /// <summary>
        /// A one-argument call binds to the overload above, because C# prefers the candidate that
        /// needs no omitted optional arguments.
        /// </summary>
        public void LogError(Exception exception, string message = null)
        {
            // A null message is passed on as an empty string.
            _Logger.Error(exception, message ?? string.Empty);
        }

        public void LogError(string message)
        {
            _Logger.Error(message);
        }

        public void LogWarning(string warning)
        {
            _Logger.Warn(warning);
        }

        public void LogWarning(Exception exception, string warning = null)
        {
            _Logger.Warn(exception, warning ?? string.Empty);
        }

        public void LogInformation(string information)
        {
            _Logger.Info(information);
        }

        public void LogInformation(Exception exception, string info = null)
        {
            _Logger.Info(exception, info ?? string.Empty);
        }

        public void LogDebug(string debug)
        {
            _Logger.Debug(debug);
        }

        public void LogDebug(Exception exception, string debug = null)
        {
            _Logger.Debug(exception, debug ?? string.Empty);
        }

        public void LogVerbose(string verbose)
        {
            _Logger.Trace(verbose);
        }

        public void LogVerbose(Exception exception, string verbose = null)
        {
            _Logger.Trace(exception, verbose ?? string.Empty);
        }

        #endregion
    }

    #endregion
}
