using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace VALVITRA.Tests.Others
{
	public class TorneRexTests
	{
		[Fact]
		public void StartedFromItsFolderItRunsTheUpdater()
		{
			var folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
			var record = Path.Combine(folder, "gup-runs.txt");
			File.Delete(record);

			var torneRex = Process.Start(new ProcessStartInfo("mono", "TorneRex.exe") { WorkingDirectory = folder, UseShellExecute = false });
			Assert.True(torneRex.WaitForExit(20000));
			// The record may appear after TorneRex exits, so it is polled for up to 10 s. The
			// extra 200 ms lets the writer finish.
			for (var i = 0; i < 100 && !File.Exists(record); i++)
			{
				Thread.Sleep(100);
			}

			Thread.Sleep(200);
			Assert.Contains($"GUP ran from {folder}", File.ReadAllText(record));
		}
	}
}
