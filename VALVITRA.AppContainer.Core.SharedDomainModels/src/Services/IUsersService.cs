using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;

namespace VALVITRA.AppContainer.Core.SharedDomainModels.Services
{
    /// <summary>
    /// Stores and retrieves the registered user.
    /// </summary>
    public interface IUsersService
    {
        /// <summary>
        /// gets current registered user
        /// </summary>
        User GetUser();

        /// <summary>
        /// saves registered user
        /// </summary>
        void SaveUser(User user);

        /// <summary>
        /// resets registered user
        /// </summary>
        void ResetUser();
    }
}
