/*
 * Keeps a per-application folder of downloaded asset files current in two phases.
 * CheckForUpdatesAsync gets the server asset list and compares it with local files' last-write
 * times, or requests everything when forced. It then asks the registration repository which items
 * need downloading and saves them, with retries, into a buffer folder under the asset folder.
 * ApplyUpdates later copies buffered files over the live ones, backs up each replaced file and
 * restores the backups on failure, then deletes the buffer. The force flag and URL transform from
 * the last CheckForUpdatesAsync call stay in fields that logging and downloading read, so calls
 * should not overlap.
 */
using Newtonsoft.Json;
using Polly;
using Polly.Retry;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Entities.DataCaching;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;
using VALVITRA.AppContainer.Core.SharedDomainModels.Enums;
using VALVITRA.AppContainer.Core.SharedDomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Services;

namespace VALVITRA.AppContainer.Core.DomainServices
{

    /// <summary>
    /// Exposes a check-and-download step and a separate apply step that swaps buffered files into
    /// place, plus pass-through access to caching records and analytics.
    /// </summary>
    public class DataCachingService : IDataCachingService
    {
        /// <summary>
        /// Supplies the server asset list, the per-item update check and the actual file downloads.
        /// </summary>
        public readonly IRegistrationRepository _registrationRepository;

        private readonly ILoggingRepository _logger;
        private readonly IDataCachingRepository _dataCachingRepository;
        private readonly ISettingsRepository _settingsRepository;
        /// <summary>
        /// Built once in the constructor and shared by every download in DownloadAndSaveAssets.
        /// </summary>
        private AsyncRetryPolicy _retryPolicy;
        /// <summary>
        /// Set on each CheckForUpdatesAsync call; Log reads it to decide whether to assign a log
        /// file path.
        /// </summary>
        private bool _forceToUpdateAll;
        private IAnalyticsService _analyticsService;
        /// <summary>
        /// Number of retries the policy allows; DownloadAndSaveAssets also compares its own failure
        /// count against it to stop rethrowing.
        /// </summary>
        private const int MAX_RETRIES = 4;

        private const string BASE_FOLDER_NAME = "data-caching";
        /// <summary>
        /// Optional transform applied to each storage URL before download, taken from the last
        /// CheckForUpdatesAsync call; null means URLs are used unchanged.
        /// </summary>
        private Func<string, string> _customActionOnStorageUrl;

        /// <summary>
        /// Raised from a thread-pool task inside Log, so handlers run off the caller's thread.
        /// </summary>
        public event Action<LogInfo> OnActionHappened;
        /// <summary>
        /// Root folder for all cached data, under the machine-wide application data folder.
        /// </summary>
        private string _systemFolderPath => System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\VALVITRA";
        /// <summary>
        /// Parent of every application's cache folder; CheckForUpdatesAsync grants access on this
        /// folder in forced mode.
        /// </summary>
        private string _baseDataCachingPath => _systemFolderPath + $"\\{BASE_FOLDER_NAME}";
        /// <summary>
        /// Relative part of the per-application folder; if the settings repository is null, the
        /// identifier part is empty.
        /// </summary>
        private string _baseProjectDataCachingPath => BASE_FOLDER_NAME + "\\" + _settingsRepository?.AppIdentifier;
        /// <summary>
        /// Live asset folder that asset aliases resolve against.
        /// </summary>
        private string BaseAssetsPath => _systemFolderPath + $@"\{_baseProjectDataCachingPath}";
        /// <summary>
        /// Staging folder inside the asset folder; downloads land here and ApplyUpdates copies from
        /// here. Its existence is what AreUpdatesAvailableToApply reports.
        /// </summary>
        private string BufferPath => BaseAssetsPath + $"\\buffer";

