using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VALVITRA.AppContainer.Core.DomainModels.Common.Enums;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Account;
using VALVITRA.AppContainer.Core.DomainModels.Entities.Feedback;
using VALVITRA.AppContainer.Core.SharedDomainModels.Entities;
using VALVITRA.AppContainer.Core.SharedDomainModels.Enums;
using VALVITRA.AppContainer.Infrastructure.ExternalServices.Logging.nLog;
using Xunit;

namespace VALVITRA.Tests.AppContainer
{
	/// <summary>
	/// Tests in the "Container" collection share one fixture, so a user or settings written by one
	/// test are still there in later ones.
	/// </summary>
	[Collection("Container")]
	public class ContainerJobTests
	{
		private readonly ContainerFixture _container;

		public ContainerJobTests(ContainerFixture container)
		{
			_container = container;
			// Apply() with no argument is how each test returns from a redirected server, so
			// calling it here starts every test from that state.
			_container.Apply();
		}

		/// <summary>
		/// Progress&lt;T&gt; posts reports to the captured context or the thread pool, so they
		/// could arrive after the awaited call returns. This one runs the callback inline, so the
		/// lists are complete when the assertions read them.
		/// </summary>
		private class SyncProgress<T> : IProgress<T>
		{
			private readonly Action<T> _report;
			public SyncProgress(Action<T> report) { _report = report; }
			public void Report(T value) => _report(value);
		}

		/// <summary>
		/// A local server that answers every request with the one envelope it is given.
		/// </summary>
		private static HttpListener AnsweringWith(string envelope, out string url)
		{
			url = $"http://127.0.0.1:{ContainerFixture.FreePort()}";
			var listener = new HttpListener();
			listener.Prefixes.Add(url + "/");
			listener.Start();
			// Runs until the caller's using block disposes the listener. The pending
			// GetContextAsync then throws, which ends the loop, and nothing observes that
			// exception.
			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					var context = await listener.GetContextAsync();
					// Every request gets the same body, whatever its path or method.
					var body = Encoding.UTF8.GetBytes(envelope);
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
			return listener;
		}

		[Fact]
		public async Task RegisterThenLogInKeepsTheIdSnoozeAndSkippedVersionsInTheUserFile()
		{
			// Company name and postal code are sent only here. The later login passes just an
			// email and must still get them back from the user file.
			var user = await _container.Account.Register(new User { Email = "ana@example.com", FirstName = "Ana", CompanyName = "Unknown Firm", CompanyPostalCode = "94110" });
			Assert.True(_container.Account.IsLoggedIn());
			Assert.Equal("Sam Ortiz", user.SalesRep.Name);

			var snooze = new DateTime(2030, 1, 2, 3, 4, 5);
			_container.Account.SetUpdateSnoozeEndTime(snooze);
			_container.Account.AbandonVersionUpdate("2.1.0");
			Assert.Contains("\"2.1.0\"", File.ReadAllText(_container.SettingsRepository.UsersPath));

			_container.AccountRepository.ClearCurrentUser();
			// ClearCurrentUser forgets who is logged in but keeps the user file. The upper-case
			// email must still match the stored user and return the same Id.
			var again = await _container.Account.Register(new User { Email = "ANA@example.com" });
			Assert.Equal(user.Id, again.Id);
			Assert.Equal("Unknown Firm", again.CompanyName);
			Assert.Equal(snooze, _container.Account.GetUpdateSnoozeEndTime());
			Assert.True(_container.Account.IsVersionAbandoned("2.1.0"));
			Assert.Equal("sam.ortiz@example.com", (await _container.Account.GetOrFetchSalesRep()).Email);

			var logIns = 0;
			_container.Account.OnLogIn += () => logIns++;
			// A success envelope whose Data is null must count as a failure. Register throws,
			// OnLogIn is not raised, and the cached sales rep is still served.
			using (AnsweringWith("{\"Success\":true,\"Data\":null}", out var emptyServer))
			{
				_container.Apply(emptyServer);
				await Assert.ThrowsAsync<Exception>(() => _container.Account.Register(new User { Email = "ana@example.com" }));
				Assert.Equal(0, logIns);
				Assert.Equal("sam.ortiz@example.com", (await _container.Account.GetOrFetchSalesRep()).Email);
			}
			// The failed attempt must not have overwritten the stored user or its company.
			_container.Apply();
			Assert.Contains("\"Unknown Firm\"", File.ReadAllText(_container.SettingsRepository.UsersPath));
			Assert.Equal(user.Id, _container.Account.GetCurrentUser().Id);
		}

