using System;
using SelveNia.Services.Communications;
using SelveNia.Services.Communications.Implementation;
using SelveNia.Services.Utility;

/// <summary>
/// The companion program's shortest start, as the add-in launches it: pid=N revitv=2022.
/// </summary>
internal static class Program
{
	private class ResponseCallback : IRevitCallback
	{
		public void ReceiveResponse(RevitAction action, string v) => Console.WriteLine($"Revit answered {action}: {v}");
	}

	private static int Main()
	{
		Console.WriteLine($"Revit process id: '{RevitApp.RevitProcessId}'");
		try
		{
			var adapter = new RevitAdapter();
			// The callback is set before the first request, so an answer has a receiver.
			adapter.SetResponseCallback(new ResponseCallback());
			Console.WriteLine($"Project GUID: {adapter.GetRevitData(RevitAction.GetSetProjectGUID)}");
			return 0;
		}
		catch (Exception e)
		{
			// Any failure, including one in the adapter's constructor, gives exit code 1.
			Console.WriteLine($"Can't reach the add-in: {e.GetBaseException().Message}");
			return 1;
		}
	}
}
