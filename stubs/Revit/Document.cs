// Plain stand-in for the Revit API's document and transactions (Autodesk.Revit.DB): elements are kept
// in memory; changes need an open transaction, which rolls back added and deleted elements unless it
// is committed, and whose commit runs the registered updaters and raises DocumentChanged.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
	public class Settings
	{
		internal Settings() { }

		public Categories Categories { get; } = new Categories();
	}

	public class Categories
	{
		private readonly Dictionary<BuiltInCategory, Category> _categories = new Dictionary<BuiltInCategory, Category>
		{
			[BuiltInCategory.OST_Walls] = new Category(BuiltInCategory.OST_Walls, "Walls"),
			[BuiltInCategory.OST_Floors] = new Category(BuiltInCategory.OST_Floors, "Floors"),
			[BuiltInCategory.OST_Materials] = new Category(BuiltInCategory.OST_Materials, "Materials"),
			[BuiltInCategory.OST_Views] = new Category(BuiltInCategory.OST_Views, "Views"),
		};

		public Category get_Item(BuiltInCategory category) => _categories[category];
	}

	public class Document
	{
		private readonly SortedDictionary<int, Element> _elements = new SortedDictionary<int, Element>();
		private int _lastId = 100000;
		internal Transaction OpenTransaction;
		internal readonly List<ElementId> Added = new List<ElementId>();
		internal readonly Dictionary<ElementId, Element> Deleted = new Dictionary<ElementId, Element>();
		internal readonly HashSet<ElementId> Modified = new HashSet<ElementId>();

		internal Document(Application application)
		{
			Application = application;
			ParameterBindings = new BindingMap(this);
		}

		public Application Application { get; }
		public Settings Settings { get; } = new Settings();
		public BindingMap ParameterBindings { get; }

		public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

		/// <summary>
		/// Stand-in for the UI document's selection and placement requests, kept with the document.
		/// </summary>
		internal ICollection<ElementId> Selection = new List<ElementId>();
		internal readonly List<ElementType> PlacementRequests = new List<ElementType>();

		internal IEnumerable<Element> Elements => _elements.Values;

		public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id.IntegerValue, out var element) ? element : null;

		/// <summary>
		/// Deletes the element and, for a type, its placed instances; returns every id deleted.
		/// </summary>
		public ICollection<ElementId> Delete(ElementId elementId)
		{
			CheckModifiable();
			var element = GetElement(elementId) ?? throw new ArgumentException("The element does not exist in the document.", nameof(elementId));
			// Only the type's placed instances go with it here; Revit also deletes every other
			// element that depends on the deleted one.
			var deleted = _elements.Values.Where(e => e.GetTypeId() == elementId).Select(e => e.Id).Concat(new[] { element.Id }).ToList();
			foreach (var id in deleted)
			{
				Deleted[id] = _elements[id.IntegerValue];
				_elements.Remove(id.IntegerValue);
				Added.Remove(id);
				Modified.Remove(id);
			}

			return deleted;
		}

		/// <summary>
		/// Closes the document, raising DocumentClosing first.
		/// </summary>
		public bool Close(bool saveModified = false)
		{
			// saveModified is ignored and the active document closes too; Revit saves when it is
			// true and throws on closing the active document.
			DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(this));
			Application.Close(this);
			return true;
		}

		internal ElementId Add(Element element)
		{
			var id = new ElementId(++_lastId);
			_elements[id.IntegerValue] = element;
			if (OpenTransaction != null) Added.Add(id);
			return id;
		}

		internal void CheckModifiable()
		{
			if (OpenTransaction == null)
			{
				throw new InvalidOperationException("Modification of the document is forbidden: no transaction is open.");
			}
		}

		internal void MarkModified(ElementId id)
		{
			if (!Added.Contains(id)) Modified.Add(id);
		}

		internal void EndTransaction(bool commit)
		{
			var added = Added.ToList();
			var deleted = Deleted.Keys.ToList();
			var modified = Modified.ToList();
			if (commit)
			{
				UpdaterRegistry.Run(this, added, deleted, modified);
			}
			else
			{
				added.ForEach(id => _elements.Remove(id.IntegerValue));
				foreach (var element in Deleted) _elements[element.Key.IntegerValue] = element.Value;
			}

			Added.Clear();
			Deleted.Clear();
			Modified.Clear();
			OpenTransaction = null;
			if (commit && (added.Count > 0 || deleted.Count > 0 || modified.Count > 0))
			{
				Application.RaiseDocumentChanged(new DocumentChangedEventArgs(this, added, deleted, modified));
			}
		}

		/// <summary>
		/// Elements that were deleted in the transaction being committed, for the updaters' filters.
		/// </summary>
		internal Element GetDeletedElement(ElementId id) => Deleted.TryGetValue(id, out var element) ? element : null;
	}

	public enum TransactionStatus
	{
		Uninitialized,
		Started,
		RolledBack,
		Committed,
	}

	public class Transaction : IDisposable
	{
		private readonly Document _document;

		public Transaction(Document document, string name)
		{
			_document = document;
		}

		public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

		public TransactionStatus Start()
		{
			if (_document.OpenTransaction != null)
			{
				throw new InvalidOperationException("Starting a new transaction is not permitted while another is open.");
			}

			_document.OpenTransaction = this;
			return Status = TransactionStatus.Started;
		}

		public TransactionStatus Commit() => End(true);

		public TransactionStatus RollBack() => End(false);

		private TransactionStatus End(bool commit)
		{
			if (Status != TransactionStatus.Started)
			{
				throw new InvalidOperationException("The transaction has not been started.");
			}

			Status = commit ? TransactionStatus.Committed : TransactionStatus.RolledBack;
			_document.EndTransaction(commit);
			return Status;
		}

		/// <summary>
		/// A transaction still open is rolled back.
		/// </summary>
		public void Dispose()
		{
			if (Status == TransactionStatus.Started) RollBack();
		}
	}
}

namespace Autodesk.Revit.DB.Events
{
	public class DocumentChangedEventArgs : EventArgs
	{
		private readonly Document _document;
		private readonly ICollection<ElementId> _added, _deleted, _modified;

		internal DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
		{
			_document = document;
			_added = added;
			_deleted = deleted;
			_modified = modified;
		}

		public Document GetDocument() => _document;
		public ICollection<ElementId> GetAddedElementIds() => _added;
		public ICollection<ElementId> GetDeletedElementIds() => _deleted;
		public ICollection<ElementId> GetModifiedElementIds() => _modified;
	}

	public class DocumentClosingEventArgs : EventArgs
	{
		internal DocumentClosingEventArgs(Document document) { Document = document; }

		public Document Document { get; }
	}
}
