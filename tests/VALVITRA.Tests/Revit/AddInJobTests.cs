using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LiteDB;
using SelveNia.Adapter.R2022;
using SelveNia.Adapter.R2022.Communication;
using SelveNia.Adapter.R2022.Helpers;
using SelveNia.Services.Communications;
using VALVITRA.GlobalsForRevit;
using VALVITRA.Revit2019;
using VALVITRA.Revit2019.Updaters;
using Xunit;
using static VALVITRA.Tests.Revit.RevitProject;

namespace VALVITRA.Tests.Revit
{
	public class AddInJobTests
	{
		/// <summary>
		/// Null when the element has no parameter of that name.
		/// </summary>
		private static string Text(Element element, string parameter) => element.LookupParameter(parameter)?.AsString();

		[Fact]
		public void InsertingAWallBuildsItsTypeLayersMaterialsAndParametersAndRequestsItsPlacement()
		{
			var project = new RevitProject();
			// This existing type has a description, yet the built type's description must come out
			// empty.
			project.Place(d => { var generic = project.Type<WallType>("Generic - 8\""); generic.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set("Generic wall"); return generic; });
			project.Send(RevitAction.Insert, Record("VALVITRA Wall 100", true, WallLayers));

			var wallType = project.Type<WallType>("VALVITRA Wall 100");
			var layers = wallType.GetCompoundStructure().GetLayers();
			var structure = wallType.GetCompoundStructure();
			// Widths in feet: 0.625" / 12 ≈ 0.052 ft. The membrane layer has zero width and,
			// below, no material.
			Assert.Equal(new[] { 0.625 / 12, 0, 3.625 / 12, 3.625 / 12, 0.625 / 12 }, layers.Select(l => l.Width));
			Assert.Equal(new[] { MaterialFunctionAssignment.Finish1, MaterialFunctionAssignment.Membrane, MaterialFunctionAssignment.Structure, MaterialFunctionAssignment.Insulation, MaterialFunctionAssignment.Finish2 }, layers.Select(l => l.Function).ToArray());
			Assert.Equal("VALVITRA Steel Stud", project.Document.GetElement(layers[2].MaterialId).Name);
			Assert.Equal(ElementId.InvalidElementId, layers[1].MaterialId);
			// Two exterior shell layers and one interior. The structural layer is index 2, the
			// stud.
			Assert.Equal(2, structure.GetNumberOfShellLayers(ShellLayerType.Exterior));
			Assert.Equal(1, structure.GetNumberOfShellLayers(ShellLayerType.Interior));
			Assert.Equal(2, structure.StructuralMaterialIndex);
			Assert.True(structure.ParticipatesInWrapping(4));
			Assert.Null(project.Type<Material>("VALVITRA Mesh"));

			Assert.Equal("VALVITRA Wall 100", Text(wallType, "Family Type Name"));
			Assert.Equal("M-VALVITRA Wall 100", Text(wallType, "Model"));
			Assert.Equal("50", Text(wallType, "STC Rating"));
			Assert.Equal("", wallType.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString());
			// Adding the parameters must leave the application's shared parameters file setting
			// empty.
			Assert.Equal("", project.Document.Application.SharedParametersFilename);
			Assert.Same(wallType, project.UI.ActiveUIDocument.PostedPlacementRequests.Single());

			// Inserting the same record again reuses the existing type but posts another placement
			// request.
			project.Send(RevitAction.Insert, Record("VALVITRA Wall 100", true, WallLayers));
			Assert.Single(new FilteredElementCollector(project.Document).OfClass(typeof(WallType)), t => t.Name == "VALVITRA Wall 100");
			Assert.Equal(2, project.UI.ActiveUIDocument.PostedPlacementRequests.Count);
		}

