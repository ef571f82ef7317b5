/*
 * Plain data for one asset: its name, last-modified time and storage URL string.
 */
using System;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities
{
    public class AssetInfo
    {
        public string AssetName { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public string StorageURL { get; set; }
    }
}
