/*
 * Operation categories that LogInfo.OperationType can tag, such as fetching, downloading or
 * applying assets.
 */
namespace VALVITRA.AppContainer.Core.SharedDomainModels.Enums
{
    public enum DataCachingOperationTypes
    {
        Generalinfo,
        GetServerAssets,
        GetLocalAssets,
        DownloadAssets,
        DownloadableItemsCount,
        ApplyAssets
    }
}
