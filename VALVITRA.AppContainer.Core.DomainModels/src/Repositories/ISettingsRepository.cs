/*
 * Read-only settings values and paths, such as CachingInfoPath, which ISettingsService does not
 * expose, plus one SaveSettings call that takes a ContainerSettings.
 */
using VALVITRA.AppContainer.Core.DomainModels.Entities;

namespace VALVITRA.AppContainer.Core.DomainModels.Repositories
{
    public interface ISettingsRepository
    {
        string BaseRoamingPath { get; }
        string UsersPath { get; }
        string CachingInfoPath { get; }
        string InternalUserPath { get; }
        string ApiBaseUrl { get; }
        string ApiKey { get; }
        string AppIdentifier { get; }
        string SalesRepDefaultPhotoUrl { get; }
        string AnalyticsKey { get; }
        string ApplicationVersionNumber { get; }
        bool EnableProductUpdates { get; }
        bool ChatbotEnabled { get; }

        void SaveSettings(ContainerSettings containerOptions);
    }
}
