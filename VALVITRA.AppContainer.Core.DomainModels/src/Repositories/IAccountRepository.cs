/*
 * Holds the current user, which can be set, read or cleared, and returns sales-rep and user
 * properties as string pairs.
 */
using System.Collections.Generic;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.DomainModels.Repositories
{
    public interface IAccountRepository
    {
        void SetCurrentUser(User user);

        User GetCurrentUser();

        IDictionary<string, string> GetSalesRepAndUserProperties();

        void ClearCurrentUser();
    }
}