		[Fact]
		public async Task RegistrationListsFindsTheRepAndDownloadsTheInstallerUnderATemporaryName()
		{
			Assert.Contains((await _container.Registration.GetFirms()), f => f.Name == "Harbor Build Co");
			Assert.Equal(3, (await _container.Registration.GetRoles()).Count);
			// The firm name is given in lower case, so the lookup must ignore case.
			Assert.Equal("Dana Reyes", (await _container.Registration.GetSalesRep(new SalesRepInfo { FirmName = "northwind architects" })).Name);
			Assert.False((await _container.Registration.CheckForProductUpdateAsync(new ProductVersionInfo { ProductName = "VALVITRA", ProductVersion = "2.1.0" })).IsOutdated);
			var update = await _container.Registration.CheckForProductUpdateAsync(new ProductVersionInfo { ProductName = "VALVITRA", ProductVersion = "2.0.5" });
			Assert.True(update.IsOutdated);

			var final = _container.Registration.GenerateDownloadFilePath(update.LatestInstallerUrl);
			// Removes a file left by an earlier run, so the download below really writes it.
			File.Delete(final);
			var onlyTemporary = new List<bool>();
			// Each progress report records whether only the ".__tmp" file exists at that moment.
			// The final name may appear only once the download has finished.
			var saved = await _container.Registration.DownloadAndSaveUpdateMSI(update.LatestInstallerUrl,
				new SyncProgress<double?>(p => onlyTemporary.Add(File.Exists(final + ".__tmp") && !File.Exists(final))), CancellationToken.None);

			Assert.Equal(final, saved);
			Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetDirectoryName(saved));
			Assert.NotEmpty(onlyTemporary);
			Assert.All(onlyTemporary, Assert.True);
			Assert.StartsWith("Stand-in installer", File.ReadAllText(saved));

			// Downloading again when the final file already exists returns the same path and
			// leaves no temporary file.
			Assert.Equal(final, await _container.Registration.DownloadAndSaveUpdateMSI(update.LatestInstallerUrl, null, CancellationToken.None));
			Assert.StartsWith("Stand-in installer", File.ReadAllText(saved));
			Assert.False(File.Exists(final + ".__tmp"));
			File.Delete(saved);
		}

