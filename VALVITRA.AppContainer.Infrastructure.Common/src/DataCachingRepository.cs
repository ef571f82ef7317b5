using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Infrastructure.Common
{
    /// <summary>
    /// Keeps the caching records as a JSON list in the settings' CachingInfoPath.
    /// </summary>
    public class DataCachingRepository : IDataCachingRepository
    {
        private readonly ISettingsRepository _settingsRepository;

        public DataCachingRepository(ISettingsRepository settingsRepository)
        {
            _settingsRepository = settingsRepository;
        }

        public Task AddCachingInfo(CachingInfo info, List<CachingInfo> data)
        {
            return UpdateCachingInfo(info, data);
        }

        /// <summary>
        /// Writes the list given with the record added, or replacing the one of the same Id.
        /// </summary>
        public Task UpdateCachingInfo(CachingInfo info, List<CachingInfo> data)
        {
            var records = data.Where(r => r.Id != info.Id).ToList();
            records.Add(info);
            JsonFile.Write(_settingsRepository.CachingInfoPath, records);
            return Task.CompletedTask;
        }

        public async Task<CachingInfo> GetCachingInfo(string version)
        {
            return (await GetData())?.LastOrDefault(r => r.Version == version);
        }

        public Task<List<CachingInfo>> GetData()
        {
            return Task.FromResult(JsonFile.Read<List<CachingInfo>>(_settingsRepository.CachingInfoPath));
        }
    }
}
