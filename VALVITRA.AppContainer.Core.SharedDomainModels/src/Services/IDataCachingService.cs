/*
 * Asset caching contract: check for updates against an application version, fetch server asset
 * lists, download assets with progress and cancellation, apply updates, and store CachingInfo per
 * version. OnActionHappened publishes LogInfo entries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Services
{
    public interface IDataCachingService 
    {
        event Action<LogInfo> OnActionHappened;
        
        /// <summary>
        /// Every parameter after applicationVersion is optional and defaults to null or false.
        /// </summary>
        Task<bool> CheckForUpdatesAsync(
            string applicationVersion,
            int? filesLimit = null,
            string extentionToFilterByVersion = null, 
            bool forceToUpdateAll = false,
            List<AssetListItem> serverAssets = null,
            Func<string, string> customActionOnStoageUrl = null);

        /// <summary>
        /// The double? type lets progress reports be null, and the token lets callers cancel the
        /// download.
        /// </summary>
        Task DownloadAndSaveAssets(List<AssetInfo> itemsToUpdate, IProgress<double?> progress, CancellationToken cancelToken);

        Task<List<AssetListItem>> GetServerAssets();

        Task<bool> ApplyUpdates();

        Task<bool> AreUpdatesAvailableToApply();

        Task AddCachingInfo(CachingInfo info);

        Task UpdateCachingInfo(CachingInfo info);

        Task<CachingInfo> GetCachingInfo(string version);

        void FlushAnalytics();
    }
}