		[Fact]
		public async Task DataCachingDownloadsToTheBufferAppliesAndRollsBackAFailedApply()
		{
			var assets = _container.AssetsFolder;
			Directory.CreateDirectory(Path.Combine(assets, "2022"));
			File.WriteAllText(Path.Combine(assets, "floor.txt"), "v1");
			File.WriteAllText(Path.Combine(assets, "2022", "wall.txt"), "wall");
			var messages = new List<LogInfo>();
			_container.Caching.OnActionHappened += messages.Add;

			var ok = await _container.Caching.CheckForUpdatesAsync("2022");
			Assert.True(ok, string.Join("\n", messages.Select(m => m.Message)));
			// Two items at first: floor.txt and 2022/wall.txt.
			Assert.Contains(messages, m => m.OperationType == DataCachingOperationTypes.DownloadableItemsCount && m.DisplayMessage == "2");
			Assert.True(await _container.Caching.AreUpdatesAvailableToApply());
			Assert.True(await _container.Caching.ApplyUpdates());
			Assert.Equal("wall", File.ReadAllText(_container.CachePath + "/2022/wall.txt"));
			Assert.False(await _container.Caching.AreUpdatesAvailableToApply());

			// A second check with nothing changed must leave nothing to apply.
			Assert.True(await _container.Caching.CheckForUpdatesAsync("2022"));
			Assert.False(await _container.Caching.AreUpdatesAvailableToApply());

			File.WriteAllText(Path.Combine(assets, "floor.txt"), "v2");
			// Moving the write time an hour ahead makes floor.txt newer than the cached copy, even
			// when the test runs within the file system's timestamp resolution.
			File.SetLastWriteTime(Path.Combine(assets, "floor.txt"), DateTime.Now.AddHours(1));
			File.WriteAllText(Path.Combine(assets, "new.txt"), "new");
			Directory.CreateDirectory(Path.Combine(assets, "sub"));
			File.WriteAllText(Path.Combine(assets, "sub", "conflict.txt"), "c");
			// A directory where the file sub/conflict.txt must land makes the apply fail part-way.
			// It must roll back: floor.txt keeps "v1" and new.txt is not created.
			Directory.CreateDirectory(_container.CachePath + "/sub/conflict.txt");

			Assert.True(await _container.Caching.CheckForUpdatesAsync("2022"));
			Assert.False(await _container.Caching.ApplyUpdates());
			Assert.Equal("v1", File.ReadAllText(_container.CachePath + "/floor.txt"));
			Assert.False(File.Exists(_container.CachePath + "/new.txt"));

			// With a buffered file missing, a retried apply also fails and still leaves no partial
			// result.
			File.Delete(_container.CachePath + "/buffer/floor.txt");
			Assert.False(await _container.Caching.ApplyUpdates());
			Assert.False(File.Exists(_container.CachePath + "/new.txt"));

			Assert.True(await _container.Caching.CheckForUpdatesAsync("2022", forceToUpdateAll: true));
			var forcedLog = _container.LoggingRepository.LogFilePath;
			_container.LoggingRepository.LogFilePath = null;
			// The part after the last backslash is the log's file name, which must contain no
			// colon, since Windows forbids colons in file names.
			Assert.DoesNotContain(":", forcedLog.Substring(forcedLog.LastIndexOf('\\')));

			var info = new CachingInfo { Id = Guid.NewGuid(), Version = "2022", LastCheckedAt = DateTime.Now };
			await _container.Caching.AddCachingInfo(info);
			info.Success = true;
			await _container.Caching.UpdateCachingInfo(info);
			Assert.True((await _container.Caching.GetCachingInfo("2022")).Success);
			Assert.Null(await _container.Caching.GetCachingInfo("2019"));
		}

		[Fact]
		public async Task FeedbackListsAreCachedAndAttachmentsUploadSubmitAndDelete()
		{
			// Assert.Same proves the second call returns the cached list instead of fetching
			// again.
			Assert.Same(await _container.Feedback.GetProducts(), await _container.Feedback.GetProducts());
			Assert.Same(await _container.Feedback.GetFeedbackTypes(), await _container.Feedback.GetFeedbackTypes());
			Assert.Equal(FollowUpTypes.Call, (await _container.Feedback.GetFollowUpTypes())[1].FollowUpId);
			Assert.Contains(".txt", await _container.Feedback.GetAcceptableFileExtensions());

			var file = Path.Combine(Path.GetTempPath(), "feedback-" + Guid.NewGuid() + ".txt");
			// 20000 bytes is enough for the upload to report progress more than once, ending at
			// 100.
			File.WriteAllText(file, new string('x', 20000));
			var progress = new List<double>();
			var attachment = await _container.Feedback.UploadAttachment(file, new SyncProgress<double>(progress.Add), CancellationToken.None);
			Assert.Equal(Path.GetFileName(file), attachment.FileName);
			Assert.Equal(100, progress.Last());
			Assert.True(progress.Count > 1);

			var submitted = await _container.Feedback.SubmitFeedback(new FeedbackInfo { Description = "Good", ProductId = 2, FeedbackTypeId = 3, AttachmentIds = new List<int> { attachment.FeedbackAttachmentId } });
			Assert.Contains("\"FeedbackId\"", submitted.ToString());

			await _container.Feedback.DeleteAttachment(attachment.FeedbackAttachmentId);
			// Deleting twice surfaces the server's error text as the exception message.
			var error = await Assert.ThrowsAsync<Exception>(() => _container.Feedback.DeleteAttachment(attachment.FeedbackAttachmentId));
			Assert.Equal("Attachment not found.", error.Message);
			File.Delete(file);
		}

