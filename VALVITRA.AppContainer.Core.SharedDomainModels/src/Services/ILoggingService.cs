using System;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Services
{
    /// <summary>
    /// Writes messages at error, warning, information, debug and verbose levels to the log file.
    /// </summary>
    public interface ILoggingService
    {
        string LogFilePath { get; set; }

        /// <summary>
        /// Logs error using exception type.
        /// </summary>
        /// <param name="exception">The exception object to log.</param>
        void LogError(Exception exception);

        /// <summary>
        /// Logs error as string. Useful for logging other language's errors.
        /// </summary>
        /// <param name="message">The string content value of the error.</param>
        void LogError(string message);


        /// <summary>
        /// Logs information messages.
        /// </summary>
        /// <param name="information">Information content string.</param>
        void LogInformation(string information);

        /// <summary>
        /// Logs warning messages.
        /// </summary>
        /// <param name="warning">Warning message string.</param>
        void LogWarning(string warning);

        /// <summary>
        /// Logs error using exception type with a custom message.
        /// </summary>
        /// <param name="exception">Exception containing error information.</param>
        /// <param name="message">Custom message to include along with the error.</param>
        void LogError(Exception exception, string message = null);

        /// <summary>
        /// Logs warning messages using an exception which may contain a warning.
        /// </summary>
        /// <param name="exception">The exception containing the warning.</param>
        /// <param name="warning">Custom warning message to include along with the exception.</param>
        void LogWarning(Exception exception, string warning = null);

        /// <summary>
        /// Logs an information message built from an exception and an optional custom text.
        /// </summary>
        void LogInformation(Exception exception, string info = null);

        /// <summary>
        /// Logs debug messages.
        /// </summary>
        /// <param name="debug">Debug information content string.</param>
        void LogDebug(string debug);


        /// <summary>
        /// Logs debug messages using an exception type.
        /// </summary>
        /// <param name="exception">Exception to include in debug logs.</param>
        /// <param name="debug">Custom debug information string.</param>
        void LogDebug(Exception exception, string debug = null);

        /// <summary>
        /// Logs verbose messages.
        /// </summary>
        /// <param name="verbose">Verbose information content string.</param>
        void LogVerbose(string verbose);

        /// <summary>
        /// Logs verbose messages using an exception type.
        /// </summary>
        /// <param name="exception">The excpetion information.</param>
        /// <param name="verbose">Custom verbose message to include in addition to the information within the exception.</param>
        void LogVerbose(Exception exception, string verbose = null);
    }
}