		[Fact]
		public void AnInvalidStructureDeletesTheNewTypeAndSavingAFloorPlacesNothing()
		{
			var project = new RevitProject();
			// A negative width makes the structure invalid, and the type created for it must be
			// removed.
			project.Send(RevitAction.Insert, Record("VALVITRA Broken", true, Layer("-1\"", "Structure [1]", "VALVITRA Steel Stud", "Core")));
			Assert.Null(project.Type<WallType>("VALVITRA Broken"));

			project.Send(RevitAction.Insert, Record("VALVITRA Broken Floor", false, Layer("-1\"", "Structure [1]", "VALVITRA Concrete Topping", "Core")));
			Assert.Null(project.Type<FloorType>("VALVITRA Broken Floor"));

			// Save builds the type without a placement request. A later Insert of the same name
			// places it.
			project.Send(RevitAction.Save, Record("VALVITRA Floor 10", false, FloorLayers));
			var floorType = project.Type<FloorType>("VALVITRA Floor 10");
			// (1.5" + 0.625") / 12 = 2.125 / 12 ≈ 0.177 ft, compared to 6 decimal places.
			Assert.Equal((1.5 + 0.625) / 12, floorType.GetCompoundStructure().GetWidth(), 6);
			Assert.Equal("VALVITRA Floor 10", Text(floorType, "Family Type Name"));
			Assert.Null(floorType.LookupParameter("STC Rating"));
			Assert.Empty(project.UI.ActiveUIDocument.PostedPlacementRequests);

			project.Send(RevitAction.Insert, Record("VALVITRA Floor 10", false, FloorLayers));
			Assert.Same(floorType, project.UI.ActiveUIDocument.PostedPlacementRequests.Single());
		}

		[Fact]
		public void TakeoffReadsTheProductDatabaseAndHandsTheMaterialsAndNamesOutOnce()
		{
			var project = new RevitProject();
			project.Send(RevitAction.Insert, Record("VALVITRA Wall 100", true, WallLayers));
			project.Send(RevitAction.Insert, Record("VALVITRA Floor 10", false, FloorLayers));
			// Saved but never placed, so it must not show up in the takeoff.
			project.Send(RevitAction.Save, Record("VALVITRA Unplaced", true, WallLayers));
			var wallType = project.Type<WallType>("VALVITRA Wall 100");
			// Two walls of this type: 120 + 80 = 200 sq ft.
			project.Place(d => Wall.Create(d, wallType.Id, 120));
			project.Place(d => Wall.Create(d, wallType.Id, 80));
			project.Place(d => Floor.Create(d, project.Type<FloorType>("VALVITRA Floor 10").Id, 50));

			var database = Path.Combine(Path.GetTempPath(), "products-" + Guid.NewGuid() + ".db");
			using (var db = new LiteDatabase(database))
			{
				foreach (var (collection, name, isWall) in new[] { ("WallTypes", "VALVITRA Wall 100", true), ("WallTypes", "VALVITRA Unplaced", true), ("CeilingTypes", "VALVITRA Floor 10", false) })
				{
					db.GetCollection(collection).Insert(new BsonDocument { ["Model"] = "M-" + name, ["IsWall"] = isWall, ["Revit_FamilyTypeName"] = name });
				}
			}

			var connector = new VALVITRARevitConnector();
			// The command only sets the flag. The work runs on the next Idling event, which clears
			// it.
			connector.NotifyRevitCommand(RevitAction.NotifyRevit, database);
			Assert.True(DispatchQueue.IsImportNotificationClicked);
			project.Revit.RaiseIdling();
			Assert.False(DispatchQueue.IsImportNotificationClicked);

			var materials = connector.GetMaterialsCommand(RevitAction.GetVALVITRAMaterials);
			// Results are handed out once; a second read returns null.
			Assert.Null(connector.GetMaterialsCommand(RevitAction.GetVALVITRAMaterials));
			var wall = materials.Single(m => m.IsWall);
			Assert.Equal(200, wall.AreaFoot);
			Assert.Equal("VALVITRA Wall 100", wall.ValvitraModelRef);
			Assert.Null(wall.DbDoc);
			// The wall's five layers give four parts, numbered 0 to 3.
			Assert.Equal(new[] { 0, 1, 2, 3 }, wall.ListEleParts.Select(p => p.LayerNumber));
			Assert.Equal("VALVITRA Gypsum Board", wall.ListEleParts[3].LayerMaterialName);
			Assert.Equal(50, materials.Single(m => !m.IsWall).AreaFoot);
			var totals = Command.GetAllValvitraEleMaterialsToList(materials);
			// The board is counted in two layers of 200 sq ft of wall: 2 × 200 = 400.
			Assert.Equal(400, totals.Single(t => t.LayerMaterialName == "VALVITRA Gypsum Board").AreaFoot);
			Assert.Equal(50, totals.Single(t => t.LayerMaterialName == "VALVITRA Ceiling Panel").AreaFoot);

			connector.NotifyRevitStringMaterialsCommand(RevitAction.NotifyRevitToGetStringMaterials, database);
			project.Revit.RaiseIdling();
			Assert.Equal(new List<string> { "VALVITRA Wall 100", "VALVITRA Floor 10" }, connector.GetStringMaterialsCommand(RevitAction.GetVALVITRAStringMaterials));
			Assert.Null(connector.GetStringMaterialsCommand(RevitAction.GetVALVITRAStringMaterials));
			File.Delete(database);
		}