        public DataCachingService(IAnalyticsService analyticsService, ILoggingRepository logger, IRegistrationRepository registrationRepository, IDataCachingRepository dataCachingRepository, ISettingsRepository settingsRepository)
        {
            _logger = logger;
            _registrationRepository = registrationRepository;
            _dataCachingRepository = dataCachingRepository;
            _analyticsService = analyticsService;
            _settingsRepository = settingsRepository;
            // Retries on any exception type. The wait is n*(n+1) seconds for retry n, so the waits
            // are 2, 6, 12 and 20 seconds.
            _retryPolicy = Policy.Handle<Exception>()
                .WaitAndRetryAsync(MAX_RETRIES, attemptNumber => TimeSpan.FromSeconds(attemptNumber * (attemptNumber + 1)), async (exception, sleepDuration, attemptNumber, context) =>
                {
                    // The divisor shows MAX_RETRIES - 1 because the download delegate swallows the
                    // fourth failure itself, so at most three retries are reported (1/3, 2/3,
                    // 3/3).
                    await Log($"{exception.GetType().Name} Happened. Retrying {attemptNumber} / {MAX_RETRIES - 1} in {sleepDuration.Seconds} seconds.");
                });
        }

        /// <summary>
        /// Returns true once the server check and the download pass finish, even if some single
        /// files failed after their retries. Returns false when the server has no assets, when
        /// nothing needs checking, or on any error. Passing serverAssets skips the server call.
        /// </summary>
        public async Task<bool> CheckForUpdatesAsync(string applicationVersion, int? filesLimit = null, string extentionToFilterByVersion = null, bool forceToUpdateAll = false, List<AssetListItem> serverAssets = null, Func<string, string> customActionOnStoageUrl = null)
        {
            bool result = false;
            var currentMethod = nameof(CheckForUpdatesAsync);
            // Stored before the first Log call so that Log sees the current mode.
            _forceToUpdateAll = forceToUpdateAll;
            _customActionOnStorageUrl = customActionOnStoageUrl;
            try
            {
                await Log($"{currentMethod}: starting process...");

                // GetServerAssets returns null for both an empty list and a failure, so both end
                // here with false.
                serverAssets = serverAssets ?? await GetServerAssets();
                if (serverAssets == null || !serverAssets.Any())
                {
                    await Log($"{currentMethod}: No data from server");
                    return result;
                }

                List<AssetInfoForUpdate> assetsToUpdate = null;
                // Forced mode sends every alias with a null date, so the repository treats every
                // asset as missing locally.
                if (forceToUpdateAll)
                {
                    await Log($"{currentMethod}: force update is turned on, all files will be downloaded and stored or replaced from blob storage. assets count: {serverAssets.Count} {(filesLimit != null ? "Limit: 10" : string.Empty)}");
                    assetsToUpdate = serverAssets.Select(a => new AssetInfoForUpdate
                    {
                        AssetName = a.Alias,
                        AssetDate = null
                    }).ToList();
                }
                else
                {
                    assetsToUpdate = await GetAssetsToUpdate(serverAssets, applicationVersion, extentionToFilterByVersion);
                    // An empty list means every server asset was skipped, for example for a
                    // version mismatch or a blank alias.
                    if (assetsToUpdate != null && !assetsToUpdate.Any())
                    {
                        await Log($"{currentMethod}: no files found to check for updates. process finished");
                        return false;
                    }
                }

                if (filesLimit != null)
                {
                    // Trims after building the list, so with filesLimit 3 only the first three
                    // aliases in server order are checked.
                    assetsToUpdate = assetsToUpdate.Take(filesLimit.Value).ToList();
                }


                SendAnalyticsStartingUpdate(assetsToUpdate.Count());

                try
                {
                    // getting assets
                    var updatesCheckResult = await _registrationRepository.CheckForUpdateAsync(applicationVersion, assetsToUpdate);
                    // The repository's reply lists only the items that need downloading; null or
                    // empty means everything is current.
                    if (updatesCheckResult?.Any() == true)
                    {
                        await Log($"{currentMethod}: process finished successfully. {updatesCheckResult.Count} Items needs to be {(forceToUpdateAll ? "downloaded" : "updated")}");
                        await Log($"{currentMethod}: downloading {(forceToUpdateAll ? "" : "updates")} - {updatesCheckResult.Count} item(s)", updatesCheckResult.Count.ToString(), DataCachingOperationTypes.DownloadableItemsCount);

                        if (forceToUpdateAll)
                        {
                            // Failure to create the shared folder or set its permissions is logged
                            // but does not stop the download.
                            try
                            {
                                CheckAndCreateDirectory(_baseDataCachingPath);
                                // Lets members of the built-in Users group modify what is created
                                // under the shared data folder.
                                SetDirectoryAccess(_baseDataCachingPath);
                            }
                            catch (Exception ex)
                            {
                                await Log($"Can not create or set permissions to folder{_baseDataCachingPath}, Error: {ex}");
                            }
                        }

                        // Passes no progress reporter and no cancellation, so this call runs all
                        // downloads to the end.
                        await DownloadAndSaveAssets(updatesCheckResult, null, System.Threading.CancellationToken.None);
                        await Log($"{currentMethod}: process finished successfully. {updatesCheckResult.Count} Items downloaded");

                        SendAnalyticsFinishedUpdate();
                    }
                    else
                    {
                        await Log($"{currentMethod}: all files are up to date");
                        SendAnalyticsEverythingUpTodate();
                    }

                    // Reached only if the check and the download loop did not throw.
                    result = true;
                }
                catch (Exception exe)
                {
                    var message = currentMethod + ": error during downloading updates: " + exe.Message;
                    _logger.LogError(message);
                    await Log(message);
                    SendAnalyticsDownloadFailed(message);
                }
            }
            catch (Exception ex)
            {
                result = false;
                _logger.LogError(ex);
                var message = currentMethod + ": error during downloading updates: " + ex.Message;
                await Log(message);
                SendAnalyticsDownloadFailed(message);
                // Only the outer failure path deletes the buffer, so partial downloads from it are
                // dropped.
                await SafeDirectoryDelete(BufferPath);
            }

            return result;
        }

