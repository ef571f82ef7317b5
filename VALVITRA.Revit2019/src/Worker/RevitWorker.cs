/*
 * Abstract base for Revit workers, holding the UI application, the active document and a temp
 * folder named after the app under the system temp path; setup creates that folder and cleanup
 * deletes its files with retries.
 */
using Autodesk.Revit.UI;
using System.IO;
using VALVITRA.GlobalsForRevit;
using Document = Autodesk.Revit.DB.Document;

namespace VALVITRA.Revit2019.Worker
{
    public abstract class RevitWorker
    {
        protected const int NumRetries = 5;
        protected const int WaitTime = 1000;

        protected UIApplication RevitUIApp { get; private set; }
        protected Document ActiveDocument { get; set; }
        protected static string TempFolderPath { get; private set; }

        protected void SetupTemporaryFolders() {
            TempFolderPath = Path.Combine(System.IO.Path.GetTempPath(), variables.AppName);

             if (!Directory.Exists(TempFolderPath)) {
                Directory.CreateDirectory(TempFolderPath);
            }
         }

        protected void CleanupTempFiles()
        {
            
            // TempFolderPath is static and set only by SetupTemporaryFolders, so cleanup does
            // nothing until some worker has called it.
            if (TempFolderPath == null)
                return;

            foreach (var file in Directory.GetFiles(TempFolderPath))
            {
                RevitWorkManager.Execute(NumRetries, WaitTime, () => File.Delete(file));
            }
        }
    }
}
