/*
 * Forwards every log call, at debug, verbose, information, warning and error level, to the logging
 * repository, which also holds the log file path that callers read and set here.
 */
using System;
using VALVITRA.AppContainer.Core.SharedDomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Services;

namespace VALVITRA.AppContainer.Core.DomainServices
{
	public class LoggingService : ILoggingService
	{
		private readonly ILoggingRepository _loggingRepository;

		public string LogFilePath
		{
			// Only this property checks for a missing repository, giving null on read and ignoring
			// writes; the log methods call the repository directly.
			get => _loggingRepository?.LogFilePath;
			set { if (_loggingRepository != null) { _loggingRepository.LogFilePath = value; } }
		}

		public LoggingService(ILoggingRepository loggingRepository)
		{
			_loggingRepository = loggingRepository;
		}

		public void LogDebug(string debug)
		{
			_loggingRepository.LogDebug(debug);
		}

		public void LogDebug(Exception exception, string debug = null)
		{
			_loggingRepository.LogDebug(exception, debug);
		}

		public void LogError(Exception exception)
		{
			_loggingRepository.LogError(exception);
		}
		
		public void LogError(string message)
		{
			_loggingRepository.LogError(message);
		}

		/// <summary>
		/// A call such as LogError(ex) binds to the single-parameter overload above, because C#
		/// prefers a candidate that needs no default arguments; this one is chosen only when a
		/// message is passed.
		/// </summary>
		public void LogError(Exception exception, string message = null)
		{
			_loggingRepository.LogError(exception, message);
		}

		public void LogInformation(string information)
		{
			_loggingRepository.LogInformation(information);
		}

		public void LogInformation(Exception exception, string info = null)
		{
			_loggingRepository.LogInformation(exception, info);
		}

		public void LogVerbose(string verbose)
		{
			_loggingRepository.LogVerbose(verbose);
		}

		public void LogVerbose(Exception exception, string verbose = null)
		{
			_loggingRepository.LogVerbose(exception, verbose);
		}

		public void LogWarning(string warning)
		{
			_loggingRepository.LogWarning(warning);
		}

		public void LogWarning(Exception exception, string warning = null)
		{
			_loggingRepository.LogWarning(exception, warning);
		}
	}
}
