using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using SelveNia.Adapter.R2022.Communication;
using SelveNia.Adapter.R2022.Helpers;
using SelveNia.Services.Communications;
using VALVITRA.Revit2019;

namespace VALVITRA.Tests.Revit
{
	/// <summary>
	/// App joined to the host's events as AppBase.OnStartup joins it, without the ribbon (no WPF here).
	/// </summary>
	internal class TestApp : App
	{
		public void Join(UIControlledApplication revit)
		{
			revit.Idling += OnIdling;
			revit.ViewActivated += OnViewActivated;
		}
	}

	/// <summary>
	/// A stand-in Revit with a new project open in the active view and the add-in joined to it.
	/// </summary>
	internal class RevitProject
	{
		public readonly Application Application = new Application();
		public readonly UIControlledApplication Revit;
		public readonly Document Document;
		public readonly TestApp App = new TestApp();

		public RevitProject()
		{
			variables.ValvitraSharedParameterFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "VALVITRA_SharedParameterFile.txt");
			Revit = new UIControlledApplication(Application, new AddInId(Guid.NewGuid()));
			App.Join(Revit);
			Document = Application.NewProjectDocument("Project1");
			Revit.ActivateView(Document);
		}

		public UIApplication UI => new UIApplication(Application);

		/// <summary>
		/// Queues a request as the connector's DoCommand does, then lets Revit idle.
		/// </summary>
		public void Send(RevitAction action, Dictionary<string, object> data)
		{
			DispatchQueue.Enqueue(new RevitQueuedAction(new DynamicDictionary(data), action));
			Revit.RaiseIdling();
		}

		public T Type<T>(string name) where T : Element =>
			new FilteredElementCollector(Document).OfClass(typeof(T)).Cast<T>().FirstOrDefault(t => t.Name == name);

		public void Place(Func<Document, Element> place)
		{
			using (var transaction = new Transaction(Document, "Place"))
			{
				transaction.Start();
				place(Document);
				transaction.Commit();
			}
		}

		public static object Layer(string thickness, string function, string material, string boundary = null, string description = null, bool structural = false, bool wraps = false) =>
			new { Thickness = thickness, Function = function, Material = material, WallBoundaryLayer = boundary, WallLayerDescription = description, StructuralMaterial = structural, Wraps = wraps };

		/// <summary>
		/// A product-database record as the companion sends it: every value a string.
		/// </summary>
		public static Dictionary<string, object> Record(string name, bool isWall, params object[] layers) => new Dictionary<string, object>
		{
			["Model"] = "M-" + name,
			["IsWall"] = isWall.ToString(),
			["Revit_FamilyTypeName"] = name,
			["Fire Rating"] = "1 HR",
			["STC Rating"] = "50",
			["RevitLayers"] = JsonConvert.SerializeObject(layers),
		};

		public static readonly object[] WallLayers =
		{
			Layer("5/8\"", "Finish 1 [4]", "VALVITRA Gypsum Board"),
			Layer("0\"", "Membrane Layer", null),
			Layer("3 5/8\"", "Structure [1]", "VALVITRA Steel Stud", "Core", structural: true),
			Layer("3 5/8\"", "Thermal/Air Layer [3]", "VALVITRA Mineral Wool", "Core"),
			Layer("1/2\"", "Finish 2 [5]", "VALVITRA Mesh", description: "Woven mesh"),
			Layer("5/8\"", "Finish 2 [5]", "VALVITRA Gypsum Board", wraps: true),
		};

		public static readonly object[] FloorLayers =
		{
			Layer("1 1/2\"", "Structure [1]", "VALVITRA Concrete Topping", "Core", structural: true),
			Layer("5/8\"", "Finish 1 [4]", "VALVITRA Ceiling Panel"),
		};
	}
}
