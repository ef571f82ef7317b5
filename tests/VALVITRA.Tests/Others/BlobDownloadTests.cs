using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Xunit;
using ZennoDor;

namespace VALVITRA.Tests.Others
{
	/// <summary>
	/// Two Azurite blob services, at the public and the internal address of the tests' App.config,
	/// each holding its own wall-spec.pdf, and an X display for the save dialog.
	/// </summary>
	public class AzuriteFixture : IDisposable
	{
		// Azurite's well-known development account.
		private const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
		/// <summary>
		/// Every process started here; Dispose kills the ones still running.
		/// </summary>
		private readonly List<Process> _processes = new List<Process>();

		public AzuriteFixture()
		{
			// The save dialog needs an X display. When none is set, a virtual one is started on
			// :97 and this process is pointed at it.
			if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
			{
				_processes.Add(Process.Start(new ProcessStartInfo("Xvfb", ":97 -screen 0 1280x1024x24") { UseShellExecute = false }));
				Environment.SetEnvironmentVariable("DISPLAY", ":97");
			}

			var root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test output folder to the first folder holding node_modules, where
			// the azurite-blob script lives.
			while (!Directory.Exists(Path.Combine(root, "node_modules")))
			{
				root = Path.GetDirectoryName(root);
			}

			Start(root, 10100, "public spec");
			Start(root, 10101, "internal spec");
		}

		private void Start(string root, int port, string content)
		{
			// A fresh storage location for each service, so the two never share blobs and each
			// starts empty.
			var location = Path.Combine(Path.GetTempPath(), "azurite-" + Guid.NewGuid());
			_processes.Add(Process.Start(new ProcessStartInfo(Path.Combine(root, "node_modules/.bin/azurite-blob"),
				$"--blobHost 127.0.0.1 --blobPort {port} --location {location} --silent --skipApiVersionCheck --disableTelemetry") { UseShellExecute = false }));
			// Waits up to 100 × 100 ms = 10 s for the port to accept connections before uploading.
			for (var i = 0; i < 100; i++)
			{
				try { new TcpClient("127.0.0.1", port).Close(); break; }
				catch (SocketException) { Thread.Sleep(100); }
			}

			// Path-style address with the account name. Queue, table and file endpoints are left
			// null.
			var account = new CloudStorageAccount(new StorageCredentials("devstoreaccount1", AccountKey), new Uri($"http://127.0.0.1:{port}/devstoreaccount1"), null, null, null);
			var container = account.CreateCloudBlobClient().GetContainerReference("wallspecspdf");
			// Blob-level public access lets the blobs be read anonymously.
			container.CreateIfNotExists(BlobContainerPublicAccessType.Blob);
			container.GetBlockBlobReference("wall-spec.pdf").UploadText(content);
		}

		public void Dispose()
		{
			_processes.Where(p => !p.HasExited).ToList().ForEach(p => p.Kill());
		}
	}

	public class BlobDownloadTests : IClassFixture<AzuriteFixture>
	{
		/// <summary>
		/// The fixture is taken only so both services are running before any test starts.
		/// </summary>
		public BlobDownloadTests(AzuriteFixture azurite)
		{
		}

		/// <summary>
		/// Depth-first list of every descendant control.
		/// </summary>
		private static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

		/// <summary>
		/// Answers the save dialog as a person would: types a path and presses Save, or presses Cancel.
		/// </summary>
		private static void Download(bool isInternalUser, string answer)
		{
			// A Windows Forms timer ticks on the UI thread, whose message loop keeps running under
			// the modal dialog, so this handler can find and drive it.
			var timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += (sender, e) =>
			{
				var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Save PDF");
				if (dialog == null)
				{
					return;
				}

				// Stopped before clicking, so a later tick cannot act on the same dialog.
				timer.Stop();
				if (answer != null)
				{
					// The file name box first shows the blob name; replacing its text chooses the
					// save path.
					All(dialog).OfType<ComboBox>().First(c => c.Text == "wall-spec.pdf").Text = answer;
				}

				// Captions are compared with the '&' mnemonic marker removed.
				All(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == (answer != null ? "Save" : "Cancel")).PerformClick();
			};
			timer.Start();

			new BlobDownload(isInternalUser).DownloadFile("wall-spec.pdf");
			timer.Dispose();
		}

		[Fact]
		public void TheChosenPathReceivesTheBlobAndCancellingDownloadsNothing()
		{
			var target = Path.Combine(Path.GetTempPath(), "spec-" + Guid.NewGuid() + ".pdf");
			Download(false, target);
			Assert.Equal("public spec", File.ReadAllText(target, Encoding.UTF8));

			File.Delete(target);
			Download(false, null);
			Assert.False(File.Exists(target));
		}

		[Fact]
		public void AnInternalUserReadsFromTheInternalAddress()
		{
			var target = Path.Combine(Path.GetTempPath(), "spec-" + Guid.NewGuid() + ".pdf");
			Download(true, target);
			Assert.Equal("internal spec", File.ReadAllText(target, Encoding.UTF8));
			File.Delete(target);
		}
	}
}
