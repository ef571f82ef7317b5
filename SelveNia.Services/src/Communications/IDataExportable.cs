/*
 * Lets an object turn itself into an export value of type T.
 */
namespace SelveNia.Services.Communications
{
    public interface IDataExportable<out T>
    {
        T ExportData();
    }
}
