using System;
using ZennoDor;

/// <summary>
/// Downloads a wall-spec PDF through BlobDownload's save dialog:
/// BlobDownload.exe wall-spec.pdf [internal]
/// </summary>
internal static class Program
{
	[STAThread]
	private static void Main(string[] args)
	{
		new BlobDownload(args.Length > 1 && args[1] == "internal").DownloadFile(args[0]);
		Console.WriteLine($"Done with {args[0]}");
	}
}
