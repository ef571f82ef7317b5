using System;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SelveNia.Adapter.R2022;
using VALVITRA.Revit2019;

/// <summary>
/// Does Revit's part for the add-in, and no more: start, a project with a placed wall, a view
/// activated, an idle tick, the ribbon button, the document closed and shutdown. Run it from its
/// own bin/Debug so that the add-in finds the companion beside it.
/// </summary>
internal static class Program
{
	private static int Main()
	{
		var application = new Application();
		var revit = new UIControlledApplication(application, new AddInId(new Guid("0d2a8b7e-6f43-4c52-9b1a-3e5f7c9d1a20")));
		var app = new App();
		Console.WriteLine($"Companion expected at {AppBase.AppPath}");
		try
		{
			app.OnStartup(revit);
		}
		catch (Exception e)
		{
			Console.WriteLine($"OnStartup stopped: {e.GetBaseException().Message}");
			return 1;
		}

		var document = application.NewProjectDocument("Project1");
		using (var transaction = new Transaction(document, "Place a wall"))
		{
			transaction.Start();
			Wall.Create(document, new FilteredElementCollector(document).OfClass(typeof(WallType)).First().Id, 120);
			transaction.Commit();
		}

		revit.ActivateView(document);
		revit.RaiseIdling();
		string message = null;
		new LaunchCommand().Execute(new ExternalCommandData(new UIApplication(application)), ref message, new ElementSet());
		Console.WriteLine("Ribbon button pressed: the companion started");
		document.Close();
		app.OnShutdown(revit);
		Console.WriteLine("Document closed and add-in shut down");
		return 0;
	}
}
