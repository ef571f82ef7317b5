/*
 * Service counterpart of IRegistrationRepository covering the firm and role lists,
 * register-or-log-in, sales rep lookup and the product update check, plus downloading an update.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Account;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.DomainModels.Services
{
    public interface IRegistrationService
    {
        Task<List<Firm>> GetFirms();

        Task<List<Role>> GetRoles();

        Task<RegistrationData> RegisterOrLogIn(RegistrationInfo registrationInfo);

        Task<SalesRep> GetSalesRep(SalesRepInfo salesRepInfo);

        Task<ProductVersion> CheckForProductUpdateAsync(ProductVersionInfo request);

        /// <summary>
        /// This method takes no target location, unlike DownloadFileToDisk, so the implementation
        /// chooses it, while GenerateDownloadFilePath derives a path string from a URL.
        /// </summary>
        Task<string> DownloadAndSaveUpdateMSI(string url, IProgress<double?> progress, System.Threading.CancellationToken cancelToken);

        string GenerateDownloadFilePath(string downloadUrl);
    }
}
