using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VALVITRA.AppContainer.Core.DomainModels.Entities;
using VALVITRA.AppContainer.Core.DomainServices;
using VALVITRA.AppContainer.Infrastructure.Common;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.FeedbackAPI;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.Logging.nLog;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.RegistrationAPI;
using Xunit;

namespace VALVITRA.Tests.AppContainer
{
	/// <summary>
	/// The container put together as its example does, against the API stand-in on a free local port.
	/// </summary>
	public class ContainerFixture : IDisposable
	{
		/// <summary>
		/// Assets and app identifier take a new GUID per fixture, so two runs never share a folder
		/// or a cache path.
		/// </summary>
		public readonly ApiServer.ApiServer Server;
		public readonly string AssetsFolder = Path.Combine(Path.GetTempPath(), "valvitra-assets-" + Guid.NewGuid());
		public readonly string AppIdentifier = "tests-" + Guid.NewGuid();
		public readonly SettingsRepository SettingsRepository = new SettingsRepository();
		public readonly SettingsService Settings;
		public readonly NLogRepository LoggingRepository = new NLogRepository();
		public readonly AccountRepository AccountRepository = new AccountRepository();
		public readonly AppInsightsRepository AnalyticsRepository;
		public readonly AnalyticsService Analytics;
		public readonly RegistrationRepository RegistrationRepository;
		public readonly UsersRepository UsersRepository;
		public readonly AccountService Account;
		public readonly RegistrationService Registration;
		public readonly FolderUtilitiesService Folders = new FolderUtilitiesService(new FolderUtilitiesRepository());
		public readonly DataCachingService Caching;
		public readonly FeedbackService Feedback = new FeedbackService(new FeedbackRepository());
		public readonly CommonService Common;

		public ContainerFixture()
		{
			Directory.CreateDirectory(AssetsFolder);
			Server = new ApiServer.ApiServer(FreePort(), AssetsFolder);
			Server.Start();
			// Set before the Application Insights repository is built below, so its ingestion
			// endpoint is the local server.
			Environment.SetEnvironmentVariable("APPLICATIONINSIGHTS_CONNECTION_STRING", $"InstrumentationKey=11111111-2222-3333-4444-555555555555;IngestionEndpoint={Server.BaseUrl}/");

			Settings = new SettingsService(SettingsRepository);
			Apply();
			var logging = new LoggingService(LoggingRepository);
			AnalyticsRepository = new AppInsightsRepository(SettingsRepository);
			Analytics = new AnalyticsService(AnalyticsRepository, AccountRepository, Settings, logging);
			RegistrationRepository = new RegistrationRepository(LoggingRepository, SettingsRepository);
			UsersRepository = new UsersRepository(SettingsRepository);
			Account = new AccountService(UsersRepository, RegistrationRepository, AccountRepository, Analytics, SettingsRepository, LoggingRepository);
			Registration = new RegistrationService(Analytics, RegistrationRepository, logging, Folders);
			Caching = new DataCachingService(Analytics, LoggingRepository, RegistrationRepository, new DataCachingRepository(SettingsRepository), SettingsRepository);
			Common = new CommonService(AnalyticsRepository, LoggingRepository, RegistrationRepository);
		}

		/// <summary>
		/// Binding to port 0 lets the OS pick a free loopback port; the listener is stopped so the
		/// server can bind that port.
		/// </summary>
		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// The settings are process-wide, so each test puts the container's back.
		/// </summary>
		public void Apply(string apiBaseUrl = null)
		{
			Settings.SaveSettings(new ContainerSettings { ApiBaseUrl = apiBaseUrl ?? Server.BaseUrl, AppIdentifier = AppIdentifier, ApplicationVersionNumber = "2.0.0" });
		}

		public string CachePath => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/VALVITRA/data-caching/" + AppIdentifier;

		/// <summary>
		/// The server is disposed first so it is done with the assets folder before the folder is
		/// deleted.
		/// </summary>
		public void Dispose()
		{
			Server.Dispose();
			Directory.Delete(AssetsFolder, true);
			// The cache folder exists only if a test cached data, so its deletion is guarded.
			if (Directory.Exists(CachePath))
			{
				Directory.Delete(CachePath, true);
			}
		}
	}

	/// <summary>
	/// xUnit builds one ContainerFixture for every test in the "Container" collection and doesn't
	/// run those tests in parallel, which the process-wide settings need.
	/// </summary>
	[CollectionDefinition("Container")]
	public class ContainerCollection : ICollectionFixture<ContainerFixture>
	{
	}
}