		[Fact]
		public void SelectingByNameSelectsEveryWallOfThatNameAndGetCommandAnswers()
		{
			var project = new RevitProject();
			project.Send(RevitAction.Insert, Record("VALVITRA Wall 100", true, WallLayers));
			var wallType = project.Type<WallType>("VALVITRA Wall 100");
			Wall first = null, second = null;
			project.Place(d => first = Wall.Create(d, wallType.Id, 10));
			project.Place(d => second = Wall.Create(d, wallType.Id, 10));
			project.Place(d => Wall.Create(d, project.Type<WallType>("Generic - 8\"").Id, 10));

			// Selecting by name picks every wall of that type and none of the generic one.
			project.Send(RevitAction.SelectElementsInRevit, new Dictionary<string, object> { ["ElementToSelect"] = new ElementFromRevit { WallName = "VALVITRA Wall 100" } });

			Assert.Equal(new[] { first.Id, second.Id }, project.UI.ActiveUIDocument.Selection.GetElementIds());
			var connector = new VALVITRARevitConnector();
			Assert.Equal("12345", connector.GetCommand(RevitAction.GetSetProjectGUID));
			Assert.Equal(AppBase.CurrentMaterials, connector.GetCommand(RevitAction.GetVALVITRAMaterials));
			Assert.Null(connector.GetCommand(RevitAction.Save));
			Assert.Null(new VALVITRARevitWorker().DoGet(new UIApplication(new Autodesk.Revit.ApplicationServices.Application()), RevitAction.GetVALVITRAMaterials));
		}

