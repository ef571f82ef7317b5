using System.IO;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Infrastructure.Common
{
    /// <summary>
    /// Stores the user as JSON in the settings' UsersPath.
    /// </summary>
    public class UsersRepository : IUsersRepository
    {
        private readonly ISettingsRepository _settingsRepository;

        public UsersRepository(ISettingsRepository settingsRepository)
        {
            _settingsRepository = settingsRepository;
        }

        public User GetUser()
        {
            // Returns null until a user has been saved, because JsonFile.Read gives the default
            // for a missing file.
            return JsonFile.Read<User>(_settingsRepository.UsersPath);
        }

        public void SaveUser(User user)
        {
            JsonFile.Write(_settingsRepository.UsersPath, user);
        }

        public void ResetUser()
        {
            // File.Delete does not throw when only the file is missing, so a second reset passes,
            // but a missing folder still throws.
            File.Delete(_settingsRepository.UsersPath);
        }
    }
}
