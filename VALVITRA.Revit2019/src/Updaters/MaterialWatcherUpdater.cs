/*
 * Calls a supplied callback whenever Revit reports changes to materials. Execute gathers the ids
 * Revit passes for added, deleted and modified elements, and invokes the action for each id that
 * resolves to a Material in the document.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace VALVITRA.Revit2019.Updaters
{
    public class MaterialWatcherUpdater : IUpdater
    {
        private static AddInId _appId;
        private static UpdaterId _updaterId;
        public Action _action;


        public MaterialWatcherUpdater(AddInId id, Action action)
        {
            _appId = id;
            // The updater id pairs the add-in id with a fixed GUID. Both static fields are
            // replaced each time an instance is constructed.
            _updaterId = new UpdaterId(_appId, new Guid("25782AA3-9DAE-44F3-BD70-D79364C9695C"));
            _action = action;
        }

        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();

            // Union drops duplicate ids, so each id is checked once. The action still runs once
            // per matching material, not once per call.
            foreach (ElementId id in data.GetAddedElementIds().Union(data.GetDeletedElementIds()).Union(data.GetModifiedElementIds()))
            {
                var material = doc.GetElement(id) as Material;
                if (material != null)
                {
                    _action.Invoke();
                }
            }
        }

        public string GetAdditionalInformation()
        {
            return "This updater watches for changes to materials";
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.FreeStandingComponents;
        }

        public UpdaterId GetUpdaterId()
        {
            return _updaterId;
        }

        public string GetUpdaterName()
        {
            return "ElevationWatcherUpdater";
        }
    }
}
