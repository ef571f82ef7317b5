// Plain stand-in for the Revit API's dynamic model updaters (Autodesk.Revit.DB): registered updaters
// run when a committed transaction changed elements that pass their triggers' filters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class AddInId
	{
		public AddInId(Guid val) { Guid = val; }

		public Guid Guid { get; }
	}

	public class UpdaterId
	{
		public UpdaterId(AddInId addInId, Guid guid) { AddInId = addInId; Guid = guid; }

		public AddInId AddInId { get; }
		public Guid Guid { get; }

		public override bool Equals(object obj) => obj is UpdaterId other && other.Guid == Guid && other.AddInId.Guid == AddInId.Guid;
		public override int GetHashCode() => Guid.GetHashCode();
	}

	public enum ChangePriority
	{
		GridsLevelsReferencePlanes,
		FloorsRoofsStructuralWalls,
		MassingAndDivision,
		Structure,
		FreeStandingComponents,
		Annotations,
		Views,
		DoorsOpeningsWindows,
		RoomsSpacesZones,
		MEPFixtures,
		MEPAccessoriesFittingsSegmentsWires,
		MEPSystems,
		Rebar,
	}

	public class ChangeType
	{
		internal static readonly ChangeType Any = new ChangeType();

		private ChangeType() { }
	}

	public interface IUpdater
	{
		void Execute(UpdaterData data);
		string GetAdditionalInformation();
		ChangePriority GetChangePriority();
		UpdaterId GetUpdaterId();
		string GetUpdaterName();
	}

	public class UpdaterData
	{
		private readonly Document _document;
		private readonly ICollection<ElementId> _added, _deleted, _modified;

		internal UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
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

	public static class UpdaterRegistry
	{
		private class Trigger
		{
			public UpdaterId Updater;
			public ElementFilter Filter;
		}

		private static readonly List<IUpdater> _updaters = new List<IUpdater>();
		private static readonly List<Trigger> _triggers = new List<Trigger>();

		public static void RegisterUpdater(IUpdater updater)
		{
			if (IsUpdaterRegistered(updater.GetUpdaterId()))
			{
				throw new ArgumentException("The updater is already registered.", nameof(updater));
			}

			_updaters.Add(updater);
		}

		public static bool IsUpdaterRegistered(UpdaterId id) => _updaters.Any(u => u.GetUpdaterId().Equals(id));

		public static void UnregisterUpdater(UpdaterId id)
		{
			_updaters.RemoveAll(u => u.GetUpdaterId().Equals(id));
			_triggers.RemoveAll(t => t.Updater.Equals(id));
		}

		/// <summary>
		/// The change type is ignored here: a trigger fires on any addition, deletion or change
		/// that passes its filter, while Revit honours the ChangeType given.
		/// </summary>
		public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
		{
			if (!IsUpdaterRegistered(id))
			{
				throw new ArgumentException("The updater is not registered.", nameof(id));
			}

			_triggers.Add(new Trigger { Updater = id, Filter = filter });
		}

		internal static void Run(Document document, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
		{
			foreach (var updater in _updaters.ToList())
			{
				var triggers = _triggers.Where(t => t.Updater.Equals(updater.GetUpdaterId())).ToList();
				List<ElementId> Passing(IEnumerable<ElementId> ids, Func<ElementId, Element> find) =>
					ids.Where(id => triggers.Any(t => find(id) is Element e && t.Filter.PassesFilter(e))).ToList();

				var data = new UpdaterData(document, Passing(added, document.GetElement), Passing(deleted, document.GetDeletedElement), Passing(modified, document.GetElement));
				if (data.GetAddedElementIds().Count + data.GetDeletedElementIds().Count + data.GetModifiedElementIds().Count > 0)
				{
					updater.Execute(data);
				}
			}
		}
	}
}
