/*
 * Produces a TOut export from any object that exports TOut itself.
 */
namespace SelveNia.Services.Communications
{
    public interface IDataExporter<out TOut, in TExportable> where TExportable : IDataExportable<TOut>
    {
        TOut ExportData(TExportable obj);
    }
}
