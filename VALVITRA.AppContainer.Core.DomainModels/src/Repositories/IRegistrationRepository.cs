/*
 * Backs registration and updates: firm and role lists, register-or-log-in, sales rep lookup,
 * product and asset update checks, asset listing, reports, and downloading a file to disk.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Account;
using VALVITRA.AppContainer.Core.DomainModels.Entities.DataCaching;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.DomainModels.Repositories
{
    public interface IRegistrationRepository
    {
        Task<List<Firm>> GetFirms();
        Task<List<Role>> GetRoles();
        Task<RegistrationData> RegisterOrLogIn(RegistrationInfo registrationInfo);
        Task<SalesRep> GetSalesRep(SalesRepInfo salesRepInfo);
        Task<ProductVersion> CheckForProductUpdateAsync(ProductVersionInfo versionRequest);
        /// <summary>
        /// The cancellation token is nullable here, unlike in DownloadAndSaveUpdateMSI, so callers
        /// may pass null, and progress reports nullable doubles.
        /// </summary>
        Task<string> DownloadFileToDisk(string url, string location, IProgress<double?> progress, System.Threading.CancellationToken? cancelToken);
        Task<List<AssetInfo>> CheckForUpdateAsync(string applicationVersion, List<AssetInfoForUpdate> assetsInfoForUpdate);
        Task<List<AssetListItem>> GetAssetsAsync();
        Task<string> GetReportAsync(ReportTypes type, ReportFormats format, string reportData);
    }
}
