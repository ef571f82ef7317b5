// Plain stand-in for the Revit API's parameters (Autodesk.Revit.DB): built-in parameters held by the
// elements, and shared parameters read from a shared parameter file and bound to categories.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public enum StorageType
	{
		None,
		Integer,
		Double,
		String,
		ElementId,
	}

	public enum BuiltInParameterGroup
	{
		INVALID = -1,
		PG_IDENTITY_DATA = -5000100,
		PG_DATA = -5000160,
	}

	public abstract class Definition
	{
		public string Name { get; internal set; }
	}

	public class InternalDefinition : Definition
	{
		internal InternalDefinition(BuiltInParameter parameter) { Name = parameter.ToString(); BuiltInParameter = parameter; }

		public BuiltInParameter BuiltInParameter { get; }
	}

	public class ExternalDefinition : Definition
	{
		internal ExternalDefinition(Guid guid, string name, string dataType) { GUID = guid; Name = name; DataType = dataType; }

		public Guid GUID { get; }

		/// <summary>
		/// The DATATYPE column of the file, such as TEXT, NUMBER or AREA.
		/// </summary>
		internal string DataType { get; }
	}

	public class Parameter
	{
		private readonly Element _element;
		private readonly BuiltInParameter _builtIn;
		private readonly ExternalDefinition _shared;

		internal Parameter(Element element, BuiltInParameter builtIn) { _element = element; _builtIn = builtIn; Definition = new InternalDefinition(builtIn); }

		internal Parameter(Element element, ExternalDefinition shared) { _element = element; _shared = shared; Definition = shared; }

		public Definition Definition { get; }
		public bool IsShared => _shared != null;
		public Guid GUID => IsShared ? _shared.GUID : throw new InvalidOperationException("The parameter is not a shared parameter.");

		/// <summary>
		/// The type of an instance and its computed area can't be set.
		/// </summary>
		public bool IsReadOnly => !IsShared && (_builtIn == BuiltInParameter.ELEM_TYPE_PARAM || _builtIn == BuiltInParameter.HOST_AREA_COMPUTED);

		public StorageType StorageType
		{
			get
			{
				if (IsShared) return _shared.DataType == "TEXT" ? StorageType.String : StorageType.Double;
				var value = Value;
				return value is string ? StorageType.String : value is double ? StorageType.Double : value is ElementId ? StorageType.ElementId : StorageType.Integer;
			}
		}

		private object Value
		{
			get
			{
				object value = null;
				if (IsShared) _element.SharedValues.TryGetValue(_shared.GUID, out value);
				else _element.BuiltInValues.TryGetValue(_builtIn, out value);
				return value;
			}
		}

		public string AsString() => StorageType == StorageType.String ? (string)Value : null;
		public double AsDouble() => Value is double d ? d : 0;
		public ElementId AsElementId() => Value as ElementId ?? ElementId.InvalidElementId;

		public bool Set(string value) => Store(StorageType.String, value);
		public bool Set(double value) => Store(StorageType.Double, value);
		public bool Set(ElementId value) => Store(StorageType.ElementId, value);

		private bool Store(StorageType type, object value)
		{
			_element.Document.CheckModifiable();
			if (IsReadOnly || StorageType != type)
			{
				throw new InvalidOperationException($"The parameter {Definition.Name} is read-only or doesn't hold a {type}.");
			}

			if (IsShared) _element.SharedValues[_shared.GUID] = value;
			else _element.BuiltInValues[_builtIn] = value;
			_element.Document.MarkModified(_element.Id);
			return true;
		}
	}

	public class CategorySet : IEnumerable<Category>
	{
		private readonly List<Category> _categories = new List<Category>();

		public bool Insert(Category category)
		{
			if (Contains(category)) return false;
			_categories.Add(category);
			return true;
		}

		public bool Contains(Category category) => _categories.Any(c => c.Id == category.Id);
		public IEnumerator<Category> GetEnumerator() => _categories.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public abstract class Binding
	{
	}

	public abstract class ElementBinding : Binding
	{
		protected ElementBinding(CategorySet categories) { Categories = categories; }

		public CategorySet Categories { get; set; }
	}

	public class TypeBinding : ElementBinding
	{
		public TypeBinding(CategorySet categories) : base(categories) { }
	}

	/// <summary>
	/// The shared parameters bound in a document, and the categories each applies to.
	/// </summary>
	public class BindingMap
	{
		private readonly Document _document;
		private readonly Dictionary<ExternalDefinition, ElementBinding> _bindings = new Dictionary<ExternalDefinition, ElementBinding>();

		internal BindingMap(Document document) { _document = document; }

		public bool Contains(Definition definition) => definition is ExternalDefinition d && _bindings.ContainsKey(Find(d) ?? d);

		public Binding get_Item(Definition definition) => definition is ExternalDefinition d && Find(d) is ExternalDefinition found ? _bindings[found] : null;

		/// <summary>
		/// False when the definition is already bound; ReInsert changes its binding.
		/// </summary>
		public bool Insert(Definition definition, Binding binding, BuiltInParameterGroup group)
		{
			_document.CheckModifiable();
			if (Contains(definition)) return false;
			_bindings[(ExternalDefinition)definition] = (ElementBinding)binding;
			return true;
		}

		public bool ReInsert(Definition definition, Binding binding, BuiltInParameterGroup group)
		{
			_document.CheckModifiable();
			_bindings.Remove(Find((ExternalDefinition)definition) ?? (ExternalDefinition)definition);
			_bindings[(ExternalDefinition)definition] = (ElementBinding)binding;
			return true;
		}

		private ExternalDefinition Find(ExternalDefinition definition) => _bindings.Keys.FirstOrDefault(d => d.GUID == definition.GUID);

		internal IEnumerable<ExternalDefinition> DefinitionsFor(Element element) =>
			_bindings.Where(b => element.Category != null && b.Value.Categories.Contains(element.Category) && (b.Value is TypeBinding) == (element is ElementType))
				.Select(b => b.Key);
	}

	public class DefinitionGroup
	{
		internal DefinitionGroup(string name) { Name = name; }

		public string Name { get; }
		public Definitions Definitions { get; } = new Definitions();
	}

	public class Definitions : IEnumerable<Definition>
	{
		internal readonly List<Definition> Items = new List<Definition>();

		public Definition get_Item(string name) => Items.FirstOrDefault(d => d.Name == name);
		public IEnumerator<Definition> GetEnumerator() => Items.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class DefinitionGroups : IEnumerable<DefinitionGroup>
	{
		internal readonly List<DefinitionGroup> Items = new List<DefinitionGroup>();

		public DefinitionGroup get_Item(string name) => Items.FirstOrDefault(g => g.Name == name);
		public IEnumerator<DefinitionGroup> GetEnumerator() => Items.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>
	/// A shared parameter file: tab-separated GROUP lines (id, name) and PARAM lines (guid, name,
	/// data type, data category, group id, ...).
	/// </summary>
	public class DefinitionFile
	{
		private DefinitionFile(string filename) { Filename = filename; }

		public string Filename { get; }
		public DefinitionGroups Groups { get; } = new DefinitionGroups();

		internal static DefinitionFile Read(string filename)
		{
			var file = new DefinitionFile(filename);
			var groups = new Dictionary<string, DefinitionGroup>();
			foreach (var fields in File.ReadAllLines(filename).Select(l => l.Split('\t')))
			{
				if (fields[0] == "GROUP")
				{
					groups[fields[1]] = new DefinitionGroup(fields[2]);
					file.Groups.Items.Add(groups[fields[1]]);
				}
				else if (fields[0] == "PARAM")
				{
					groups[fields[5]].Definitions.Items.Add(new ExternalDefinition(Guid.Parse(fields[1]), fields[2], fields[3]));
				}
			}

			return file;
		}
	}
}
