using System.Collections.Generic;

namespace SelveNia.Services.Communications
{
    /// <summary>
    /// Exports a Revit exportable object to the data sent with a command.
    /// </summary>
    public interface IRevitDataExporter<in T> : IDataExporter<Dictionary<string, string>, T>
        where T : IRevitExportable
    {
    }
}
