/*
 * Plain data holder that pairs a name and an alias with a storage URL string.
 */
namespace VALVITRA.AppContainer.Core.SharedDomainModels.Entities
{
    public class AssetListItem
    {
        public string Name { get; set; }

        public string Alias { get; set; }

        public string StorageUrl { get; set; }
    }
}
