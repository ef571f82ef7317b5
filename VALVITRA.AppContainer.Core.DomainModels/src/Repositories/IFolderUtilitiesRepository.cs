/*
 * Resolves a KnownFolder to a path string, and the overload takes an extra defaultUser flag.
 */
using VALVITRA.AppContainer.Core.DomainModels.Common.Enums;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;

namespace VALVITRA.AppContainer.Core.DomainModels.Repositories
{
    public interface IFolderUtilitiesRepository
    {
        string GetPath(KnownFolder knownFolder);
        string GetPath(KnownFolder knownFolder, bool defaultUser);
    }
}
