using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Common.Enums;
using VALVITRA.AppContainer.Core.DomainModels.Entities;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Account;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback;
using VALVITRA.AppContainer.Core.DomainServices;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;
using VALVITRA.AppContainer.Infrastructure.Common;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.FeedbackAPI;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.Logging.nLog;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.RegistrationAPI;

/// <summary>
/// Puts the app-service container together and runs each of its jobs once against the API at the
/// address given: AppContainer.exe http://127.0.0.1:5080 app-identifier
/// </summary>
internal static class Program
{
	/// <summary>
	/// args[0] is the API base address and args[1] the app identifier; with fewer arguments this
	/// throws before anything runs.
	/// </summary>
	private static async Task Main(string[] args)
	{
		var settingsRepository = new SettingsRepository();
		var settings = new SettingsService(settingsRepository);
		// Settings are saved first, ahead of every service and call below.
		settings.SaveSettings(new ContainerSettings { ApiBaseUrl = args[0], AppIdentifier = args[1], ApplicationVersionNumber = "2.0.0", EnableProductUpdates = true });
		var loggingRepository = new NLogRepository();
		var logging = new LoggingService(loggingRepository);
		var accountRepository = new AccountRepository();
		var analyticsRepository = new AppInsightsRepository(settingsRepository);
		var analytics = new AnalyticsService(analyticsRepository, accountRepository, settings, logging);
		var registrationRepository = new RegistrationRepository(loggingRepository, settingsRepository);
		var usersRepository = new UsersRepository(settingsRepository);
		var account = new AccountService(usersRepository, registrationRepository, accountRepository, analytics, settingsRepository, loggingRepository);
		var folders = new FolderUtilitiesService(new FolderUtilitiesRepository());
		var registration = new RegistrationService(analytics, registrationRepository, logging, folders);
		var caching = new DataCachingService(analytics, loggingRepository, registrationRepository, new DataCachingRepository(settingsRepository), settingsRepository);
		var feedback = new FeedbackService(new FeedbackRepository());
		var common = new CommonService(analyticsRepository, loggingRepository, registrationRepository);

		Console.WriteLine($"Settings: {settings.ApiBaseUrl} {settings.AppIdentifier}, users file {settings.UsersPath}");
		Console.WriteLine($"Firms: {string.Join(", ", (await registration.GetFirms()).Select(f => f.Name))}");
		Console.WriteLine($"Roles: {string.Join(", ", (await registration.GetRoles()).Select(r => r.Name))}");

		var user = await account.Register(new User { Email = "ana@example.com", FirstName = "Ana", CompanyName = "Northwind Architects", CompanyPostalCode = "02110" });
		Console.WriteLine($"Registered {user.Email} as {user.Id}; logged in: {account.IsLoggedIn()}; sales rep {user.SalesRep?.Name} {user.SalesRep?.PhoneNumberDisplayText}");
		account.SetUpdateSnoozeEndTime(DateTime.Now.AddDays(1));
		account.AbandonVersionUpdate("2.1.0");
		// A fresh UsersService over the same repository reads back what the two calls above
		// stored.
		Console.WriteLine($"Stored user: snoozed until {new UsersService(usersRepository).GetUser().SnoozeUpdatesEndTime}, 2.1.0 skipped: {account.IsVersionAbandoned("2.1.0")}");
		Console.WriteLine($"Sales rep fetched again: {(await account.GetOrFetchSalesRep())?.Email}");

		var update = await registration.CheckForProductUpdateAsync(new ProductVersionInfo { ProductName = "VALVITRA", ProductVersion = "2.0.0" });
		Console.WriteLine($"Update: outdated {update.IsOutdated}, latest {update.LatestVersion} at {update.LatestInstallerUrl}");
		// The installer address comes from the update check above, so that check has to succeed
		// first.
		Console.WriteLine($"Installer saved to {await registration.DownloadAndSaveUpdateMSI(update.LatestInstallerUrl, null, CancellationToken.None)}");

		// This is subscribed before the caching calls so their messages print; messages without
		// display text are skipped.
		caching.OnActionHappened += info => { if (info.DisplayMessage != null) Console.WriteLine($"  caching {info.OperationType}: {info.DisplayMessage}"); };
		// Interpolated values are evaluated left to right, so the check, the test and the apply
		// run in that order.
		Console.WriteLine($"Asset check: {await caching.CheckForUpdatesAsync("2022")}; to apply: {await caching.AreUpdatesAvailableToApply()}; applied: {await caching.ApplyUpdates()}");
		// Version "2022" is the one checked above and read back below.
		await caching.AddCachingInfo(new CachingInfo { Id = Guid.NewGuid(), Version = "2022", LastCheckedAt = DateTime.Now, Success = true });
		Console.WriteLine($"Caching info for 2022 checked at {(await caching.GetCachingInfo("2022"))?.LastCheckedAt}");

		Console.WriteLine($"Feedback products: {string.Join(", ", (await feedback.GetProducts()).Select(p => p.Name))}; types: {(await feedback.GetFeedbackTypes()).Count}; follow-ups: {(await feedback.GetFollowUpTypes()).Count}; extensions: {string.Join(" ", await feedback.GetAcceptableFileExtensions())}");
		var file = Path.Combine(Path.GetTempPath(), "valvitra-feedback.txt");
		File.WriteAllText(file, "Wall layers look right.");
		// With no synchronization context, Progress posts each report to the thread pool, so
		// upload lines can print after later output.
		var attachment = await feedback.UploadAttachment(file, new Progress<double>(p => Console.WriteLine($"  upload {p:0}%")), CancellationToken.None);
		Console.WriteLine($"Uploaded attachment {attachment.FeedbackAttachmentId} {attachment.FileName}");
		Console.WriteLine($"Feedback submitted: {await feedback.SubmitFeedback(new FeedbackInfo { Description = "Works well", ProductId = 1, FeedbackTypeId = 3, FollowUpTypeId = 3, UserGuid = user.Id, AttachmentIds = new[] { attachment.FeedbackAttachmentId }.ToList() })}");
		// The second upload exists only to be deleted; the feedback above keeps only the first.
		var extra = await feedback.UploadAttachment(file, new Progress<double>(), CancellationToken.None);
		await feedback.DeleteAttachment(extra.FeedbackAttachmentId);
		Console.WriteLine($"Attachment {extra.FeedbackAttachmentId} deleted");

		Console.WriteLine($"Report: {await common.GetReportAsync(ReportTypes.FBBudgetaryPricing, ReportFormats.PDF, "{\"Walls\":12,\"Floors\":3}")}");
		Console.WriteLine($"Folders: downloads {folders.GetPath(KnownFolder.Downloads)}, default user's {folders.GetPath(KnownFolder.Downloads, true)}");

		analytics.StartTaskTimer("Example");
		analytics.TrackEvent("Example run");
		analytics.StopTaskTimer("Example");
		// The event and timer are recorded before the session is ended and flushed.
		analytics.EndSessionAndFlush();
		logging.LogInformation("Example finished");
		Console.WriteLine($"Analytics session ended; log written under {Directory.GetCurrentDirectory()}/logs");
	}
}
