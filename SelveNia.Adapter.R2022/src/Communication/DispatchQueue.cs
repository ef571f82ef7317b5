/*
 * Routes incoming Revit actions. Enqueue either acts at once (an Escape keystroke to cancel, fresh
 * data for a running paint) or stores the action in one shared queue, and ProcessQueue later
 * drains that queue with a UIApplication. For each action, ProcessQueue hands its data to
 * RevitWorkManager, runs the matching call and then clears that data. The static notification
 * flags and ConnectionString are set when a notify action is enqueued and the flags are cleared
 * when it is dequeued. The Process*Immediately methods bypass the queue and return their results
 * directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Forms;
using VALVITRA.GlobalsForRevit;
using SelveNia.Adapter.R2022.Worker;
using SelveNia.Services.Communications;

namespace SelveNia.Adapter.R2022.Communication
{
    public class DispatchQueue
    {
        #region Const properties

        /// <summary>
        /// SendKeys notation for the Escape key, which CancelCurrentRevitWorker sends to Revit to
        /// abort its current operation.
        /// </summary>
        private const string CancelOperationKey = "{ESC}";

        #endregion // Const properties

        #region data

        /// <summary>
        /// Backing field for Instance, created on first access.
        /// </summary>
        private static DispatchQueue _instance;

        #endregion // data

        #region struct

        /// <summary>
        /// Brings the Revit main window to the front so that keystrokes from SendKeys reach it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);        

        #endregion // struct

        #region Properties

        /// <summary>
        /// Holds actions between Enqueue and ProcessQueue; ConcurrentQueue lets both run on
        /// different threads without locking.
        /// </summary>
        private ConcurrentQueue<RevitQueuedAction> Queue { get; set; }

        /// <summary>
        /// Gets or sets whether import notification is already clicked.
        /// </summary>
        /// <value>
        /// <c>true</c> if clicked.
        /// </value>
        public static bool IsImportNotificationClicked { get; set; }

        /// <summary>
        /// Counterpart of IsImportNotificationClicked for the string-materials notification: true
        /// from Enqueue until ProcessQueue dequeues that action.
        /// </summary>
        public static bool IsImportNotificationToGetStringMaterialsClicked { get; set; }

        /// <summary>
        /// Read from the "connectionString" entry of either notify action at enqueue time; the
        /// latest notify overwrites it.
        /// </summary>
        public static string ConnectionString { get; set; }

        public static DispatchQueue Instance => _instance ?? (_instance = new DispatchQueue());

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Checks run in order. Cancel sends Escape and is not queued. A Paint that arrives while a
        /// paint holds data replaces that data and is not queued. Nothing during a paint cancels
        /// the paint but is still queued.
        /// </summary>
        public static void Enqueue(RevitQueuedAction action)
        {
            if (IsCancelAction(action))
            {
                CancelCurrentRevitWorker();
                return;
            }
            if (IsPaintWorker(action))
            {
                Worker.RevitWorkManager.SetData(action.Data, action.AdditionalData);
                FocusOnRevitWindow();
                return;
            }
            if (IsFormerPaintWorker(action))
            {
                CancelCurrentRevitWorker();
            }

            // Setting these flags here, not in ProcessQueue, makes them read true as soon as the
            // notification arrives.
            if (RevitAction.NotifyRevit == action.Action)
            {
                ConnectionString = action.AdditionalData["connectionString"];
                IsImportNotificationClicked = true;                
            }

            if (RevitAction.NotifyRevitToGetStringMaterials == action.Action)
            {
                ConnectionString = action.AdditionalData["connectionString"];
                IsImportNotificationToGetStringMaterialsClicked = true;
            }

            Instance.Queue.Enqueue(action);
        }

        /// <summary>
        /// Runs a new worker synchronously and returns its string result without touching the
        /// queue.
        /// </summary>
        public static string ProcessImmediately<T>(Autodesk.Revit.UI.UIApplication application,
            RevitAction action) where T : Worker.RevitWorker,
            new()
        {
            return Worker.RevitWorkManager.Get(application, action, new T());
        }

        public static List<ValvitraEle> ProcessMaterialsImmediately<T>(Autodesk.Revit.UI.UIApplication application,
            RevitAction action,
            string cs) where T : Worker.RevitWorker,
            new()
        {
            return Worker.RevitWorkManager.GetMaterials(application, action, new T(), cs);
        }

        public static List<string> ProcessStringMaterialsImmediately<T>(Autodesk.Revit.UI.UIApplication application,
            RevitAction action,
            string cs) where T : Worker.RevitWorker,
            new()
        {
            return Worker.RevitWorkManager.GetStringMaterials(application, action, new T(), cs);
        }

        /// <summary>
        /// Drains until the queue is empty. Work runs only for actions matching no earlier branch.
        /// Notify actions just reset their flags, and the two GetVALVITRA material actions only
        /// store their data.
        /// </summary>
        public static void ProcessQueue<T>(Autodesk.Revit.UI.UIApplication application) where T : Worker.RevitWorker,
            new()
        {
            RevitQueuedAction action;
            while (Instance.Queue.TryDequeue(out action))
            {
                try
                {
                    // Each continue still passes through the finally block, so shared data is
                    // cleared after every action.
                    if (RevitAction.SelectElementsInRevit.Equals(action.Action))
                    {
                        Worker.RevitWorkManager.SetData(action.Data, action.AdditionalData);
                        Worker.RevitWorkManager.SelectElementsInRevit(application, action.Action, new T());
                        continue;
                    }

                    if (RevitAction.NotifyRevit.Equals(action.Action))
                    {
                        IsImportNotificationClicked = false;
                        continue;
                    }

                    if (RevitAction.NotifyRevitToGetStringMaterials.Equals(action.Action))
                    {
                        IsImportNotificationToGetStringMaterialsClicked = false;

                        continue;
                    }

                    if (RevitAction.GetVALVITRAMaterials.Equals(action.Action))
                    {
                        Worker.RevitWorkManager.SetData(action.Data, action.AdditionalData);
                        continue;
                    }

                    if (RevitAction.GetVALVITRAStringMaterials.Equals(action.Action))
                    {
                        Worker.RevitWorkManager.SetData(action.Data, action.AdditionalData);    
                        continue;
                    }
                    
                    Worker.RevitWorkManager.SetData(action.Data, action.AdditionalData);

                    Worker.RevitWorkManager.Work(application, action.Action, new T());
                }
                finally
                {
                    // With the data cleared, HasData is false, which keeps IsPaintWorker and
                    // IsFormerPaintWorker false until new data is set.
                    Worker.RevitWorkManager.SetData(null, null);
                }
            }
        }

        #region private helper methods

        /// <summary>
        /// Focus comes first because SendKeys types into whichever window is in the foreground.
        /// </summary>
        private static void CancelCurrentRevitWorker()
        {
            FocusOnRevitWindow();
            SendKeys.SendWait(CancelOperationKey);
        }

        private static void FocusOnRevitWindow()
        {
            // The Revit process is found through AppBase.RevitProcessId, and its main window
            // handle is brought forward.
            var revitProcess = System.Diagnostics.Process.GetProcessById(AppBase.RevitProcessId);
            var hWnd = revitProcess.MainWindowHandle;
            SetForegroundWindow(hWnd);
        }

        private static bool IsCancelAction(RevitQueuedAction action)
        {
            return action.Action == RevitAction.Cancel;
        }

        /// <summary>
        /// True only when the manager holds data, its current action is Paint and the incoming
        /// action is also Paint.
        /// </summary>
        private static bool IsPaintWorker(RevitQueuedAction action)
        {
            return (Worker.RevitWorkManager.HasData() &&
                    action.Action == RevitAction.Paint &&
                    Worker.RevitWorkManager.RevitAction == RevitAction.Paint);
        }

        /// <summary>
        /// True when the manager holds data for a Paint and the incoming action is Nothing.
        /// </summary>
        private static bool IsFormerPaintWorker(RevitQueuedAction action)
        {
            return (Worker.RevitWorkManager.HasData() &&
                    action.Action == RevitAction.Nothing &&
                    Worker.RevitWorkManager.RevitAction == RevitAction.Paint);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private DispatchQueue()
        {
            // The queue starts empty and is only ever reached through Instance.
            Queue = new ConcurrentQueue<RevitQueuedAction>();
        }        

        #endregion // private helper methods

        #endregion // Methods
    }
}
