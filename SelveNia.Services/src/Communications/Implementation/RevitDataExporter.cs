/*
 * Exports a Revit exportable by returning the string dictionary its own ExportData call produces.
 */
using System.Collections.Generic;

namespace SelveNia.Services.Communications.Implementation
{
    public class RevitDataExporter : IRevitDataExporter<IRevitExportable>
    {
        public Dictionary<string, string> ExportData(IRevitExportable obj)
        {
            return obj.ExportData();
        }
    }
}
