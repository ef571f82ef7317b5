// Plain stand-in for the Revit host application (Autodesk.Revit.ApplicationServices and
// Autodesk.Revit.Creation): its open documents, the active one, the shared parameter file and
// DocumentChanged. A new project holds Revit's default basic wall and floor types and a view.
using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
	public class Application
	{
		public Creation.Application Create { get; } = new Creation.Application();
		public string SharedParametersFilename { get; set; } = "";

		/// <summary>
		/// Stand-in: the document of the active view.
		/// </summary>
		public Document ActiveDocument { get; internal set; }

		public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

		/// <summary>
		/// Null when no shared parameter file is set or it doesn't exist.
		/// </summary>
		public DefinitionFile OpenSharedParameterFile() =>
			File.Exists(SharedParametersFilename) ? DefinitionFile.Read(SharedParametersFilename) : null;

		/// <summary>
		/// A new project with a basic wall type, a stacked one, a floor type, a foundation slab and a view.
		/// </summary>
		public Document NewProjectDocument(string templateFileName)
		{
			var document = new Document(this);
			using (var transaction = new Transaction(document, "New project"))
			{
				transaction.Start();
				var concrete = document.GetElement(Material.Create(document, "Concrete, Cast-in-Place gray")).Id;
				new WallType(document, "Generic - 8\"", WallKind.Basic, CompoundStructure.CreateSimpleCompoundStructure(new[] { new CompoundStructureLayer(8.0 / 12, MaterialFunctionAssignment.Structure, concrete) }));
				new WallType(document, "Exterior - Brick Over CMU w Metal Stud", WallKind.Stacked, null);
				new FloorType(document, "Generic 12\"", false, CompoundStructure.CreateSimpleCompoundStructure(new[] { new CompoundStructureLayer(1, MaterialFunctionAssignment.Structure, concrete) }));
				new FloorType(document, "6\" Foundation Slab", true, CompoundStructure.CreateSimpleCompoundStructure(new[] { new CompoundStructureLayer(0.5, MaterialFunctionAssignment.Structure, concrete) }));
				new View(document, "Level 1");
				transaction.Commit();
			}

			return document;
		}

		internal void Close(Document document)
		{
			if (ActiveDocument == document) ActiveDocument = null;
		}

		internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);
	}
}

namespace Autodesk.Revit.Creation
{
	public class Application
	{
		internal Application() { }

		public CategorySet NewCategorySet() => new CategorySet();
		public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
	}
}

namespace Autodesk.Revit.DB.Structure
{
	public enum StructuralType
	{
		NonStructural,
		Beam,
		Brace,
		Column,
		Footing,
		UnknownFraming,
	}
}

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode
	{
		Manual = 1,
		ReadOnly = 2,
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode) { Mode = mode; }

		public TransactionMode Mode { get; }
	}
}
