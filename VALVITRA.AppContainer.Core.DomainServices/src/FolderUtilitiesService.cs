/*
 * Resolves known-folder paths by handing every request unchanged to the folder utilities
 * repository, which does the actual lookup.
 */
using VALVITRA.AppContainer.Core.DomainModels.Common.Enums;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.DomainModels.Services;

namespace VALVITRA.AppContainer.Core.DomainServices
{
	public class FolderUtilitiesService : IFolderUtilitiesService
	{
		public readonly IFolderUtilitiesRepository _folderUtilitiesRepository;

		public FolderUtilitiesService(IFolderUtilitiesRepository repository)
		{
			_folderUtilitiesRepository = repository;
		}

		public string GetPath(KnownFolder knownFolder)
		{
			return _folderUtilitiesRepository.GetPath(knownFolder);
		}

		public string GetPath(KnownFolder knownFolder, bool defaultUser)
		{
			// The defaultUser flag goes to the repository as given.
			return _folderUtilitiesRepository.GetPath(knownFolder, defaultUser);
		}
	}
}
