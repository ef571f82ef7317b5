/*
 * Exposes the static Settings values through ISettingsRepository. Each property reads Settings at
 * call time, so it reflects later changes. SaveSettings merges a ContainerSettings into those same
 * statics.
 */
using VALVITRA.AppContainer.Core.DomainModels.Entities;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;

namespace VALVITRA.AppContainer.Infrastructure.Common
{
    public class SettingsRepository : ISettingsRepository
    {
        public string BaseRoamingPath => Settings.BaseRoamingPath;
        public string UsersPath => $"{BaseRoamingPath}\\{AppIdentifier}\\users.json";
        public string CachingInfoPath => $"{BaseRoamingPath}\\{AppIdentifier}\\caching-info.json";
        public string InternalUserPath => Settings.InternalUserPath;
        public string AppIdentifier => Settings.AppIdentifier;
        public string ApiBaseUrl => Settings.ApiBaseUrl;
        public string ApiKey => Settings.ApiKey;
        public string SalesRepDefaultPhotoUrl => Settings.SalesRepDefaultPhotoUrl;
        public string AnalyticsKey => Settings.AppInsightsTelemetryKey;
        public bool EnableProductUpdates => Settings.EnableProductUpdates;
        public string ApplicationVersionNumber => Settings.AapplicationVersionNumber;
        public bool ChatbotEnabled => Settings.ChatbotEnabled;

        /// <summary>
        /// A string option overwrites its setting only when it is neither null nor whitespace, so a
        /// blank option keeps the previous value. A null containerOptions changes nothing.
        /// </summary>
        public void SaveSettings(ContainerSettings containerOptions)
        {
            if (!string.IsNullOrWhiteSpace(containerOptions?.ApiBaseUrl))
            {
                Settings.ApiBaseUrl = containerOptions.ApiBaseUrl;
            }

            if (!string.IsNullOrWhiteSpace(containerOptions?.ApiKey))
            {
                Settings.ApiKey = containerOptions.ApiKey;
            }

            if (!string.IsNullOrWhiteSpace(containerOptions?.AppIdentifier))
            {
                Settings.AppIdentifier = containerOptions.AppIdentifier;
            }

            if (!string.IsNullOrWhiteSpace(containerOptions?.AnalyticsKey))
            {
                Settings.AppInsightsTelemetryKey = containerOptions.AnalyticsKey;
            }

            if (!string.IsNullOrWhiteSpace(containerOptions?.ApplicationVersionNumber))
            {
                Settings.AapplicationVersionNumber = containerOptions.ApplicationVersionNumber;
            }

            // The booleans have no "unset" state, so any non-null options overwrite them, even
            // with false.
            if (containerOptions != null)
            {
                Settings.EnableProductUpdates = containerOptions.EnableProductUpdates;
                Settings.ChatbotEnabled = containerOptions.ChatbotEnabled;
            }
        }
    }
}