        /// <summary>
        /// Downloads each item into the buffer folder at the path given by its alias. Items whose
        /// buffer file already exists are skipped, so a second run continues where an interrupted
        /// one stopped. A file that still fails after its retries is reported and skipped, and the
        /// method does not throw for it.
        /// </summary>
        public async Task DownloadAndSaveAssets(List<AssetInfo> itemsToUpdate, IProgress<double?> progress, System.Threading.CancellationToken cancelToken)
        {
            var currentMethod = nameof(DownloadAndSaveAssets);
            if (itemsToUpdate == null || !itemsToUpdate.Any())
            {
                await Log($"{currentMethod}: No files to update");
                return;
            }

            foreach (var itemToUpdate in itemsToUpdate)
            {
                // IndexOf finds the first equal entry, so duplicate entries report the same
                // position.
                var index = itemsToUpdate.IndexOf(itemToUpdate) + 1;
                await Log($"{index} {currentMethod}: downloading file {itemToUpdate.AssetName}");
                // Percentage of the list reached: item 3 of 8 gives 3/8*100 = 37.5, formatted as
                // "37.5".
                await Log($"{currentMethod}: {itemToUpdate.AssetName}", $"{(Convert.ToDouble(index) / Convert.ToDouble(itemsToUpdate.Count) * 100):0.0}", DataCachingOperationTypes.DownloadAssets);

                var fileBufferDestination = await GetLocalBufferDestinationFromAlias(itemToUpdate.AssetName);
                // Null means the alias would resolve outside the buffer folder, for example
                // through "..", so the file is never written.
                if (string.IsNullOrWhiteSpace(fileBufferDestination))
                {
                    await Log($"{currentMethod}: local destination of file {itemToUpdate.AssetName} not found. Item skipped");
                    continue;
                }

                // A file already in the buffer counts as downloaded and is not fetched again.
                if (!Alphaleonis.Win32.Filesystem.File.Exists(fileBufferDestination))
                {
                    // Counts failures across retry attempts; declared outside the delegate so each
                    // retry sees the earlier count.
                    int retryCount = 0;
                    await _retryPolicy.ExecuteAsync(async () =>
                    {
                        try
                        {
                            // The transform changes only the URL used to download; the analytics
                            // report below sends the untransformed URL.
                            await _registrationRepository.DownloadFileToDisk(
                                _customActionOnStorageUrl != null ? _customActionOnStorageUrl(itemToUpdate.StorageURL) : itemToUpdate.StorageURL,
                                fileBufferDestination, progress, cancelToken);

                            await Log($"{currentMethod}: file {itemToUpdate.AssetName} downloaded and stored successfully to location {fileBufferDestination}");
                        }
                        catch (Exception ex)
                        {
                            ++retryCount;
                            // On the fourth failure the exception is logged and swallowed, so the
                            // policy ends without throwing and the loop moves to the next item.
                            if (retryCount == MAX_RETRIES)
                            {
                                SendAnalyticsCanNotDownloadFile(itemToUpdate.StorageURL, ex.Message);
                                await Log(ex.ToString());
                            }
                            else
                                throw;
                        }
                    }
                    );
                }
            }
        }

