/*
 * Logging contract over five levels, each taking a message, an exception or both, plus a settable
 * log file path.
 */
using System;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Repositories
{
    public interface ILoggingRepository
    {
        string LogFilePath { get; set; }

        void LogError(Exception exception);

        void LogError(string message);

        void LogInformation(string information);

        void LogWarning(string warning);

        /// <summary>
        /// Called with only an exception, C# picks LogError(Exception) over this overload, which
        /// would need its default filled.
        /// </summary>
        void LogError(Exception exception, string message = null);

        void LogWarning(Exception exception, string warning = null);

        void LogInformation(Exception exception, string info = null);

        void LogDebug(string debug);

        void LogDebug(Exception exception, string debug = null);

        void LogVerbose(string verbose);

        void LogVerbose(Exception exception, string verbose = null);
    }
}
