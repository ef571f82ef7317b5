/*
 * Higher-level analytics contract. Unlike IAnalyticsRepository, most of its tracking calls take no
 * session or user ids. It adds session control, paired start and stop timers for page viewing,
 * page loading and tasks, timing for a hidden dock pane, and wrappers that run a delegate while
 * tracking it as a dependency.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Services
{
    public interface IAnalyticsService
    {
        bool IsSessionRunning();

        void TrackEvent(
            string eventName,
            IDictionary<string, string> properties = null,
            IDictionary<string, double> metrics = null,
            string userId = null,
            string sessionId = null);

        /// <summary>
        /// Takes no userId or sessionId, unlike TrackEvent above.
        /// </summary>
        void TrackNonSessionEvent(
            string eventName,
            IDictionary<string, string> properties = null,
            IDictionary<string, double> metrics = null);

        void TrackDependency(
            string dependencyTypeName,
            string dependencyName,
            string data,
            DateTimeOffset startTime,
            TimeSpan duration,
            bool success);

        void TrackException(Exception exception);

        void TrackPageView(PageViewTelemetryInfo pageViewTelemetryInfo);

        void TrackCancel(string pageName = null);

        void EndSessionAndFlush();

        void SetProjectId(Guid projectId);

        void Flush();

        void StartDockPaneHiddenTimer();

        void StopDockPaneHiddenTimer();

        bool DockPaneHasTimedOut();

        void ResetSessionTimeout(bool forceReset = false);

        /// <summary>
        /// Returns bool to match the Func&lt;bool&gt; it receives; the async form below returns
        /// Task&lt;T&gt; for a Func&lt;Task&lt;T&gt;&gt;.
        /// </summary>
        bool ExecuteAndTrackDependency(Func<bool> action, string dependencyTypeName, string dependencyName, string callInfo);

        Task<T> ExecuteAndTrackDependencyAsync<T>(Func<Task<T>> action, string dependencyTypeName, string dependencyName, string callInfo);

        /// <summary>
        /// The start and stop methods below come in pairs that take a name string; nonSessionEvent
        /// and isNonSessionEvent default to false.
        /// </summary>
        void StartViewingPage(string pageName);

        void StopViewingPage(string pageName, bool nonSessionEvent = false);

        void StartLoadingPage(string pageToLoad);

        void StopLoadingPage(string loadedPage);

        void StartTaskTimer(string taskName);

        void StopTaskTimer(
            string taskName,
            bool isNonSessionEvent = false,
            Dictionary<string, string> properties = null);
    }
}
