/*
 * Persists a single User, which can be read, saved or reset.
 */
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.DomainModels.Repositories
{
    public interface IUsersRepository
    {
        User GetUser();
        void SaveUser(User user);
        void ResetUser();
    }
}
