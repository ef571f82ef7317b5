/*
 * Exposes the app's settings as read-only properties backed by the settings repository, merges two
 * dictionaries, and saves settings before raising OnSettingsSaved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVITRA.AppContainer.Core.DomainModels.Entities;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.DomainModels.Services;

namespace VALVITRA.AppContainer.Core.DomainServices
{
	public class SettingsService : ISettingsService
	{
		public readonly ISettingsRepository _settingsRepository;

		public event Action OnSettingsSaved;

		/// <summary>
		/// Each property reads the repository on every access; nothing is cached here.
		/// </summary>
		public string BaseRoamingPath => _settingsRepository.BaseRoamingPath;
		public string UsersPath => _settingsRepository.UsersPath;
		public string InternalUserPath => _settingsRepository.InternalUserPath;
		public string ApiBaseUrl => _settingsRepository.ApiBaseUrl;
		public string ApiKey => _settingsRepository.ApiKey;
		public string AppIdentifier => _settingsRepository.AppIdentifier;
		public string SalesRepDefaultPhotoUrl => _settingsRepository.SalesRepDefaultPhotoUrl;
		public string ApplicationVersionNumber => _settingsRepository.ApplicationVersionNumber;
		public string AnalyticsKey => _settingsRepository.AnalyticsKey;
		public bool EnableProductUpdates => _settingsRepository.EnableProductUpdates;
		public bool ChatbotEnabled => _settingsRepository.ChatbotEnabled;

		public SettingsService(ISettingsRepository settingsRepository)
		{
			_settingsRepository = settingsRepository;
		}

		/// <summary>
		/// When either dictionary is null or empty, the other is returned as the same instance, so
		/// two nulls give null. Otherwise a new copy of dict1 gets dict2's entries, with dict2
		/// winning a clash only when overwrite is true. Example: dict1 {a:1}, dict2 {a:2, b:3}
		/// gives {a:1, b:3}, or {a:2, b:3} with overwrite. The copy uses the default key comparer,
		/// not dict1's.
		/// </summary>
		public IDictionary<TKey, TValue> CombineDictionaries<TKey, TValue>(IDictionary<TKey, TValue> dict1, IDictionary<TKey, TValue> dict2, bool overwrite = false)
		{
			if (dict1 == null || !dict1.Any())
			{
				return dict2;
			}

			if (dict2 == null || !dict2.Any())
			{
				return dict1;
			}

			var dict3 = new Dictionary<TKey, TValue>(dict1);

			foreach (var item in dict2)
			{
				if (overwrite)
				{
					dict3[item.Key] = item.Value;
				}
				else if (!dict3.ContainsKey(item.Key))
				{
					dict3.Add(item.Key, item.Value);
				}
			}

			return dict3;
		}

		public void SaveSettings(ContainerSettings containerOptions)
		{          
			_settingsRepository.SaveSettings(containerOptions);
			// Raised only after the repository save returns; if it throws, subscribers are not
			// told.
			OnSettingsSaved?.Invoke();
		}
	}
}
