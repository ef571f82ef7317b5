using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Common.Enums;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Account;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.DomainModels.Services;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;
using VALVITRA.AppContainer.Core.SharedDomainModels.Services;

namespace VALVITRA.AppContainer.Core.DomainServices
{
	public class RegistrationService : IRegistrationService
	{
		private readonly IAnalyticsService _aiService;
		private readonly ILoggingService _logger;
		private readonly IRegistrationRepository _registrationRepository;
		private readonly IFolderUtilitiesService _folderUtilitiesService;

		public RegistrationService(IAnalyticsService aiService, IRegistrationRepository registrationRepository, ILoggingService logger, IFolderUtilitiesService folderUtilitiesService)
		{
			_aiService = aiService;
			_logger = logger;
			_registrationRepository = registrationRepository;
			_folderUtilitiesService = folderUtilitiesService;
		}

		public Task<List<Firm>> GetFirms()
		{
			return ExecuteAndTrack(async () => { return await _registrationRepository.GetFirms(); });
		}

		public Task<List<Role>> GetRoles()
		{
			return ExecuteAndTrack(async () => { return await _registrationRepository.GetRoles(); });
		}


		public Task<SalesRep> GetSalesRep(SalesRepInfo request)
		{
			return ExecuteAndTrack(async () => { return await _registrationRepository.GetSalesRep(request); });
		}

		public Task<RegistrationData> RegisterOrLogIn(RegistrationInfo request)
		{
			return ExecuteAndTrack(async () => { return await _registrationRepository.RegisterOrLogIn(request); });
		}

		/// <summary>
		/// Not wrapped in ExecuteAndTrack, so the repository's task is returned directly without an
		/// extra await.
		/// </summary>
		public Task<ProductVersion> CheckForProductUpdateAsync(ProductVersionInfo request)
		{
			return _registrationRepository.CheckForProductUpdateAsync(request);
		}

		/// <summary>
		/// The caller name is captured but unused; the wrapper only awaits the delegate, so
		/// exceptions reach the caller unchanged.
		/// </summary>
		private async Task<T> ExecuteAndTrack<T>(Func<Task<T>> func, [CallerMemberName] string caller = "")
		{
			return await func.Invoke();
		}
		
		public async Task<string> DownloadAndSaveUpdateMSI(string url, IProgress<double?> progress, CancellationToken cancelToken)
		{
			string downloadFilePath = null;
			string downloadFilePathWhileInProgress = null;

			try
			{
				// The download goes to a path ending in ".__tmp", so a partial file never sits
				// under the final installer name.
				downloadFilePathWhileInProgress = GenerateDownloadFilePath(url) + ".__tmp";

				_logger.LogDebug($"Generated download file path: {downloadFilePathWhileInProgress}. Now attempting to download.");

				//do the download
				await _registrationRepository.DownloadFileToDisk(url, downloadFilePathWhileInProgress, progress,
					cancelToken);

				//don't let this be accessible until the download completes in case we get interrupted previously
				downloadFilePath = downloadFilePathWhileInProgress.Replace(".__tmp", String.Empty) ?? "";
				// Renaming only after the download finishes means the final path exists only for a
				// complete file; an installer left by an earlier download of the same update is
				// replaced, since File.Move throws if that name already exists.
				File.Delete(downloadFilePath);
				File.Move(downloadFilePathWhileInProgress, downloadFilePath);

				return downloadFilePath;
			}
			catch (Exception)
			{
				// ... Delete the file if the Task faulted or was canceled.
				// Note, we could also delete the file when we successfully got it, if we wanted to extract to a temp directory
				if (!String.IsNullOrWhiteSpace(downloadFilePathWhileInProgress))
				{
					// Only the partial ".__tmp" file is removed, never an installer under the final name.
					File.Delete(downloadFilePathWhileInProgress);
				}

				throw;
			}
		}

		public string GenerateDownloadFilePath(string downloadUrl)
		{
			// build a sanitized fileName by stripping invalid chars
			StringBuilder fileNameSb = new StringBuilder(new Uri(downloadUrl).Segments.LastOrDefault());
			var invalidChars = Path.GetInvalidFileNameChars();
			foreach (char invalidChar in invalidChars)
			{
				fileNameSb.Replace(invalidChar, '_');
			}

			string updatesFolder = _folderUtilitiesService.GetPath(KnownFolder.LocalApplicationData);
			var filePath = Path.Combine(updatesFolder, fileNameSb.ToString());

			return filePath;
		}
	}
}
