/*
 * Stores CachingInfo records looked up by a version string, where adding and updating take a
 * record along with a list of records.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.DomainModels.Repositories
{
    public interface IDataCachingRepository
    {
        Task AddCachingInfo(CachingInfo info, List<CachingInfo> data);
        Task UpdateCachingInfo(CachingInfo info, List<CachingInfo> data);
        Task<CachingInfo> GetCachingInfo(string version);
        Task<List<CachingInfo>> GetData();
    }
}
