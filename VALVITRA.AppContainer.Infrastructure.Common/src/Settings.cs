/*
 * Holds process-wide configuration in static fields that every caller shares. The roaming-folder
 * paths and the version number are worked out once when the type is first used. The API,
 * identifier, telemetry, version and feature-flag values can be overwritten at runtime through
 * plain setters, with no checks and no locking. A write made by one caller is therefore seen by
 * every later reader.
 */
using System;
using System.Reflection;

namespace VALVITRA.AppContainer.Infrastructure.Common
{
    public static class Settings
    {
        static string _baseRoamingPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\VALVITRA";
        /// <summary>
        /// Static initializers run in textual order, and BaseRoamingPath reads _baseRoamingPath.
        /// The line above must therefore stay first, or this path would be built from null as
        /// "\internalUser.config".
        /// </summary>
        static string _internalUserPath = $"{BaseRoamingPath}\\internalUser.config";
        static string _salesRepDefaultPhotoUrl = "https://via.placeholder.com/72";
        static string _appIdentifier = "";
        static string _apiBaseUrl = "https://api.example";
        static string _apiKey = "YOUR_API_KEY";
        static string _appInsightsTelemetryKey = "00000000-0000-0000-0000-0000000000000";
        static bool _enableProductUpdates = true;
        /// <summary>
        /// This is read once, at type initialization, from the assembly that holds this class. It
        /// can be replaced later through the AapplicationVersionNumber setter.
        /// </summary>
        static string _applicationVersionNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        static bool _chatbotEnabled = false;

        public static string BaseRoamingPath => _baseRoamingPath;
        public static string InternalUserPath => _internalUserPath;
        public static string SalesRepDefaultPhotoUrl => _salesRepDefaultPhotoUrl;

        public static string AppIdentifier
        {
            get => _appIdentifier;
            set => _appIdentifier = value;
        }

        public static string ApiBaseUrl
        {
            get => _apiBaseUrl;
            set => _apiBaseUrl = value;
        }

        public static string ApiKey
        {
            get => _apiKey;
            set => _apiKey = value;
        }

        public static string AppInsightsTelemetryKey
        {
            get => _appInsightsTelemetryKey;
            set => _appInsightsTelemetryKey = value;
        }

        public static bool EnableProductUpdates
        {
            get => _enableProductUpdates;
            set => _enableProductUpdates = value;
        }

        public static string AapplicationVersionNumber
        {
            get => _applicationVersionNumber;
            set => _applicationVersionNumber = value;
        }

        public static bool ChatbotEnabled
        {
            get => _chatbotEnabled;
            set => _chatbotEnabled = value;
        }
    }
}
