/*
 * Prepares a temporary copy of the Revit family data file and clears old temporary files, retrying
 * file operations that fail. CreateTemporaryMasterMaterial first empties the temp folder through
 * CleanupTempFiles, ensures the folder exists, then copies the source file to the temp path
 * through RevitWorkManager.Execute. Execute retries an action after a fixed delay built from a
 * one-shot timer, and InTransaction wraps a document change in a named Revit transaction.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using VALVITRA.GlobalsForRevit;

namespace VALVITRA.Revit2019.Worker
{
    public class RevitBaseWorker
    {
        #region variables
        protected const int NumRetries = 15;
        protected const int WaitTime = 1000;

        /// <summary>
        /// Static, so the path set by one worker is seen by every instance.
        /// </summary>
        private static string _temporaryMasterMaterialPath;
        #endregion
        public void CreateTemporaryMasterMaterial()
        {
            CleanupTempFiles();

            _temporaryMasterMaterialPath = variables.TempRevitMaterialPath;

            if (!Directory.Exists(variables.TempFolderPath))
            {
                Directory.CreateDirectory(variables.TempFolderPath);
            }

           // The true flag lets the copy overwrite an existing temp file; failures are retried
           // through RevitWorkManager.Execute with NumRetries and WaitTime.
           RevitWorkManager.Execute(NumRetries, WaitTime, () =>
                {
                    File.Copy(variables.RevitFamilyDataPath, _temporaryMasterMaterialPath, true);
                });
            
        }
        public void CleanupTempFiles()
        {
            if (variables.TempFolderPath == null)
                return;

            if (!Directory.Exists(variables.TempFolderPath))
                return;

            foreach (var file in Directory.GetFiles(variables.TempFolderPath))
            {
                Execute(NumRetries, WaitTime, () => File.Delete(file));
            }
        }
        /// <summary>
        /// Runs the action up to numRetries + 1 times: with 15 and 1000, each of the first fifteen
        /// failures waits one second, and the sixteenth rethrows its exception. Wait blocks the
        /// calling thread during each delay.
        /// </summary>
        protected void Execute(int numRetries, int waitTime, Action action)
        {
            bool retry = true;

            int retryCount = 0;
            do
            {
                try
                {
                    action.Invoke();

                    retry = false;
                }
                catch (Exception)
                {
                    retryCount++;
                    if (retryCount > numRetries)
                        throw;

                    Delay(waitTime).Wait();
                }
            } while (retry == true && retryCount <= numRetries);
        }

        protected void SetupTemporaryFolders()
        {
            if (!Directory.Exists(variables.TempFolderPath))
            {
                Directory.CreateDirectory(variables.TempFolderPath);
            }
        }

        private string TemporaryMasterMaterialPath
        {
            get { return _temporaryMasterMaterialPath; }
        }

        protected static void DisplayErrorMessage(string message)
        {
            MessageBox.Show(message);
        }


        protected static void InTransaction (Document document, string name, Action<Document> action)
        {
            // Disposing the transaction rolls it back when the action throws before Commit.
            using var transaction = new Transaction(document, name);

            transaction.Start();

            action.Invoke(document);

            transaction.Commit();

        }


        private static Task Delay(int milliseconds)
        {
            var tcs = new TaskCompletionSource<object>();

            System.Threading.Timer timer = null;
            // The timer starts only when Change is called, after the local is assigned, so the
            // callback can dispose it; period -1 makes it fire once, completing the task.
            timer = new System.Threading.Timer(s => { tcs.SetResult(null); timer.Dispose(); });
            timer.Change(milliseconds, -1);

            return tcs.Task;
        }
    }
}
