// Plain stand-in for the Revit API (Autodesk.Revit.DB), which only the Revit host program provides:
// an in-memory document of elements, element types, materials and parameters, with only the members
// that the add-in (002, 004) calls. Revit itself, its geometry and its UI are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
	public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
	{
		public static readonly ElementId InvalidElementId = new ElementId(-1);

		public ElementId(int id) { IntegerValue = id; }

		public ElementId(BuiltInParameter parameterId) : this((int)parameterId) { }

		public ElementId(BuiltInCategory categoryId) : this((int)categoryId) { }

		public int IntegerValue { get; }

		public bool Equals(ElementId other) => other is object && other.IntegerValue == IntegerValue;
		public override bool Equals(object obj) => Equals(obj as ElementId);
		public override int GetHashCode() => IntegerValue;
		public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);
		public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(ElementId a, ElementId b) => !(a == b);
		public override string ToString() => IntegerValue.ToString();
	}

	public enum BuiltInCategory
	{
		OST_Walls = -2000011,
		OST_Floors = -2000032,
		OST_Materials = -2000700,
		OST_Views = -2000279,
	}

	public enum BuiltInParameter
	{
		INVALID = -1,
		ELEM_TYPE_PARAM = -1002052,
		HOST_AREA_COMPUTED = -1012805,
		ALL_MODEL_DESCRIPTION = -1010105,
		ALL_MODEL_TYPE_COMMENTS = -1010103,
		ALL_MODEL_MANUFACTURER = -1010104,
		ALL_MODEL_MODEL = -1002001,
		ALL_MODEL_URL = -1010106,
		WINDOW_TYPE_ID = -1002002,
	}

	public class Category
	{
		internal Category(BuiltInCategory category, string name) { Id = new ElementId(category); Name = name; }

		public ElementId Id { get; }
		public string Name { get; }
	}

	public class Element
	{
		internal readonly Dictionary<BuiltInParameter, object> BuiltInValues = new Dictionary<BuiltInParameter, object>();
		internal readonly Dictionary<Guid, object> SharedValues = new Dictionary<Guid, object>();
		private string _name;

		internal Element(Document document, BuiltInCategory? category, string name)
		{
			Document = document;
			Category = category == null ? null : document.Settings.Categories.get_Item(category.Value);
			_name = name;
			Id = document.Add(this);
		}

		public Document Document { get; }
		public ElementId Id { get; }
		public Category Category { get; }

		public virtual string Name
		{
			get => _name;
			set { Document.CheckModifiable(); _name = value; Document.MarkModified(Id); }
		}

		public ElementId GetTypeId() => BuiltInValues.TryGetValue(BuiltInParameter.ELEM_TYPE_PARAM, out var id) ? (ElementId)id : ElementId.InvalidElementId;

		/// <summary>
		/// The built-in parameters the element holds, then the shared ones bound to its category.
		/// </summary>
		public IEnumerable<Parameter> Parameters =>
			BuiltInValues.Keys.Select(p => new Parameter(this, p))
				.Concat(Document.ParameterBindings.DefinitionsFor(this).Select(d => new Parameter(this, d))).ToList();

		public Parameter get_Parameter(BuiltInParameter parameterId) => BuiltInValues.ContainsKey(parameterId) ? new Parameter(this, parameterId) : null;

		public Parameter get_Parameter(Guid guid) => Parameters.FirstOrDefault(p => p.IsShared && p.GUID == guid);

		public Parameter LookupParameter(string name) => GetParameters(name).FirstOrDefault();

		public IList<Parameter> GetParameters(string name) => Parameters.Where(p => p.Definition.Name == name).ToList();

		public static ChangeType GetChangeTypeAny() => ChangeType.Any;

		internal virtual Element CopyTo(string name) => throw new InvalidOperationException("This element can't be duplicated.");
	}

	public class ElementType : Element
	{
		internal ElementType(Document document, BuiltInCategory category, string name) : base(document, category, name)
		{
			foreach (var parameter in new[] { BuiltInParameter.ALL_MODEL_DESCRIPTION, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, BuiltInParameter.ALL_MODEL_MANUFACTURER, BuiltInParameter.ALL_MODEL_MODEL, BuiltInParameter.ALL_MODEL_URL, BuiltInParameter.WINDOW_TYPE_ID })
			{
				BuiltInValues[parameter] = "";
			}
		}

		/// <summary>
		/// A new type of the same kind with this one's parameter values and structure.
		/// </summary>
		public ElementType Duplicate(string name)
		{
			Document.CheckModifiable();
			if (string.IsNullOrWhiteSpace(name) || Document.Elements.OfType<ElementType>().Any(t => t.Category == Category && t.Name == name))
			{
				throw new ArgumentException($"The name '{name}' is already in use or is not valid.", nameof(name));
			}

			var copy = CopyTo(name);
			foreach (var value in BuiltInValues) copy.BuiltInValues[value.Key] = value.Value;
			foreach (var value in SharedValues) copy.SharedValues[value.Key] = value.Value;
			return (ElementType)copy;
		}
	}

	public class HostObjAttributes : ElementType
	{
		private CompoundStructure _structure;

		internal HostObjAttributes(Document document, BuiltInCategory category, string name, CompoundStructure structure) : base(document, category, name)
		{
			_structure = structure;
		}

		public CompoundStructure GetCompoundStructure() => _structure?.Copy();

		public void SetCompoundStructure(CompoundStructure structure)
		{
			Document.CheckModifiable();
			if (!structure.IsValid(Document, out _, out _))
			{
				throw new ArgumentException("The compound structure is not valid for this type.", nameof(structure));
			}

			_structure = structure.Copy();
			Document.MarkModified(Id);
		}
	}

	public enum WallKind
	{
		Unknown = -1,
		Basic = 0,
		Curtain = 1,
		Stacked = 2,
	}

	public class WallType : HostObjAttributes
	{
		internal WallType(Document document, string name, WallKind kind, CompoundStructure structure) : base(document, BuiltInCategory.OST_Walls, name, structure)
		{
			Kind = kind;
		}

		public WallKind Kind { get; }

		internal override Element CopyTo(string name) => new WallType(Document, name, Kind, GetCompoundStructure());
	}

	public class FloorType : HostObjAttributes
	{
		internal FloorType(Document document, string name, bool isFoundationSlab, CompoundStructure structure) : base(document, BuiltInCategory.OST_Floors, name, structure)
		{
			IsFoundationSlab = isFoundationSlab;
		}

		public bool IsFoundationSlab { get; }

		internal override Element CopyTo(string name) => new FloorType(Document, name, IsFoundationSlab, GetCompoundStructure());
	}

	/// <summary>
	/// A placed instance of a wall or floor type; the stand-in places it by its area alone.
	/// </summary>
	public class HostObject : Element
	{
		internal HostObject(Document document, BuiltInCategory category, HostObjAttributes type, double area) : base(document, category, type.Name)
		{
			BuiltInValues[BuiltInParameter.ELEM_TYPE_PARAM] = type.Id;
			BuiltInValues[BuiltInParameter.HOST_AREA_COMPUTED] = area;
		}

		public override string Name => Document.GetElement(GetTypeId())?.Name;

		protected static T Create<T>(Document document, ElementId typeId, Func<HostObjAttributes, T> create) where T : HostObject
		{
			document.CheckModifiable();
			return create(document.GetElement(typeId) as HostObjAttributes ?? throw new ArgumentException("Not a type of this kind.", nameof(typeId)));
		}
	}

	public class Wall : HostObject
	{
		private Wall(Document document, WallType type, double area) : base(document, BuiltInCategory.OST_Walls, type, area) { }

		/// <summary>
		/// Stand-in: places a wall of the type with the area given (square feet).
		/// </summary>
		public static Wall Create(Document document, ElementId wallTypeId, double area) => Create(document, wallTypeId, t => new Wall(document, (WallType)t, area));
	}

	public class Floor : HostObject
	{
		private Floor(Document document, FloorType type, double area) : base(document, BuiltInCategory.OST_Floors, type, area) { }

		/// <summary>
		/// Stand-in: places a floor of the type with the area given (square feet).
		/// </summary>
		public static Floor Create(Document document, ElementId floorTypeId, double area) => Create(document, floorTypeId, t => new Floor(document, (FloorType)t, area));
	}

	public class Material : Element
	{
		private Material(Document document, string name) : base(document, BuiltInCategory.OST_Materials, name) { }

		public static ElementId Create(Document document, string name)
		{
			document.CheckModifiable();
			if (string.IsNullOrWhiteSpace(name) || document.Elements.OfType<Material>().Any(m => m.Name == name))
			{
				throw new ArgumentException($"The material name '{name}' is already in use or is not valid.", nameof(name));
			}

			return new Material(document, name).Id;
		}
	}

	public class View : Element
	{
		internal View(Document document, string name) : base(document, BuiltInCategory.OST_Views, name) { }
	}

	/// <summary>
	/// Empty in this stub, unlike Revit's ElementSet, which holds elements and has Insert and Size.
	/// </summary>
	public class ElementSet
	{
	}
}
