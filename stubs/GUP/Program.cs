// Plain stand-in for GUP.exe, the outside updater program that TorneRex starts: it only records that
// it ran, with its folder, its working folder and its arguments, in gup-runs.txt beside itself.
using System;
using System.IO;

namespace GUP
{
	internal static class Program
	{
		private static void Main(string[] args)
		{
			var folder = AppDomain.CurrentDomain.BaseDirectory;
			var record = $"{DateTime.Now:O} GUP ran from {folder} in {Environment.CurrentDirectory} with [{string.Join(" ", args)}]";
			File.AppendAllText(Path.Combine(folder, "gup-runs.txt"), record + Environment.NewLine);
			Console.WriteLine(record);
		}
	}
}
