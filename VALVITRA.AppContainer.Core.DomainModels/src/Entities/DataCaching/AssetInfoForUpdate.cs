/*
 * Asset name and date sent to CheckForUpdateAsync, where the date may be null.
 */
using System;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.DataCaching
{
    public class AssetInfoForUpdate
    {
        public string AssetName { get; set; }
        public DateTime? AssetDate { get; set; }
    }
}
