/*
 * Telemetry contract covering dependency calls with timing and success, exceptions and events with
 * optional string properties, page views through PageViewTelemetryInfo, and Flush. Each tracking
 * method takes optional session and user ids that default to null.
 */
using System;
using System.Collections.Generic;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Repositories
{
    public interface IAnalyticsRepository
    {
        void TrackDependency(
            string dependencyTypeName,
            string dependencyName,
            string data,
            DateTimeOffset startTime,
            TimeSpan duration,
            bool success,
            string sessionId = null,
            string userId = null);
        
        void TrackException(
            Exception exception,
            IDictionary<string, string> properties = null,
            string sessionId = null,
            string userId = null);
        
        void TrackPageView(
            PageViewTelemetryInfo pageViewTelemetry,
            string sessionId = null,
            string userId = null);
        
        void Flush();

        /// <summary>
        /// Unlike the other members, userId comes before sessionId here, so positional callers must
        /// follow this order.
        /// </summary>
        void TrackEvent(
            string eventName,
            IDictionary<string, string> properties = null,
            IDictionary<string, double> metrics = null,
            string userId = null,
            string sessionId = null);
    }
}
