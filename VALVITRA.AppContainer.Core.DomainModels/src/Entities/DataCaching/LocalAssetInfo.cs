/*
 * Names an asset with its alias and path, and gives a last-modified time that cannot be null.
 */
using System;

namespace VALVITRA.AppContainer.Core.DomainModels.Entities.DataCaching
{
    public class LocalAssetInfo
    {
        public string Name { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public string Alias { get; set; }
        public string Path { get; set; }
    }
}
