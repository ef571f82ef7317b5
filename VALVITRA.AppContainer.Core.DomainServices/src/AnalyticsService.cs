using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using VALVITRA.AppContainer.Core.SharedDomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Services;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using System.Threading.Tasks;
using System.Timers;
using VALVITRA.AppContainer.Core.DomainModels.Services;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.DomainServices
{
    /// <summary>
    /// Custom service that is a "Manager-Level" service that handles tracking and calling the App Insights events
    /// </summary>
    public class AnalyticsService : IAnalyticsService
    {
        private readonly IAnalyticsRepository _appInsightsRepository;
        private readonly IAccountRepository _accountRepository;
        private readonly ISettingsService _settingsService;
        private readonly ILoggingService _loggingService;

        private readonly int _sessionTimeoutMS = 30 * 60 * 1000; //30 minutes
        private readonly Timer _sessionTimer;

        //Dock pane hidden timeout
        private readonly Timer _dockPaneHiddenTimer;
        private bool _dockPaneTimedOut = false;
        private readonly ConcurrentDictionary<string, DateTime> _pageLoadRecords = new ConcurrentDictionary<string, DateTime>();
        private readonly ConcurrentDictionary<string, DateTime> _pageViewRecords = new ConcurrentDictionary<string, DateTime>();
        private Guid _sessionGuid;
        private Guid _projectId;
        private const string USER_NOT_INITIALIZED = "Not initialized yet.";
        public AnalyticsService(IAnalyticsRepository appInsightsRepository, IAccountRepository accountRepository, ISettingsService settingsService, ILoggingService loggingService)
        {
            _appInsightsRepository = appInsightsRepository;
            _accountRepository = accountRepository;
            _settingsService = settingsService;
            _loggingService = loggingService;

            _sessionTimer = new Timer
            {
                Interval = _sessionTimeoutMS,
                AutoReset = false,
            };

            _sessionTimer.Elapsed += HandleSessionTimeout;
            _dockPaneHiddenTimer = new Timer
            {
                //20 Seconds for App Close
                Interval = (20 * 1000),
                AutoReset = false,
            };

            _dockPaneHiddenTimer.Elapsed += DockPaneClosedTimeout;
        }

        public bool IsSessionRunning()
        {
            // The session counts as running only while its timeout timer is enabled. The timer is
            // stopped by a timeout, by EndSessionAndFlush, or before the first tracked call.
            return _sessionTimer?.Enabled ?? false;
        }
        /// <summary>
        ///     Tracks events outside the session (session start/end, and maybe timed events)
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="properties"></param>
        /// <param name="metrics"></param>
        public void TrackNonSessionEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            _appInsightsRepository.TrackEvent(eventName,
                GetAndMergeUserProperties(properties),
                metrics,
                GetUserIdOrDefault(),
                _sessionGuid.ToString());
        }

        public void TrackEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null, string userId = null, string sessionId = null)
        {
            ResetSessionTimeout();
            _appInsightsRepository.TrackEvent(eventName,
                GetAndMergeUserProperties(properties),
                metrics,
                userId ?? GetUserIdOrDefault(),
                sessionId ?? _sessionGuid.ToString());
        }

        /// <summary>
        /// For non async actions to execute and track dependency
        /// </summary>
        /// <param name="action"></param>
        /// <param name="dependencyTypeName"></param>
        /// <param name="dependencyName"></param>
        /// <param name="callInfo"></param>
        /// <returns>succcess boolean</returns>
        public bool ExecuteAndTrackDependency(Func<bool> action, string dependencyTypeName, string dependencyName, string callInfo)
        {
            ResetSessionTimeout();
            // This also resets the session timeout, so the ResetSessionTimeout call just above
            // does the same thing twice.
            TrackEvent("Dependency " + dependencyTypeName + " " + dependencyName + " " + callInfo);
            var startTime = DateTime.UtcNow;
            var timer = Stopwatch.StartNew();
            var success = false;
            try
            {
                // A false return counts as a failed dependency without throwing, and that false is
                // returned to the caller.
                success = action();
            }
            catch (Exception e)
            {
                success = false;
                TrackException(e);
                // The original exception is wrapped rather than rethrown, so callers see a general
                // Exception with it as the InnerException. The finally block still records the
                // dependency as failed before this propagates.
                throw new Exception("Dependency Operation went wrong", e);
            }
            finally
            {
                timer.Stop();
                TrackDependency(dependencyTypeName, dependencyName, callInfo, startTime, timer.Elapsed, success);
            }
            return success;
        }

        /// <summary>
        /// For async tasks to execute and track dependency.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="dependencyTypeName"></param>
        /// <param name="dependencyName"></param>
        /// <param name="callInfo"></param>
        /// <returns>result of the task</returns>
        public async Task<T> ExecuteAndTrackDependencyAsync<T>(Func<Task<T>> action, string dependencyTypeName, string dependencyName, string callInfo)
        {
            ResetSessionTimeout();
            TrackEvent("Dependency " + dependencyTypeName + " " + dependencyName + " " + callInfo);
            var startTime = DateTime.UtcNow;
            var timer = Stopwatch.StartNew();
            T taskResult = default;
            var success = false;

            try
            {
                taskResult = await action();
                success = true;
            }
            catch (Exception e)
            {
                TrackException(e);
                // Unlike the synchronous overload, this rethrows the original exception unchanged.
                // success stays false, so the finally block records a failed dependency.
                throw;
            }
            finally
            {
                timer.Stop();
                TrackDependency(dependencyTypeName, dependencyName, callInfo, startTime, timer.Elapsed, success);
            }
            return taskResult;
        }

        public void TrackDependency(string dependencyTypeName, string dependencyName, string data, DateTimeOffset startTime, TimeSpan duration, bool success)
        {
            ResetSessionTimeout();
            _appInsightsRepository.TrackDependency(dependencyTypeName, dependencyName, data, startTime, duration, success, _sessionGuid.ToString(), GetUserIdOrDefault());
        }

        public void TrackException(Exception exception)
        {
            ResetSessionTimeout();
            _appInsightsRepository.TrackException(exception, GetAndMergeUserProperties(), _sessionGuid.ToString(), GetUserIdOrDefault());
        }

        public void TrackPageView(PageViewTelemetryInfo pageViewTelemetryInfo)
        {
            // Any Properties already set on the passed info are replaced rather than merged.
            pageViewTelemetryInfo.Properties = GetAndMergeUserProperties();
            _appInsightsRepository.TrackPageView(pageViewTelemetryInfo, _sessionGuid.ToString(), GetUserIdOrDefault());
        }

        /// <summary>
        /// This tracks true cancel events
        /// </summary>
        /// <param name="pageName"></param>
        public void TrackCancel(string pageName = null)
        {
            TrackEvent(CombineStringWithPageName("Cancel", pageName));
        }

        /// <summary>
        /// Stops the session timer and sends the app insights tracker for final flush.
        /// </summary>
        public void EndSessionAndFlush()
        {
            // The timer is stopped before "Session End" is sent. The next tracked event will then
            // start a new session with a new guid.
            _sessionTimer.Stop();

            //Track the end of the session
            TrackNonSessionEvent("Session End");
            _appInsightsRepository.Flush();
        }

        public void Flush()
        {
            _appInsightsRepository.Flush();
        }

        /// <summary>
        /// Sets the project ID that will be put into the events. This global Id is not critical
        /// </summary>
        public void SetProjectId(Guid projectId)
        {
            _projectId = projectId;
        }

        /// <summary>
        /// This is raised on a thread-pool thread when 30 minutes pass with no reset. Because
        /// AutoReset is false it fires once, and the next tracked call starts a fresh session.
        /// </summary>
        private void HandleSessionTimeout(object source, ElapsedEventArgs e)
        {
            _sessionTimer.Stop();
            TrackNonSessionEvent($"Session Timeout: sessionTimeoutMilliseconds ={_sessionTimeoutMS}");
            TrackNonSessionEvent("Session End");
        }

        public void ResetSessionTimeout(bool forceReset = false)
        {
            _loggingService.LogVerbose($"Resetting App Insights session timeout [{nameof(forceReset)} = {forceReset}]");

            // A new session starts only when the timer is stopped (first use, after a timeout, or
            // after EndSessionAndFlush) or when forceReset is passed. Every Track* call that
            // resets the timeout can therefore open a session and send "Session Start" first.
            // Two tracked calls on different threads must not both open a session, so the check and
            // the start happen under one lock.
            lock (_sessionTimer)
            {
                if (!_sessionTimer.Enabled || forceReset)
                {
                    //set new session guid
                    _sessionGuid = Guid.NewGuid();
                    _sessionTimer.Start();
                    // This runs after Start, so the timer is already enabled. The nested
                    // TrackNonSessionEvent does not reset the timeout, so it cannot come back here.
                    TrackNonSessionEvent("Session Start");
                }
            }
            // Setting Interval to its own value restarts the countdown of a running
            // System.Timers.Timer, so each tracked call pushes the 30-minute session timeout back
            // to a full interval.
            _sessionTimer.Interval = _sessionTimer.Interval;
        }

        /// <summary>
        /// Gets the ESM User Properties and also adds ProjectId
        /// </summary>
        /// <returns></returns>
        private IDictionary<string, string> GetAndMergeUserProperties(IDictionary<string, string> additionalPropertiesToMerge = null)
        {
            IDictionary<string, string> userProperties = _settingsService.CombineDictionaries(
                _accountRepository.GetSalesRepAndUserProperties(), additionalPropertiesToMerge);

            //Add Project ID associated with the App Insights
            userProperties.Add("Project ID", GetProjectIdOrDefault());
            userProperties["AppVersion"] = _settingsService.ApplicationVersionNumber;
            return userProperties;
        }

        private string GetUserIdOrDefault()
        {
            var returnedUser = _accountRepository.GetCurrentUser();
            if (returnedUser != null)
            {
                // A user object whose Id is Guid.Empty is reported the same way as having no user
                // at all.
                return returnedUser.Id == Guid.Empty ? USER_NOT_INITIALIZED : returnedUser.Id.ToString();
            }
            return USER_NOT_INITIALIZED;
        }

        /// <summary>
        /// Get Project ID
        /// </summary>
        /// <returns></returns>
        private string GetProjectIdOrDefault()
        {
            // Before SetProjectId is called, this returns the text of Guid.Empty.
            return _projectId.ToString();
        }

        private string CombineStringWithPageName(string str, string pageName)
        {
            return pageName != null ? str + " - " + pageName : str;
        }

        public void StartDockPaneHiddenTimer()
        {
            _dockPaneHiddenTimer.Start();
        }
        /// <summary>
        /// This closes the 20-second window when after OOB has been closed. Once it closes, the Telemetry flushes.
        /// This is called when OOB loads again.
        /// </summary>
        public void StopDockPaneHiddenTimer()
        {
            _dockPaneHiddenTimer.Stop();
            _dockPaneTimedOut = false;
        }
        /// <summary>
        /// On launch, check if dockpane has timed out indicating that OOB has closed. 
        /// We shouldn't save the current screen, as it should be set back to default.
        /// This ensures the telemetry is intact and will properly send.
        /// </summary>
        /// <returns></returns>
        public bool DockPaneHasTimedOut()
        {
            return _dockPaneTimedOut;
        }

        public void StartViewingPage(string pageToLoad)
        {
            DateTime time = DateTime.Now;
            // Calling this again for the same page restarts its clock. The last start wins.
            _pageLoadRecords.AddOrUpdate(pageToLoad, time, (_, existing) => time);
        }

        public void StopViewingPage(string loadedPage, bool nonSessionEvent = false)
        {
            var loadTime = "Unknown";
            // If no matching start was recorded, LoadTime is sent as "Unknown" instead of a
            // number. For example, a start 2.5 s earlier gives "2.5".
            if (_pageLoadRecords.TryRemove(loadedPage, out DateTime itemTime))
            {
                var timeElapsed = DateTime.Now - itemTime;
                loadTime = timeElapsed.TotalSeconds.ToString();
            }
            var vmLoadTimePair = new Dictionary<string, string>()
                {
                    { "PageName", loadedPage },
                    { "LoadTime", loadTime }
                };
            if (nonSessionEvent)
            {
                TrackNonSessionEvent("ViewTimer", vmLoadTimePair);
            }
            else
            {
                TrackEvent("ViewTimer", vmLoadTimePair);
            }
        }

        public void StartLoadingPage(string pageName)
        {
            DateTime time = DateTime.Now;
            _pageViewRecords.AddOrUpdate(pageName, time, (_, existing) => time);
        }

        public void StopLoadingPage(string pageName)
        {
            var pageStats = new PageViewTelemetryInfo() { PageName = pageName };
            if (_pageViewRecords.TryRemove(pageName, out DateTime itemTime))
            {
                pageStats.Duration = DateTime.Now - itemTime;
            }
            else
            {
                // A stop without a matching StartLoadingPage is still sent, with a zero duration.
                pageStats.Duration = TimeSpan.Zero;
            }
            TrackPageView(pageStats);
        }

        public void StartTaskTimer(string taskName)
        {
            DateTime time = DateTime.Now;
            // Task timers share _pageLoadRecords with page view timers. A task and a page with the
            // same name overwrite each other's start time.
            _pageLoadRecords.AddOrUpdate(taskName, time, (_, existing) => time);
        }

        public void StopTaskTimer(string taskName, bool nonSessionEvent = false, Dictionary<string, string> properties = null)
        {
            var taskTime = "Unknown";
            if (_pageLoadRecords.TryRemove(taskName, out DateTime itemTime))
            {
                var timeElapsed = DateTime.Now - itemTime;
                // Tasks are reported in milliseconds, while StopViewingPage reports seconds. For
                // example, 2.5 s gives "2500" here.
                taskTime = timeElapsed.TotalMilliseconds.ToString();

            }
            if (properties == null)
            {
                properties = new Dictionary<string, string>();
            }
            // Add mutates the caller's dictionary and throws if it already holds TaskName or
            // TaskTime. Do not pass the same dictionary twice.
            properties.Add("TaskName", taskName);
            properties.Add("TaskTime", taskTime);

            if (nonSessionEvent)
            {
                TrackNonSessionEvent("TaskTimer", properties);
            }
            else
            {
                TrackEvent("TaskTimer", properties);
            }

        }

        /// <summary>
        /// This fires once, 20 seconds after StartDockPaneHiddenTimer, unless
        /// StopDockPaneHiddenTimer runs first. It sets the flag before ending the session so that
        /// DockPaneHasTimedOut reports the close.
        /// </summary>
        private void DockPaneClosedTimeout(object sender, ElapsedEventArgs e)
        {
            _dockPaneHiddenTimer.Stop();
            _dockPaneTimedOut = true;
            EndSessionAndFlush();
        }
    }
}
