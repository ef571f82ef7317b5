using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;
using VALVITRA.AppContainer.Core.SharedDomainModels.Repositories;

namespace VALVITRA.AppContainer.Infrastructure.Common
{
    /// <summary>
    /// Sends telemetry to Application Insights under the settings' AnalyticsKey, each item carrying
    /// the user and session ids it is given.
    /// </summary>
    public class AppInsightsRepository : IAnalyticsRepository
    {
        private readonly TelemetryClient _client;

        public AppInsightsRepository(ISettingsRepository settingsRepository)
        {
            // CreateDefault takes the SDK's own connection string from the environment when one is set.
            var configuration = TelemetryConfiguration.CreateDefault();
#pragma warning disable CS0618
            // Suppressed because the SDK marks InstrumentationKey obsolete. Set after
            // CreateDefault, this key replaces any key it loaded.
            configuration.InstrumentationKey = settingsRepository.AnalyticsKey;
#pragma warning restore CS0618
            _client = new TelemetryClient(configuration);
        }

        public void TrackEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, string userId = null, string sessionId = null)
        {
            var telemetry = new EventTelemetry(eventName);
            Copy(properties, telemetry.Properties);
            Copy(metrics, telemetry.Metrics);
            // TrackEvent lists userId before sessionId, unlike the other Track methods, so
            // arguments here must follow Track's own order.
            Track(telemetry, sessionId, userId);
        }

        public void TrackDependency(string dependencyTypeName, string dependencyName, string data, DateTimeOffset startTime, TimeSpan duration, bool success, string sessionId = null, string userId = null)
        {
            // Target and result code are left null.
            Track(new DependencyTelemetry(dependencyTypeName, null, dependencyName, data, startTime, duration, null, success), sessionId, userId);
        }

        public void TrackException(Exception exception, IDictionary<string, string> properties = null, string sessionId = null, string userId = null)
        {
            var telemetry = new ExceptionTelemetry(exception);
            Copy(properties, telemetry.Properties);
            Track(telemetry, sessionId, userId);
        }

        public void TrackPageView(PageViewTelemetryInfo pageViewTelemetry, string sessionId = null, string userId = null)
        {
            var telemetry = new PageViewTelemetry(pageViewTelemetry.PageName) { Duration = pageViewTelemetry.Duration };
            Copy(pageViewTelemetry.Properties, telemetry.Properties);
            Track(telemetry, sessionId, userId);
        }

        public void Flush()
        {
            // Pushes buffered items to the channel; without it before exit, queued telemetry may
            // be lost.
            _client.Flush();
        }

        private void Track(Microsoft.ApplicationInsights.Channel.ITelemetry telemetry, string sessionId, string userId)
        {
            // Set on every item, null included, so each call decides whether the item is tied to a
            // user or a session.
            telemetry.Context.Session.Id = sessionId;
            telemetry.Context.User.Id = userId;
            _client.Track(telemetry);
        }

        private static void Copy<T>(IDictionary<string, T> from, IDictionary<string, T> to)
        {
            if (from == null)
            {
                return;
            }

            foreach (var pair in from)
            {
                // Indexer assignment overwrites a key already on the telemetry, where Add would
                // throw.
                to[pair.Key] = pair.Value;
            }
        }
    }
}