		[Fact]
		public async Task AnalyticsStartsASessionAndItsEventsReachTheIngestionEndpoint()
		{
			_container.Analytics.TrackEvent("Opened wall library", new Dictionary<string, string> { ["Source"] = "ribbon" });
			_container.Analytics.StartTaskTimer("Insert");
			_container.Analytics.StopTaskTimer("Insert");
			_container.Analytics.StopLoadingPage("Library");
			_container.Analytics.EndSessionAndFlush();

			var names = new List<string>();
			// Telemetry is sent in the background, so this polls up to 50 × 100 ms = 5 s for
			// "Session End".
			for (var i = 0; i < 50 && !names.Contains("Session End"); i++)
			{
				await Task.Delay(100);
				// The list is filled from another thread, so it is read under a lock on the list.
				lock (_container.Server.Telemetry) { names = _container.Server.Telemetry.Select(t => (string)t["data"]["baseData"]["name"]).ToList(); }
			}

			// Starting at the first "Session Start" skips earlier events. The task timer is
			// reported as "TaskTimer" and the page load under its page name.
			Assert.Equal(new[] { "Session Start", "Opened wall library", "TaskTimer", "Library", "Session End" }, names.Skip(names.IndexOf("Session Start")).Take(5));
			var opened = _container.Server.Telemetry.First(t => (string)t["data"]["baseData"]["name"] == "Opened wall library");
			Assert.Equal("ribbon", (string)opened["data"]["baseData"]["properties"]["Source"]);
			Assert.Equal("2.0.0", (string)opened["data"]["baseData"]["properties"]["AppVersion"]);
			Assert.NotNull((string)opened["tags"]["ai.session.id"]);
		}

		[Fact]
		public async Task LoggingWritesItsFileAndTheReportIsBuiltFromTheContent()
		{
			var log = Path.Combine(Path.GetTempPath(), "valvitra-" + Guid.NewGuid() + ".txt");
			var logger = new NLogRepository { LogFilePath = log };
			logger.LogInformation("wall inserted");
			// Verbose is below the logger's level and must not reach the file.
			logger.LogVerbose("not written");
			// NLog may buffer writes, so the log is flushed before the file is read.
			NLog.LogManager.Flush();
			var text = File.ReadAllText(log);
			Assert.Contains("Info | wall inserted", text);
			Assert.DoesNotContain("not written", text);

			var report = await _container.Common.GetReportAsync(ReportTypes.FBBudgetaryPricing, ReportFormats.Excel, "{\"Walls\":12}");
			Assert.Contains("Walls: 12", report);
		}

		[Fact]
		public void FolderPathsResolveForTheCurrentAndTheDefaultUser()
		{
			Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _container.Folders.GetPath(KnownFolder.LocalApplicationData));
			var downloads = _container.Folders.GetPath(KnownFolder.Downloads);
			// true asks for the default user's folder, which sits under a folder named "Default".
			var defaultDownloads = _container.Folders.GetPath(KnownFolder.Downloads, true);
			Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads"), downloads);
			Assert.NotEqual(downloads, defaultDownloads);
			Assert.Equal(Path.Combine("Default", "Downloads"), Path.Combine(Path.GetFileName(Path.GetDirectoryName(defaultDownloads)), Path.GetFileName(defaultDownloads)));
		}

		[Fact]
		public async Task AnErrorInTheEnvelopeOrANonJsonFailureThrowsAndACancelledDownloadLeavesNoFile()
		{
			// A missing email is rejected with this message.
			var error = await Assert.ThrowsAsync<Exception>(() => _container.Registration.RegisterOrLogIn(new RegistrationInfo { FirstName = "No email" }));
			Assert.Equal("Email is required.", error.Message);

			// An unknown path gives a failure that is not JSON and is reported as a communication
			// error. A JSON envelope with Success false gives a different message.
			_container.Apply(_container.Server.BaseUrl + "/elsewhere");
			error = await Assert.ThrowsAsync<Exception>(() => _container.Registration.GetFirms());
			Assert.Equal("Could not communicate with Ceiling Technix™ API.", error.Message);
			using (AnsweringWith("{\"Success\":false}", out var failing))
			{
				_container.Apply(failing);
				error = await Assert.ThrowsAsync<Exception>(() => _container.Registration.GetFirms());
				Assert.Equal("Error communicating with API", error.Message);
			}
			_container.Apply();

			// The token is already cancelled, so the call must throw and create nothing at target.
			var target = Path.Combine(Path.GetTempPath(), "cancelled-" + Guid.NewGuid() + ".msi");
			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _container.RegistrationRepository.DownloadFileToDisk(
				_container.Server.BaseUrl + "/downloads/VALVITRA-Setup-2.1.0.msi", target, null, new CancellationToken(true)));
			Assert.False(File.Exists(target));
		}
	}
}
