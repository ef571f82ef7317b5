using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SelveNia.Adapter.R2022.Helpers;
using VALVITRA.GlobalsForRevit;
using VALVITRA.Revit2019;
using VALVITRA.Revit2019.Worker;
using Xunit;
using AdapterWorkManager = SelveNia.Adapter.R2022.Worker.RevitWorkManager;

namespace VALVITRA.Tests.Revit
{
	public class HelperTests
	{
		[Fact]
		public void TheRetryHelpersTryOnceMoreThanTheRetriesAndRethrowTheLastFailure()
		{
			// Both retry helpers are held to the same contract, so a change to either must keep
			// them in step.
			foreach (Action<int, int, Action> execute in new Action<int, int, Action>[] { AdapterWorkManager.Execute, RevitWorkManager.Execute })
			{
				var tries = 0;
				// Two retries mean three tries, and each failure numbers its message, so "locked
				// 3" shows the exception rethrown is the last one and not the first.
				var error = Assert.Throws<IOException>(() => execute(2, 1, () => throw new IOException("locked " + ++tries)));
				Assert.Equal("locked 3", error.Message);

				tries = 0;
				// A success on the second try ends the loop without throwing, so the action runs
				// exactly twice.
				execute(2, 1, () => { if (++tries < 2) throw new IOException(); });
				Assert.Equal(2, tries);
			}
		}

		[Fact]
		public void TheMasterMaterialIsCopiedToTheTempFolderAndCleanedUp()
		{
			var source = Path.GetTempFileName();
			File.WriteAllText(source, "master materials");
			variables.RevitFamilyDataPath = source;
			var worker = new RevitBaseWorker();

			worker.CreateTemporaryMasterMaterial();
			Assert.Equal("master materials", File.ReadAllText(variables.TempRevitMaterialPath));

			worker.CleanupTempFiles();
			// Cleanup must leave no file at all in the temp folder, not only the material copy.
			Assert.Empty(Directory.GetFiles(variables.TempFolderPath));
			File.Delete(source);
		}

		private class BaseWorker : RevitBaseWorker
		{
			public static void Run(Document document, string name, Action<Document> action) => InTransaction(document, name, action);
		}

		[Fact]
		public void TransactionHelperRollsBackWhenTheActionThrowsAndMaterialsAreFetchedByName()
		{
			var project = new RevitProject();
			// All four transaction wrappers must roll back when the action throws and must let the
			// exception through.
			foreach (Action<Document, string, Action<Document>> inTransaction in new Action<Document, string, Action<Document>>[] { TransactionHelper.InTransaction, AdapterWorkManager.InTransaction, RevitWorkManager.InTransaction, BaseWorker.Run })
			{
				Assert.Throws<InvalidOperationException>(() => inTransaction(project.Document, "Fails", d =>
				{
					Material.Create(d, "VALVITRA Temporary");
					throw new InvalidOperationException();
				}));
				// Null shows the material created inside the failed transaction did not survive
				// the rollback.
				Assert.Null(project.Document.FetchMaterial(m => m.Name == "VALVITRA Temporary"));
			}

			AdapterWorkManager.InTransaction(project.Document, "Adds", d => Material.Create(d, "VALVITRA Kept"));
			// The new project already holds one material, and it is listed before the one the
			// add-in adds.
			Assert.Equal(new[] { "Concrete, Cast-in-Place gray", "VALVITRA Kept" }, project.Document.FetchMaterials().Select(m => m.Name).ToArray());
			// The predicate overload must filter, leaving only the add-in's material.
			Assert.Single(project.Document.FetchMaterials(m => m.Name.StartsWith("VALVITRA")));

			string message = null;
			Assert.Equal(Result.Succeeded, new Command().Execute(new ExternalCommandData(project.UI), ref message, new ElementSet()));
			// Running the command stores the active document in the shared variables.
			Assert.Same(project.Document, variables.doc);
		}

		[Fact]
		public void MaterialTotalsAddTheAreasOfEachMaterialAcrossElements()
		{
			var elements = new List<ValvitraEle>
			{
				new ValvitraEle { ListEleParts = new List<ValvitraElePart> { new ValvitraElePart { LayerMaterialName = "Gypsum", AreaFoot = 100 }, new ValvitraElePart { LayerMaterialName = "Stud", AreaFoot = 100 }, new ValvitraElePart { LayerMaterialName = "Gypsum", AreaFoot = 100 } } },
				new ValvitraEle { ListEleParts = new List<ValvitraElePart> { new ValvitraElePart { LayerMaterialName = "Gypsum", AreaFoot = 50 }, new ValvitraElePart { LayerMaterialName = "gypsum", AreaFoot = 5 } } },
			};

			var totals = Command.GetAllValvitraEleMaterialsToList(elements);

			// Totals group by exact, case-sensitive name in first-seen order. For example, Gypsum
			// is 100 + 100 + 50 = 250, while "gypsum" stays apart at 5.
			Assert.Equal(new[] { "Gypsum:250", "Stud:100", "gypsum:5" }, totals.Select(t => $"{t.LayerMaterialName}:{t.AreaFoot}").ToArray());
			Assert.Empty(Command.GetAllValvitraEleMaterialsToList(new List<ValvitraEle>()));
		}
	}
}
