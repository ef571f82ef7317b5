/*
 * Keeps the signed-in user in two places: the account repository holds the current user for the
 * session, and the users repository holds the copy that the code's comments call the file.
 * GetCurrentUser reads the account slot first and falls back to the file copy, caching what it
 * finds. Register sends the profile to the registration repository, copies the server's answer
 * onto the user, fetches the sales rep, restores the update preferences from the file copy, saves
 * to both places and raises OnLogIn. GetOrFetchSalesRep re-runs this for an already registered
 * user, and the update-snooze and skipped-version methods edit the current user and save it the
 * same way. Errors go to HandleUserException; Register rethrows them, while the other public
 * methods return null or nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Entities;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Account;
using VALVITRA.AppContainer.Core.DomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;
using VALVITRA.AppContainer.Core.SharedDomainModels.Repositories;
using VALVITRA.AppContainer.Core.SharedDomainModels.Services;

namespace VALVITRA.AppContainer.Core.DomainServices
{
	public class AccountService : IAccountService
	{
		private readonly IUsersRepository _usersRepository;
		private readonly IRegistrationRepository _registrationRepository;
		/// <summary>
		/// Holds the session's current user, which GetCurrentUser reads before the users
		/// repository.
		/// </summary>
		private readonly IAccountRepository _accountRepository;
		private readonly IAnalyticsService _aiService;
		private readonly ISettingsRepository _settings;
		private readonly ILoggingRepository _loggingRepository;

		public AccountService(IUsersRepository usersRepository, IRegistrationRepository registrationRepository,
			IAccountRepository accountRepository, IAnalyticsService aiService, ISettingsRepository settings, ILoggingRepository loggingRepository)
		{
			_usersRepository = usersRepository;
			_registrationRepository = registrationRepository;
			_accountRepository = accountRepository;
			_aiService = aiService;
			_settings = settings;
			_loggingRepository = loggingRepository;
		}

		public delegate void LogInStatusChangedEventHandler(object sender, LogInStatusChangedEventArgs e);

		/// <summary>
		/// Raised only by Register, and only after the registered user has been saved.
		/// </summary>
		public event Action OnLogIn;

		public bool IsLoggedIn()
		{
			var user = GetCurrentUser();

			// A user that exists but has an empty Id counts as logged out.
			return user != null && user.Id != Guid.Empty;
		}

		public Core.SharedDomainModels.Entities.User GetCurrentUser()
		{
			try
			{
				var user = _accountRepository.GetCurrentUser();

				// Fallback to the stored copy, for when no user has been set for the session yet.
				if (user == null)
				{
					user = _usersRepository.GetUser();
					if (user != null)
					{
						// Caching the stored user means later calls return it without reading the
						// users repository again.
						_accountRepository.SetCurrentUser(user);
					}
				}

				return user;
			}
			catch (Exception e)
			{
				// A repository failure is logged and looks to callers the same as having no user.
				HandleUserException(e);
				return null;
			}
		}

		public DateTime? GetUpdateSnoozeEndTime()
		{
			var user = GetCurrentUser();
			return user?.SnoozeUpdatesEndTime;
		}

		public bool IsVersionAbandoned(string version)
		{
			var user = GetCurrentUser();
			// A missing user or list gives false; Contains compares the strings exactly.
			return user?.SkippedVersions?.Contains(version) ?? false;
		}

		public void SetUpdateSnoozeEndTime(DateTime snoozeEndTime)
		{
			try
			{
				// With no current user, a blank User is created and saved, so a snooze can be
				// stored before any registration.
				var user = GetCurrentUser() ?? new Core.SharedDomainModels.Entities.User();
				user.SnoozeUpdatesEndTime = snoozeEndTime;

				SaveCurrentUser(user);
			}
			catch (Exception e)
			{
				HandleUserException(e);
			}
		}

		public void AbandonVersionUpdate(string abandonedVersion)
		{
			try
			{
				var user = GetCurrentUser() ?? new Core.SharedDomainModels.Entities.User();
				if (user.SkippedVersions == null)
				{
					user.SkippedVersions = new List<string>();
				}

				// Duplicates are not checked, so abandoning the same version twice stores it
				// twice; IsVersionAbandoned gives the same answer either way.
				user.SkippedVersions.Add(abandonedVersion);

				SaveCurrentUser(user);
			}
			catch (Exception e)
			{
				HandleUserException(e);
			}
		}

		public async Task<SalesRep> GetOrFetchSalesRep()
		{
			try
			{
				//get current user
				var user = _accountRepository.GetCurrentUser();

				// The account slot is read directly rather than through GetCurrentUser, so a user
				// that exists only in the file copy is not refreshed and null is returned.
				if (user != null && user.Id != Guid.Empty)
				{
					try
					{
						// Without an email Register is skipped, since it would throw, and only the
						// sales rep is fetched for the existing profile.
						if (!string.IsNullOrWhiteSpace(user.Email))
						{
							// Re-registering by email refreshes the profile from the server; it
							// replaces user with a new object filled from the server's answer.
							user = await Register(new Core.SharedDomainModels.Entities.User
							{
								Email = user.Email
							});
						}
						var repResponse = await FetchSalesRep(user);
						UpdateUserWithSalesRepData(user, repResponse);
					}
					catch (Exception e)
					{
						// A failed refresh is logged, but the user (unchanged if Register failed)
						// is still merged with the file copy and saved below.
						HandleUserException(e);
					}

					//preserve snooze end time and skipped versions from file
					var fileUser = _usersRepository.GetUser();
					if (fileUser != null)
					{
						user.SnoozeUpdatesEndTime = fileUser.SnoozeUpdatesEndTime;
						user.SkippedVersions = fileUser.SkippedVersions;
					}

					//save and update current user
					SaveCurrentUser(user);
				}

				return user?.SalesRep;
			}
			catch (Exception e)
			{
				HandleUserException(e);
				return null;
			}
		}

		public async Task<Core.SharedDomainModels.Entities.User> Register(Core.SharedDomainModels.Entities.User user)
		{
			try
			{
				if (user == null)
				{
					// Both validation failures pass through this method's own catch, so they are
					// logged and then rethrown to the caller.
					throw new Exception("User is empty");
				}

				if (string.IsNullOrWhiteSpace(user?.Email))
				{
					throw new Exception("User email is empty");
				}

				var request = new RegistrationInfo
				{
					Email = user.Email,
					FirstName = user.FirstName,
					CompanyName = user.CompanyName,
					CompanyPostalCode = user.CompanyPostalCode,
					CompanySize = user.CompanySize,
					Country = user.Country,
					Role = user.Role
				};
				var response = await _registrationRepository.RegisterOrLogIn(request);
				// A null response means nothing was registered: it fails like any other error, so
				// the user is not saved and OnLogIn is not raised.
				if (response != null)
				{
					// Every profile field, the email included, is replaced by the server's value.
					user.Id = response.Id;
					user.CompanyName = response.CompanyName;
					user.CompanyPostalCode = response.CompanyPostalCode;
					user.Role = response.Role;
					user.FirstName = response.FirstName;
					user.CompanySize = response.CompanySize;
					user.Country = response.Country;
					user.Email = response.Email;

					// FetchSalesRep throws when no sales rep comes back, so Register then fails
					// and nothing is saved.
					var repResponse = await FetchSalesRep(user);
					UpdateUserWithSalesRepData(user, repResponse);

					//preserve snooze end time and skipped versions from file
					var fileUser = _usersRepository.GetUser();
					// The server answer has no update preferences, and the passed-in user may be a
					// new object holding only an email, so the file copy restores them.
					if (fileUser != null)
					{
						user.SnoozeUpdatesEndTime = fileUser.SnoozeUpdatesEndTime;
						user.SkippedVersions = fileUser.SkippedVersions;
					}

					SaveCurrentUser(user);
				}
				else
				{
					throw new Exception("Registration returned no data");
				}

				OnLogIn?.Invoke();
				return user;
			}
			catch (Exception e)
			{
				HandleUserException(e);
				// The bare throw keeps the original stack trace after logging.
				throw;
			}
		}

		/// <summary>
		/// Builds the request from the company name, postal code, user Id and the app identifier in
		/// settings; a null answer becomes an exception.
		/// </summary>
		private async Task<SalesRep> FetchSalesRep(Core.SharedDomainModels.Entities.User user)
		{
			try
			{
				var request = new SalesRepInfo()
				{
					FirmName = user.CompanyName,
					FirmPostalCode = user.CompanyPostalCode,
					UserId = user.Id.ToString(),
					ProductName = _settings.AppIdentifier
				};

				var repResponse = await _registrationRepository.GetSalesRep(request);

				if (repResponse != null)
				{
					return repResponse;
				}

				throw new Exception("Could not retrieve sales rep information");
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Copies the fields into a new SalesRep so the user does not share the response object; it
		/// does nothing if either argument is null.
		/// </summary>
		private void UpdateUserWithSalesRepData(Core.SharedDomainModels.Entities.User user, SalesRep repResponse)
		{
			if (user != null && repResponse != null)
			{
				user.SalesRep = new SalesRep
				{
					Email = repResponse.Email,
					Name = repResponse.Name,
					PhoneNumber = repResponse.PhoneNumber,
					PhotoUrl = repResponse.PhotoUrl,
					SalesRegion = repResponse.SalesRegion,
					SalesTerritory = repResponse.SalesTerritory,
				};
				user.Engaged = repResponse.EngagedUser;
			}
		}

		private void SaveCurrentUser(Core.SharedDomainModels.Entities.User user)
		{
			// The file copy is written first, so if SaveUser throws, the session's current user is
			// left unchanged.
			_usersRepository.SaveUser(user);
			_accountRepository.SetCurrentUser(user);
		}

		private void HandleUserException(Exception e)
		{
			// Each error is reported twice, to analytics and to the log.
			_aiService.TrackException(e);
			_loggingRepository.LogError(e);
		}
	}
}
