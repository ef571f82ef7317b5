using System.Collections.Generic;
using VALVITRA.GlobalsForRevit;

namespace SelveNia.Services.Communications
{
    /// <summary>
    /// Interface intended for the consumer/client to interact with the Revit plugin
    /// server, encapsulating communications.
    /// </summary>
    public interface IRevitAdapter
    {
        /// <summary>
        /// Configures the callback responses to execute the given callback operation object
        /// supplied.
        /// </summary>
        /// <param name="responseCallback">Operation callback to execute calls on.</param>
        void SetResponseCallback(IRevitCallback responseCallback);

        /// <summary>
        /// Runs on a background task and does not report failures to the caller.
        /// </summary>
        void DoRevitAction<T>(RevitAction action, T dataObj, IRevitDataExporter<T> exporter)
            where T : IRevitExportable;
        void Cancel();

        /// <summary>
        /// These return null when communication fails.
        /// </summary>
        string GetRevitData(RevitAction action);
        List<ValvitraEle> GetRevitMaterialsData(RevitAction action);
        List<string> GetRevitStringMaterialsData(RevitAction action);

        void SelectElementsInRevit(RevitAction action, ElementFromRevit element);
        /// <summary>
        /// Sends the connection string to the design application, which reads the data itself.
        /// </summary>
        void NotifyRevitOfImportRequest(RevitAction action, string connectionString);
        void NotifyRevitOfStringMaterialsImportRequest(RevitAction action, string connectionString);
    }
}
