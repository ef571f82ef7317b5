using System.Collections.Generic;

namespace SelveNia.Services.Communications
{
    /// <summary>
    /// An object that exports itself in the form the add-in's DoCommand takes.
    /// </summary>
    public interface IRevitExportable : IDataExportable<Dictionary<string, string>>
    {
    }
}
