/*
 * Connects the add-in to Revit's application events and keeps the cached material lists current.
 * App passes its constants to AppBase and, at startup, registers a material updater that calls
 * back into UpdateMaterials. Each view activation stores the active document, asks the worker for
 * the project GUID, refreshes materials and attaches the DocumentChanged handler. Each idle tick
 * reloads materials when the DispatchQueue flags ask for it, then drains the queue, and turns any
 * exception into a task message. The Update methods read currentDocument, which only
 * OnViewActivated assigns, so they depend on a view having been activated first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using Autodesk.Revit.DB;
using Communication = SelveNia.Adapter.R2022.Communication;

namespace VALVITRA.Revit2019
{
    // ReSharper disable once UnusedMember.Global - Interface Impl
    // ReSharper disable once ClassNeverInstantiated.Global - Class Should Remain
    public class App : SelveNia.Adapter.R2022.AppBase
    {
        #region Constant Strings
        /// <summary>
        /// Shared title for the task message in all three catch branches of OnIdling.
        /// </summary>
        public const string UnableToAddWallsError = "Unable to add walls to Revit";

        private const string ServiceEndpoint = "VALVITRARevitConnector";
        private const string ButtonName = "Assembly Builder ™";
        private const string ButtonDescription = "Assembly Builder ™";
        private const string RibbonTabName = "VALVITRA";
        private const string RibbonPanelName = "VALVITRA";
        private const string ButtonToolTip =
            "Assembly Builder ™ , select and apply VALVITRA Walls or Floor/Ceiling Assemblies to your project.";
        private const string ButtonImageRelativePath = @"Resources\Media\Images\VALVITRA-Ribbon-Button-Big.png";

        private const string ToolTipImageRelativePath = @"Resources\Media\Images\VALVITRA-Ribbon-Tooltip.png";

        /// <summary>
        /// The new modifier hides an inherited AppName member; this value is the one the
        /// constructor passes on.
        /// </summary>
        private new const string AppName = "VALVITRA Revit Plugin";
        private const string AppManufacturer = "VALVITRA";
        private const string AppExe = @"VALVITRARevitAddinGUI.exe";
        private const string DevProjectName = "VALVITRARevitAddinGUI";
        #endregion

        /// <summary>
        /// Assigned on every view activation and read by the three Update methods to build a fresh
        /// UIApplication.
        /// </summary>
        private Document currentDocument;

        /// <summary>
        /// The constructor only forwards the constants above to the AppBase constructor, in the
        /// order that constructor takes them.
        /// </summary>
        public App() : base(ServiceEndpoint, typeof(App).Assembly, ButtonName, ButtonDescription,
            RibbonTabName, RibbonPanelName, ButtonImageRelativePath, ButtonToolTip, ToolTipImageRelativePath,
            AppName, AppExe, AppManufacturer, DevProjectName)
        {

        }

        public override Result OnStartup(UIControlledApplication revitInstance)
        {
            // Base startup runs first, and its result is returned unchanged after the updater is
            // registered.
            var result = base.OnStartup(revitInstance);
            var updater = new Updaters.MaterialWatcherUpdater(revitInstance.ActiveAddInId, UpdateMaterials);
            UpdaterRegistry.RegisterUpdater(updater);
            // The trigger fires on any change type for elements of class Material, and the updater
            // was given UpdateMaterials as its callback.
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), new ElementClassFilter(typeof(Material)), Element.GetChangeTypeAny());
            return result;
        }

        protected override void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            currentDocument = e.CurrentActiveView.Document;
            // Rebuilt on each activation so that later worker calls use the application of the
            // document now in view.
            UIApplication = new UIApplication(currentDocument.Application);
            // get building guid
            CurrentProjectGUID =
                Communication.DispatchQueue.ProcessImmediately<VALVITRARevitWorker>(UIApplication,
                    SelveNia.Services.Communications.RevitAction.GetSetProjectGUID);
            // Materials are reloaded on every activation, so switching to another open document
            // replaces the cache with that document's materials.
            UpdateMaterials();

            // Removing the handler first keeps repeated activations from attaching it more than
            // once, and removing a handler that is not attached does nothing.
            UIApplication.Application.DocumentChanged -= OnDocumentChanged;
            UIApplication.Application.DocumentChanged += OnDocumentChanged;
        }

        protected override void OnIdling(object sender, IdlingEventArgs e)
        {
            // Idling events whose sender is not a UIApplication are ignored.
            if (!(sender is UIApplication uiApp)) return;
            try
            {
                //Revit 2020 above  - re-load materials and notify user
                if (Communication.DispatchQueue.IsImportNotificationClicked)
                {
                    UpdateVALVITRAMaterials(Communication.DispatchQueue.ConnectionString);
                }

                if (Communication.DispatchQueue.IsImportNotificationToGetStringMaterialsClicked)
                {
                    UpdateVALVITRAStringMaterials(Communication.DispatchQueue.ConnectionString);
                }

                // The queue is drained after the two flag checks, so a material reload requested
                // in the same tick happens before queued actions run.
                Communication.DispatchQueue.ProcessQueue<VALVITRARevitWorker>(uiApp);
            }
            catch (ArgumentException ex)
            {
                // Catch order matters: ArgumentException and IOException get specific advice, and
                // everything else falls through to the generic message.
                ShowTaskMessage(UnableToAddWallsError,
                    "Update VALVITRA Revit Plugin or contact VALVITRA Support for an updated Master Wall Database.",
                    WrapExceptionForUserMessage(ex));
            }
            catch (IOException ex)
            {
                ShowTaskMessage(UnableToAddWallsError,
                    "Permissions for VALVITRA Revit Plugin are incorrect. If problems persist, reinstall " +
                    "VALVITRA Revit Plugin.", WrapExceptionForUserMessage(ex));
            }
            catch (Exception ex)
            {
                ShowTaskMessage(UnableToAddWallsError,
                    "An unknown error has occured. If the problem persists, restart Revit.",
                    WrapExceptionForUserMessage(ex));
            }
        }

        public void UpdateMaterials()
        {
            // Replaces CurrentMaterials with whatever the worker returns for GetVALVITRAMaterials
            // in the current document.
            CurrentMaterials = Communication.DispatchQueue.ProcessImmediately<VALVITRARevitWorker>(
                new UIApplication(currentDocument.Application),
                SelveNia.Services.Communications.RevitAction.GetVALVITRAMaterials);
        }

        public void UpdateVALVITRAMaterials(string cs)
        {
            // cs comes from DispatchQueue.ConnectionString when OnIdling calls this method.
            matList = Communication.DispatchQueue.ProcessMaterialsImmediately<VALVITRARevitWorker>(
                new UIApplication(currentDocument.Application),
                SelveNia.Services.Communications.RevitAction.GetVALVITRAMaterials, cs);
        }

        public void UpdateVALVITRAStringMaterials(string cs)
        {
            stringMatList = Communication.DispatchQueue.ProcessStringMaterialsImmediately<VALVITRARevitWorker>(
                new UIApplication(currentDocument.Application),
                SelveNia.Services.Communications.RevitAction.GetVALVITRAStringMaterials, cs);
        }

        /// <summary>
        /// Refreshes the cached materials when a changed element is a Material or was deleted.
        /// </summary>
        private void OnDocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            var deletedElements = e.GetDeletedElementIds();
            // Union drops duplicate ids, so an id reported in more than one list is checked once.
            var modifiedElements = e.GetAddedElementIds().Union(deletedElements)
                .Union(e.GetModifiedElementIds());
            foreach (var elementId in modifiedElements)
            {
                // Ids are looked up in the document that changed. A deleted element can no longer
                // be looked up, so a deletion refreshes the materials too.
                var material = e.GetDocument().GetElement(elementId) as Material;
                if (material == null && !deletedElements.Contains(elementId)) continue;

                UpdateMaterials();

                // Returning after the first match limits each DocumentChanged event to at most one
                // refresh, however many materials changed.
                return;
            }

        }

    }
}