        /// <summary>
        /// Copies every buffered file to the same relative path in the asset folder. A file that
        /// already exists is first copied to the backup folder; a new file is recorded so it can be
        /// removed on rollback. Returns false when there is no buffer or when any step fails.
        /// </summary>
        public async Task<bool> ApplyUpdates()
        {
            var result = false;
            var currentMethod = nameof(ApplyUpdates);
            var backupBasePath = BaseAssetsPath + $@"\backup";
            // Stays null until the first file that did not already exist is written.
            List<string> createdFiles = null;

            try
            {
                await Log($"{currentMethod}: starting process...");

                if (!Alphaleonis.Win32.Filesystem.Directory.Exists(BufferPath))
                {
                    await Log($"{currentMethod}: buffer not exists");
                    return result;
                }

                var bufferFiles = Alphaleonis.Win32.Filesystem.Directory.GetFiles(BufferPath, "*", SearchOption.AllDirectories);
                await Log($"{currentMethod}: {bufferFiles.Length} file(s) found in buffer");

                foreach (var bufferFilePath in bufferFiles)
                {
                    // The relative path keeps its leading backslash, so "buffer\\data\\a.json"
                    // maps to "\\data\\a.json" under both the asset folder and the backup folder.
                    var relativePath = bufferFilePath.Substring(BufferPath.Length);
                    var backupPath = backupBasePath + "\\" + relativePath;
                    var destinationPath = BaseAssetsPath + relativePath;

                    await Log($"{currentMethod}: replacing file {bufferFilePath} to " + destinationPath);

                    // Clears the read-only flag so the copy can overwrite the file; null means the
                    // destination does not exist yet.
                    var destination = OpenFileAndSetReadOnlyValueToFalse(destinationPath);
                    if (destination != null)
                    {
                        var directoryPath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(backupPath);
                        CheckAndCreateDirectory(directoryPath);
                        // The old file is copied to the backup folder before it is overwritten, so
                        // the catch block can restore it.
                        Alphaleonis.Win32.Filesystem.File.Copy(destinationPath, backupPath, overwrite: true);
                        Alphaleonis.Win32.Filesystem.File.Copy(bufferFilePath, destinationPath, overwrite: true);
                    }
                    else
                    {
                        if (createdFiles == null)
                        {
                            createdFiles = new List<string>();
                        }

                        var directoryPath = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(destinationPath);
                        CheckAndCreateDirectory(directoryPath);

                        // New files are written from a byte read of the buffer file rather than
                        // copied, and their paths are tracked for deletion on rollback.
                        byte[] fileBuffer = Alphaleonis.Win32.Filesystem.File.ReadAllBytes(bufferFilePath);
                        Alphaleonis.Win32.Filesystem.File.WriteAllBytes(destinationPath, fileBuffer);
                        createdFiles.Add(destinationPath);
                    }
                }

                // Set before cleanup, so a failure while deleting the buffer or backup still
                // reaches the catch block with result reset to false.
                result = true;
                await SafeDirectoryDelete(BufferPath);

                // Backups are discarded only after every file has been placed.
                await SafeDirectoryDelete(backupBasePath);

                await Log($"{currentMethod}: process finished");
            }
            catch (Exception ex)
            {
                result = false;
                _logger.LogError(ex);
                await Log($"{currentMethod}: error during applying updates: " + ex.Message);

                try
                {
                    //return everything back as it was
                    var backupFiles = Alphaleonis.Win32.Filesystem.Directory.Exists(backupBasePath) ? Alphaleonis.Win32.Filesystem.Directory.GetFiles(backupBasePath, "*", SearchOption.AllDirectories) : new string[0];
                    for (var i = 0; i < backupFiles.Length; i++)
                    {
                        var backupFilePath = backupFiles[i];
                        var relativePath = backupFilePath.Substring(backupBasePath.Length);
                        var destinationPath = BaseAssetsPath + relativePath;
                        var destination = OpenFileAndSetReadOnlyValueToFalse(destinationPath);

                        if (destination != null)
                        {
                            // Skips restoring a file whose live copy no longer exists.
                            Alphaleonis.Win32.Filesystem.File.Copy(backupFilePath, destinationPath, overwrite: true);
                        }
                    }

                    if (createdFiles?.Any() == true)
                    {
                        foreach (var createdFile in createdFiles)
                        {
                            var destination = OpenFileAndSetReadOnlyValueToFalse(createdFile);
                            if (destination != null)
                            {
                                // Removes files this run created, so the folder is back to its
                                // earlier set of files.
                                destination.Delete();
                            }
                        }
                    }

                    await SafeDirectoryDelete(backupBasePath);
                }
                catch (Exception exe)
                {
                    _logger.LogError(exe);
                    await Log($"{currentMethod}: error during rollback backed up files: " + exe.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// True whenever the buffer folder exists, even if it is empty; ApplyUpdates deletes it on
        /// success. The method has no await, so it completes synchronously.
        /// </summary>
        public async Task<bool> AreUpdatesAvailableToApply()
        {
            return Alphaleonis.Win32.Filesystem.Directory.Exists(BufferPath);
        }

        /// <summary>
        /// Loads the stored records and hands them to the repository with the new record, using an
        /// empty list when none are stored. Errors are logged, not thrown.
        /// </summary>
        public async Task AddCachingInfo(CachingInfo info)
        {
            var currentMethod = nameof(AddCachingInfo);
            try
            {
                var cachingInfos = await _dataCachingRepository.GetData();
                if (cachingInfos == null)
                    cachingInfos = new List<CachingInfo>();

                await _dataCachingRepository.AddCachingInfo(info, cachingInfos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
                await Log($"{currentMethod}: Error - {ex}");
            }
        }

        /// <summary>
        /// Same load-then-delegate sequence as AddCachingInfo, with the repository's update method
        /// instead.
        /// </summary>
        public async Task UpdateCachingInfo(CachingInfo info)
        {
            var currentMethod = nameof(UpdateCachingInfo);
            try
            {
                var cachingInfos = await _dataCachingRepository.GetData();
                if (cachingInfos == null)
                    cachingInfos = new List<CachingInfo>();

                await _dataCachingRepository.UpdateCachingInfo(info, cachingInfos);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
                await Log($"{currentMethod}: Error - {ex}");
            }
        }

        /// <summary>
        /// Returns null when the repository fails as well as when it returns nothing, so a null
        /// result does not show which happened.
        /// </summary>
        public async Task<CachingInfo> GetCachingInfo(string version)
        {
            var currentMethod = nameof(GetCachingInfo);
            CachingInfo result = null;
            try
            {
                result = await _dataCachingRepository.GetCachingInfo(version);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex);
                await Log($"{currentMethod}: Error - {ex}");
            }

            return result;
        }

        public void FlushAnalytics()
        {
            _analyticsService.Flush();
        }

        /// <summary>
        /// Builds the request list for a normal update check: each asset with a usable alias
        /// becomes an entry with its local file's last-write time, or a null date if no local file
        /// exists. Assets with a blank alias are skipped. Returns null if any step throws.
        /// </summary>
        private async Task<List<AssetInfoForUpdate>> GetAssetsToUpdate(List<AssetListItem> serverAssets, string applicationVersion, string extentionToFilterByVersion = null)
        {
            var currentMethod = nameof(GetAssetsToUpdate);
            List<AssetInfoForUpdate> result = null;
            try
            {
                await Log($"{currentMethod}: Getting all assets");
                result = new List<AssetInfoForUpdate>();

                // CheckForUpdatesAsync has already checked the list, so the fallback fetch runs
                // only for other callers.
                var assets = serverAssets ?? await GetServerAssets();
                foreach (var assetInfo in assets)
                {
                    var alias = assetInfo?.Alias;
                    if (string.IsNullOrWhiteSpace(alias))
                    {
                        if (assetInfo == null)
                        {
                            await Log($"asset is null. skipping");
                        }
                        else
                        {
                            var serializedAssetInfo = JsonConvert.SerializeObject(assetInfo);
                            await Log($"Invalid asset: {serializedAssetInfo} \r\n Alias is null or empty: Item Skipped");
                        }
                        continue;
                    }

                    var fileLocation = await GetDiskLocationFromAlias(alias);
                    // The version filter applies only when the file exists locally and an
                    // extension filter was given.
                    if (!string.IsNullOrWhiteSpace(fileLocation) && !string.IsNullOrWhiteSpace(extentionToFilterByVersion))
                    {
                        if (Alphaleonis.Win32.Filesystem.Path.GetExtension(fileLocation)?.Contains(extentionToFilterByVersion) == true &&
                            !string.IsNullOrWhiteSpace(applicationVersion))
                        {
                            // Uses substring matching on the folder path. With filter ".json" and
                            // version "2.1", a file under "...\\2.0\\" is skipped, but one under
                            // "...\\2.10\\" is kept because it contains "2.1".
                            if (Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(fileLocation)?.Contains(applicationVersion) == false)
                            {
                                await Log($"{currentMethod}: file {alias} is not for version {applicationVersion}. Item skipped");
                                continue;
                            }
                        }
                    }

                    if (string.IsNullOrWhiteSpace(fileLocation))
                    {
                        await Log($"{currentMethod}: file not found from this alias:{alias}. Item will be re-downloaded");
                        // A null date asks for the asset as if it had never been downloaded.
                        result.Add(new AssetInfoForUpdate { AssetName = assetInfo.Alias, AssetDate = null });
                    }
                    else
                    {
                        await Log($"{currentMethod}: getting file info from: {fileLocation}");
                        result.Add(new AssetInfoForUpdate { AssetName = assetInfo.Alias, AssetDate = Alphaleonis.Win32.Filesystem.File.GetLastWriteTime(fileLocation) });
                    }

                }
            }
            catch (Exception exe)
            {
                _logger.LogError(exe);
                await Log($"{currentMethod}: process failed: " + exe.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns null both when the server gives no assets and when the call fails, after logging
        /// which happened.
        /// </summary>
        public async Task<List<AssetListItem>> GetServerAssets()
        {
            var currentMethod = nameof(GetServerAssets);
            try
            {
                var assets = await _registrationRepository.GetAssetsAsync();
                if (assets == null || !assets.Any())
                {
                    await Log($"{currentMethod}: all assets get failed: no data");
                    return null;
                }

                return assets;
            }
            catch (Exception exe)
            {
                await Log($"{currentMethod}: all assets get failed: " + exe.Message);
                return null;
            }
        }

        /// <summary>
        /// Resolves an alias to a live file path. Returns null when the file is missing, when the
        /// alias leads outside the asset folder, or on error.
        /// </summary>
        private async Task<string> GetDiskLocationFromAlias(string alias)
        {
            try
            {
                var filePath = BaseAssetsPath + $"\\{alias}";
                if (!IsInsideFolder(filePath, BaseAssetsPath))
                {
                    return null;
                }
                return Alphaleonis.Win32.Filesystem.File.Exists(filePath) ? filePath : null;
            }
            catch (Exception exe)
            {
                _logger.LogError(exe);
                return null;
            }
        }

        /// <summary>
        /// Only checks that the path stays inside the buffer folder; the file need not exist yet.
        /// </summary>
        private async Task<string> GetLocalBufferDestinationFromAlias(string alias)
        {
            var destination = BufferPath + $"\\{alias}";
            try
            {
                return IsInsideFolder(destination, BufferPath) ? destination : null;
            }
            catch (Exception exe)
            {
                _logger.LogError(exe);
                return null;
            }
        }

        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix test, so "buffer\\..\\x" fails. The
        /// trailing backslash added to the folder stops a sibling such as "buffer2" from matching
        /// "buffer". The comparison ignores case to match Windows paths.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            var fullFolder = Alphaleonis.Win32.Filesystem.Path.GetFullPath(folder).TrimEnd('\\') + "\\";
            var fullPath = Alphaleonis.Win32.Filesystem.Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes to the logger and raises OnActionHappened. The display text and operation type go
        /// only to event handlers.
        /// </summary>
        private async Task Log(string message, string displayMessage = null, DataCachingOperationTypes operationType = DataCachingOperationTypes.Generalinfo)
        {
            // In forced mode, a logger with no file path gets a fixed, time-stamped file path
            // before the first message.
            if (_forceToUpdateAll && string.IsNullOrWhiteSpace(_logger.LogFilePath))
            {
                _logger.LogFilePath = $@"C:\ProgramData\Autodesk\Revit\Addins\logs\valvitra_log_{DateTime.Now:MM.dd.yyyy HH.mm.ss}.txt";
            }

            // Runs the logger and event handlers on the thread pool; awaiting it keeps messages in
            // call order.
            await System.Threading.Tasks.Task.Run(() =>
            {
                _logger?.LogInformation(message);
                OnActionHappened?.Invoke(new LogInfo { Date = DateTime.Now, Message = message, DisplayMessage = displayMessage, OperationType = operationType });
            });
        }

        /// <summary>
        /// Deletes a directory tree if it exists. If access is denied, it grants full control to an
        /// account named after the current process and tries once more; any other error, or a
        /// second failure, propagates to the caller.
        /// </summary>
        private async Task SafeDirectoryDelete(string path)
        {
            if (Alphaleonis.Win32.Filesystem.Directory.Exists(path))
            {
                try
                {
                    await DeleteDirectory();
                }
                catch (UnauthorizedAccessException unauthorizedAccessException)
                {
                    var process = System.Diagnostics.Process.GetCurrentProcess();
                    var directoryInfo = new DirectoryInfo(path);

                    var directorySecurity = directoryInfo.GetAccessControl();

                    var fsRule = new FileSystemAccessRule(
                        process.ProcessName,
                        FileSystemRights.FullControl,
                        AccessControlType.Allow);

                    directorySecurity.AddAccessRule(fsRule);
                    directoryInfo.SetAccessControl(directorySecurity);

                    await DeleteDirectory();
                }
                catch (Exception exe)
                {
                    // Rethrows unchanged, so callers see the original exception.
                    throw;
                }
            }

            // Local function that clears read-only flags on each file and deletes it before
            // removing the tree, since read-only files can block a recursive delete.
            async Task DeleteDirectory()
            {
                foreach (var file in Alphaleonis.Win32.Filesystem.Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    var destination = OpenFileAndSetReadOnlyValueToFalse(file);
                    destination?.Delete();
                }
                Alphaleonis.Win32.Filesystem.Directory.Delete(path, true);
                await Log($"directory deleted:{path}");
            }
        }

        /// <summary>
        /// Returns null for a missing path, which callers use as a "does not exist" test. For an
        /// existing file it also clears the read-only flag, so calling it changes the file's
        /// attributes.
        /// </summary>
        private Alphaleonis.Win32.Filesystem.FileInfo OpenFileAndSetReadOnlyValueToFalse(string path)
        {
            if (Alphaleonis.Win32.Filesystem.File.Exists(path))
            {
                var result = new Alphaleonis.Win32.Filesystem.FileInfo(path);
                if (result.IsReadOnly)
                {
                    result.IsReadOnly = false;
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Collects the files of a folder and all its subfolders, depth first. Returns an empty
        /// list for a null, empty or missing folder.
        /// </summary>
        private List<Alphaleonis.Win32.Filesystem.FileInfo> GetFiles(string givenFolder)
        {
            var result = new List<Alphaleonis.Win32.Filesystem.FileInfo>();

            if (string.IsNullOrEmpty(givenFolder) || !Alphaleonis.Win32.Filesystem.Directory.Exists(givenFolder))
            {
                return result;
            }

            var currentFolder = new Alphaleonis.Win32.Filesystem.DirectoryInfo(givenFolder);

            foreach (var file in currentFolder.GetFiles())
            {
                result.Add(file);
            }

            foreach (var folder in currentFolder.GetDirectories())
            {
                // Recursion depth follows the folder nesting depth.
                result.AddRange(GetFiles(folder.FullName));
            }

            return result;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders, so a deep backup path can
        /// be created in one call.
        /// </summary>
        private void CheckAndCreateDirectory(string path)
        {
            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(path))
                Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Adds a Modify rule for the built-in Users group. InheritOnly means the rule applies to
        /// the folder's children and not to the folder itself. NoPropagateInherit limits it to
        /// direct children, so deeper levels do not inherit it.
        /// </summary>
        private void SetDirectoryAccess(string path)
        {
            var info = new DirectoryInfo(path);
            var sec = info.GetAccessControl();
            sec.AddAccessRule(new FileSystemAccessRule(
                          new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                          FileSystemRights.Modify,
                          InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                          PropagationFlags.NoPropagateInherit | PropagationFlags.InheritOnly,
                          AccessControlType.Allow));
            info.SetAccessControl(sec);
        }

        /// <summary>
        /// Each analytics sender catches its own errors and logs them as warnings, so a failing
        /// analytics service never interrupts an update.
        /// </summary>
        public void SendAnalyticsStartingUpdate(int assetCount)
        {
            var currentMethod = nameof(SendAnalyticsStartingUpdate);

            try
            {
                var logData = new Dictionary<string, string>();
                logData.Add("Number of files to download:", assetCount.ToString());

                _analyticsService.TrackEvent("Data Caching - Checking for updates", logData);
            }
            catch (Exception exe)
            {
                _logger.LogWarning($"{currentMethod} Error: {exe.Message}");
            };
        }

        public void SendAnalyticsFinishedUpdate()
        {
            var currentMethod = nameof(SendAnalyticsFinishedUpdate);

            try
            {
                var logData = new Dictionary<string, string>();
                _analyticsService.TrackEvent("Data Caching - Finished Update", logData);
            }
            catch (Exception exe)
            {
                _logger.LogWarning($"{currentMethod} Error: {exe.Message}");
            };
        }

        public void SendAnalyticsDownloadFailed(string errorMessage)
        {
            var currentMethod = nameof(SendAnalyticsDownloadFailed);
            try
            {
                var logData = new Dictionary<string, string>();

                _analyticsService.TrackEvent("Data Caching - Download Failed", logData);
            }
            catch (Exception exe)
            {
                _logger.LogWarning($"{currentMethod} Error: {exe.Message}");
            };
        }

        /// <summary>
        /// Sent once per file that failed on every attempt, with the URL before any transform and
        /// the last error message.
        /// </summary>
        public void SendAnalyticsCanNotDownloadFile(string fileUrl, string errorMessage)
        {
            var currentMethod = nameof(SendAnalyticsCanNotDownloadFile);

            try
            {
                var logData = new Dictionary<string, string>()
                {
                    ["File URL"] = fileUrl,
                    ["Error message"] = errorMessage
                };

                _analyticsService.TrackEvent("Data Caching - Can Not Download File", logData);
            }
            catch (Exception exe)
            {
                _logger.LogWarning($"{currentMethod} Error: {exe.Message}");
            };
        }

        public void SendAnalyticsEverythingUpTodate()
        {
            var currentMethod = nameof(SendAnalyticsEverythingUpTodate);

            try
            {
                var logData = new Dictionary<string, string>();

                _analyticsService.TrackEvent("Data Caching - Up to date", logData);
            }
            catch (Exception exe)
            {
                _logger.LogWarning($"{currentMethod} Error: {exe.Message}");
            };
        }

        /// <summary>
        /// Splits the message at colons and sends the first part as the key and the second as the
        /// value, so "Status: ok:1" sends key "Status" with value " ok". A message with no colon
        /// makes the index throw, and the error is logged as a warning.
        /// </summary>
        private void SendToAnalytics(string message)
        {
            var currentMethod = nameof(SendToAnalytics);

            try
            {
                var logData = new Dictionary<string, string>();
                var messages = message.Split(':');
                logData.Add(messages[0], messages[1]);

                _analyticsService.TrackEvent("Data Caching - Log", logData);
            }
            catch (Exception exe)
            {
                _logger.LogWarning($"{currentMethod} Error: {exe.Message}");
            };
        }
    }
}
