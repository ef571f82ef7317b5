/*
 * Settings getters plus SaveSettings and an OnSettingsSaved event. The event passes no arguments,
 * so listeners must read the getters again to see the new values.
 */
using System;
using System.Collections.Generic;
using VALVITRA.AppContainer.Core.DomainModels.Entities;

namespace VALVITRA.AppContainer.Core.DomainModels.Services
{
    public interface ISettingsService
    {
        string BaseRoamingPath { get; }
        event Action OnSettingsSaved;
        string UsersPath { get; }
        string InternalUserPath { get; }
        string ApiBaseUrl { get; }
        string ApiKey { get; }
        string AppIdentifier { get; }
        string ApplicationVersionNumber { get; }
        string SalesRepDefaultPhotoUrl { get; }
        string AnalyticsKey { get; }
        bool EnableProductUpdates { get; }
        bool ChatbotEnabled { get; }
        void SaveSettings(ContainerSettings containerOptions);
        /// <summary>
        /// The overwrite flag is false when it is omitted.
        /// </summary>
        IDictionary<TKey, TValue> CombineDictionaries<TKey, TValue>(IDictionary<TKey, TValue> dict1, IDictionary<TKey, TValue> dict2, bool overwrite = false);
    }
}
