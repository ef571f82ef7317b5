/*
 * Request and reply shapes for CheckForProductUpdateAsync: ProductVersionInfo names the installed
 * product and version, and ProductVersion says whether it is outdated and gives the latest
 * version, installer URL, release notes and supported versions as plain strings.
 */
using System;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities.Base;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.Account
{
    public class ProductVersionInfo
    {
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
    }

    public class ProductVersion : EntityBase<Guid>
    {
        public bool IsOutdated { get; set; }
        public string LatestVersion { get; set; }
        public string LatestInstallerUrl { get; set; }
        public string ReleaseNotes { get; set; }
        public string SupportedRevitVersions { get; set; }
    }
}
