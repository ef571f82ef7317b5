/*
 * Base for workers that act on the Revit model. Each entry point records the UI application and,
 * depending on the call, the data function, action and connection string, then returns nothing or
 * null for subclasses to extend. It also manages a per-app temporary folder whose files are
 * deleted with retries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VALVITRA.GlobalsForRevit;
using SelveNia.Adapter.R2022.Helpers;
using SelveNia.Services.Communications;

namespace SelveNia.Adapter.R2022.Worker
{
    public abstract class RevitWorker
    {
        /// <summary>
        /// Retry settings for file deletion: up to 5 retries, 1000 ms apart.
        /// </summary>
        protected const int NumRetries = 5;
        protected const int WaitTime = 1000;
        
        protected UIApplication RevitUIApp { get; private set; }
        protected Document ActiveDocument { get; set; }
        /// <summary>
        /// Static, so once any worker sets up the folder, every worker shares that path.
        /// </summary>
        protected static string TempFolderPath { get; private set; }

        private Func<DynamicDictionary> _appDataFunc;

        /// <summary>
        /// Calls the stored function on each read, so it returns whatever data RevitWorkManager
        /// holds at that moment.
        /// </summary>
        protected object AppData => _appDataFunc();
        protected RevitAction Action {get; private set;}
        protected string ConnectionString {get; private set;}

        public virtual void DoWork(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, Dictionary<string, string> additionalData)
        {
            RevitUIApp = uiApp;
            _appDataFunc = getDataFunc;
        }
        
        /// <summary>
        /// Records only the UI application; the action is not stored.
        /// </summary>
        public virtual String DoGet(UIApplication uiApp, RevitAction action)
        {
            RevitUIApp = uiApp;
            return null;
        }
        
        /// <summary>
        /// The string argument becomes ConnectionString; getDataFunc is not stored.
        /// </summary>
        public virtual List<ValvitraEle> DoGetMaterials(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, string additionalData)
        {
            RevitUIApp = uiApp;
            Action = action;
            ConnectionString = additionalData;
            return null;
        }

        public virtual List<String> DoGetStringMaterials(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc,
            string additionalData)
        {
            RevitUIApp = uiApp;
            Action = action;
            ConnectionString = additionalData;
            return null;
        }

        public virtual void SelectElementsInRevit(UIApplication uiApp, RevitAction action, Func<DynamicDictionary> getDataFunc, Dictionary<string, string> additionalData)
        {
            RevitUIApp = uiApp;
            _appDataFunc = getDataFunc;
        }
        
        protected void SetupTemporaryFolders()
        {
            // The folder is %TEMP%\AppName, and creation is skipped when it already exists.
            TempFolderPath = Path.Combine(Path.GetTempPath(), AppBase.AppName);

            if (!Directory.Exists(TempFolderPath))
            {
                Directory.CreateDirectory(TempFolderPath);
            }
        }
        
        /// <summary>
        /// Deletes top-level files only. A file that stays locked gets 6 attempts about a second
        /// apart, and the final exception ends the loop, leaving later files in place.
        /// </summary>
        protected void CleanupTempFiles()
        {
            // There is nothing to clean before SetupTemporaryFolders has run.
            if (TempFolderPath == null)
                return;
            
            foreach (var filePath in Directory.GetFiles(TempFolderPath))
            {
                RevitWorkManager.Execute(NumRetries, WaitTime, () => {
                    File.Delete(filePath);
                });
            }
        }
    }
}
