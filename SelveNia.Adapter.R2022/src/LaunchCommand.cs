/*
 * Ribbon command that starts the external program, or brings its window forward if the process
 * started earlier is still running. The process is kept in a static field shared by all runs of
 * the command. Closing the document that was active at launch closes and ends that process.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace SelveNia.Adapter.R2022
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class LaunchCommand : IExternalCommand
    {
        /// <summary>
        /// Win32 call used to give focus to the running program's main window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetActiveWindow", SetLastError = true)]
        public static extern IntPtr SetActiveWindow(IntPtr hWnd);
        
        /// <summary>
        /// Null until the first successful launch, and reset to null when its state cannot be read.
        /// </summary>
        private static Process _pluginProcess;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var document = commandData.Application.ActiveUIDocument.Document;
            
            if (IsPluginOpen())
            {
                SetActiveWindow(_pluginProcess.MainWindowHandle);
                return Result.Succeeded;
            }

            try
            {
                _pluginProcess = AppBase.Launch();
                
                // Tied to the document that was active at launch. The handler reads the static
                // field when it runs, so it closes whichever process is tracked at that moment.
                // Removing before adding keeps one subscription per document, however many times
                // the command runs.
                document.DocumentClosing -= OnDocumentClosing;
                document.DocumentClosing += OnDocumentClosing;
            }
            catch (Exception e)
            {
                // A launch failure is shown to the user, and the command still reports success.
                MessageBox.Show("Failed to launch:\n" + e.Message);
            }

            return Result.Succeeded;
        }
        
        private bool IsPluginOpen()
        {
            try
            {
                // HasExited can throw; the catch treats that as closed and clears the field so the
                // next run launches again.
                return _pluginProcess != null && !_pluginProcess.HasExited;
            }
            catch (Exception)
            {
                _pluginProcess = null;
                return false;
            }
        }
        
        private static void OnDocumentClosing(object sender, DocumentClosingEventArgs eventArgs)
        {
            CloseApp(_pluginProcess);
        }

        /// <summary>
        /// Asks the main window to close, then kills the process without waiting. The using
        /// disposes the Process object. Any exception, for example from a null process, is ignored.
        /// </summary>
        private static void CloseApp(Process processToClose)
        {
            try
            {
                using (processToClose)
                {
                    if (!processToClose.HasExited)
                    {
                        processToClose.CloseMainWindow();
                    }
                
                    processToClose.Kill();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