		[Fact]
		public void TheMaterialWatcherRunsItsActionWhenAMaterialChangesAndNotOtherwise()
		{
			var project = new RevitProject();
			var runs = 0;
			var updater = new MaterialWatcherUpdater(project.Revit.ActiveAddInId, () => runs++);
			UpdaterRegistry.RegisterUpdater(updater);
			UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), new ElementClassFilter(typeof(Material)), Element.GetChangeTypeAny());
			try
			{
				// Creating a material runs the action; duplicating a wall type does not.
				project.Place(d => d.GetElement(Material.Create(d, "VALVITRA New Material")));
				Assert.Equal(1, runs);
				project.Place(d => project.Type<WallType>("Generic - 8\"").Duplicate("Copy"));
				Assert.Equal(1, runs);

				AppBase.CurrentMaterials = "cached";
				// Deleting a material also clears the cached material list.
				project.Place(d => { d.Delete(project.Type<Material>("VALVITRA New Material").Id); return null; });
				Assert.Null(AppBase.CurrentMaterials);

				// A change in a second document must clear the cache as well.
				var other = project.Application.NewProjectDocument("Project2");
				AppBase.CurrentMaterials = "cached";
				using (var transaction = new Transaction(other, "Material"))
				{
					transaction.Start();
					Material.Create(other, "VALVITRA Other Material");
					transaction.Commit();
				}
				Assert.Null(AppBase.CurrentMaterials);
			}
			finally
			{
				// Unregistered in finally, so a failed assertion does not leave the updater firing
				// in later tests.
				UpdaterRegistry.UnregisterUpdater(updater.GetUpdaterId());
			}
		}

		[Fact]
		public void TheRibbonButtonStartsTheCompanionFromAppPathAndClosingTheDocumentClosesIt()
		{
			var root = Path.Combine(Path.GetTempPath(), "valvitra-dev-" + Guid.NewGuid());
			var companionFolder = Path.Combine(root, "VALVITRARevitAddinGUI", "bin", "Debug");
			Directory.CreateDirectory(companionFolder);
			Directory.CreateDirectory(Path.Combine(root, "a", "b", "c"));
			var record = Path.Combine(root, "started.txt");
			var companion = Path.Combine(companionFolder, "VALVITRARevitAddinGUI.exe");
			// The companion is a shell script that records its pid, working folder and arguments.
			// It then sleeps, so it is still alive when the document closes.
			File.WriteAllText(companion, $"#!/bin/sh\necho \"$$ $(pwd) $@\" > '{record}'\nexec sleep 60\n");
			Process("chmod", $"+x '{companion}'");

			var workingFolder = Environment.CurrentDirectory;
			// AppPath is resolved when the project is created. Starting three levels below root
			// must still find root's VALVITRARevitAddinGUI/bin/Debug.
			Environment.CurrentDirectory = Path.Combine(root, "a", "b", "c");
			var project = new RevitProject();
			Environment.CurrentDirectory = workingFolder;
			Assert.Equal(companionFolder, AppBase.AppPath);

			string message = null;
			new LaunchCommand().Execute(new ExternalCommandData(project.UI), ref message, new ElementSet());
			for (var i = 0; i < 50 && !File.Exists(record); i++) Thread.Sleep(100);
			Thread.Sleep(100);
			// started[0] is the pid; the rest are the working folder and arguments.
			var started = File.ReadAllText(record).Trim().Split(' ');
			Assert.Equal(new[] { companionFolder, $"pid={AppBase.RevitProcessId}", "revitv=2022" }, started.Skip(1));

			project.Document.Close();
			// The process may be reaped between any two reads of its stat file, so a failed read counts as ended.
			var stat = $"/proc/{started[0]}/stat";
			// ") Z " in the stat line marks a zombie: the process has exited but has not been
			// reaped.
			Func<bool> ended = () => { try { return File.ReadAllText(stat).Contains(") Z "); } catch (IOException) { return true; } };
			for (var i = 0; i < 50 && !ended(); i++) Thread.Sleep(100);
			Assert.True(ended());
			Directory.Delete(root, true);
		}

		[Fact]
		public void TheCompanionTakesThePidArgumentAndSaysWhenThePipeCantBeReached()
		{
			var companion = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "VALVITRARevitAddinGUI.exe pid=4312 revitv=2022")
			{
				WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
				UseShellExecute = false,
				RedirectStandardOutput = true,
			});
			// Output is read to the end before WaitForExit, so a full pipe cannot block the child.
			var output = companion.StandardOutput.ReadToEnd();
			companion.WaitForExit();

			Assert.Contains("Revit process id: '4312'", output);
			Assert.Contains("Can't reach the add-in: Channel type IDuplexSessionChannel is not supported.", output);
		}

		private static void Process(string file, string arguments) =>
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, arguments) { UseShellExecute = false }).WaitForExit();
	}
}
