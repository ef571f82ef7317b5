/*
 * Gets, resets and saves the stored user through the users repository, with nothing added.
 */
using VALVITRA.AppContainer.Core.DomainModels.Entities.Account;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;
using VALVITRA.AppContainer.Core.SharedDomainModels.Services;

namespace VALVITRA.AppContainer.Core.DomainServices
{
	public class UsersService : IUsersService
	{
		private readonly IUsersRepository _usersRepository;

		public UsersService(IUsersRepository usersRepository)
		{
			_usersRepository = usersRepository;
		}

		public Core.SharedDomainModels.Entities.User GetUser()
		{
			return _usersRepository.GetUser();
		}

		public void ResetUser()
		{
			_usersRepository.ResetUser();
		}

		public void SaveUser(Core.SharedDomainModels.Entities.User user)
		{
			// Unlike AccountService's SaveCurrentUser, this leaves the account repository's
			// current user untouched.
			_usersRepository.SaveUser(user);
		}
	}
}
