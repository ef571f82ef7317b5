using System.Collections.Generic;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;
using VALVITRA.AppContainer.Core.SharedDomainModels.Extensions;

namespace VALVITRA.AppContainer.Infrastructure.Common
{
    /// <summary>
    /// Keeps the current user in memory for the session.
    /// </summary>
    public class AccountRepository : IAccountRepository
    {
        private User _currentUser;

        public void SetCurrentUser(User user)
        {
            _currentUser = user;
        }

        public User GetCurrentUser()
        {
            return _currentUser;
        }

        /// <summary>
        /// A new dictionary on every call, with every key present even when no user is set.
        /// </summary>
        public IDictionary<string, string> GetSalesRepAndUserProperties()
        {
            // Read once into a local so that every entry comes from the same user, even if
            // SetCurrentUser runs meanwhile.
            var user = _currentUser;
            var rep = user?.SalesRep;

            // Fourteen keys, nine for the user and five for the sales rep. With no user set, every
            // value starts as null.
            return new Dictionary<string, string>
            {
                ["User ID"] = user?.Id.ToString(),
                ["User Email"] = user?.Email,
                ["User First Name"] = user?.FirstName,
                ["Company Name"] = user?.CompanyName,
                ["Company Size"] = user?.CompanySize,
                ["Company Postal Code"] = user?.CompanyPostalCode,
                ["Country"] = user?.Country,
                ["Role"] = user?.Role,
                ["Engaged"] = user?.Engaged,
                ["Sales Rep Name"] = rep?.Name,
                ["Sales Rep Email"] = rep?.Email,
                ["Sales Rep Phone Number"] = rep?.PhoneNumber,
                ["Sales Rep Territory"] = rep?.SalesTerritory,
                ["Sales Rep Region"] = rep?.SalesRegion,
            }.Sanitized();
        }

        /// <summary>
        /// Afterwards GetCurrentUser returns null until SetCurrentUser is called again.
        /// </summary>
        public void ClearCurrentUser()
        {
            _currentUser = null;
        }
    }
}
