/*
 * Same two GetPath overloads as IFolderUtilitiesRepository, mapping a KnownFolder to a path
 * string.
 */
using VALVITRA.AppContainer.Core.DomainModels.Common.Enums;

namespace VALVITRA.AppContainer.Core.DomainModels.Services
{
    public interface IFolderUtilitiesService
    {
        string GetPath(KnownFolder knownFolder);
        string GetPath(KnownFolder knownFolder, bool defaultUser);
    }
}
