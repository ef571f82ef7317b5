/*
 * Account contract covering login state and a login event, the current user, async registration
 * and sales rep lookup, and storage for update snooze times and abandoned versions.
 */
using System;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Services
{
    public interface IAccountService
    {
        event Action OnLogIn;

        bool IsLoggedIn();

        User GetCurrentUser();

        Task<User> Register(User user);

        Task<SalesRep> GetOrFetchSalesRep();

        DateTime? GetUpdateSnoozeEndTime();

        void SetUpdateSnoozeEndTime(DateTime snoozeEndTime);

        void AbandonVersionUpdate(string version);

        bool IsVersionAbandoned(string version);
    }
}
