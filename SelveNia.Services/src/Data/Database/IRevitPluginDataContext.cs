/*
 * Reports whether a given entity counts as modified in the data context.
 */
namespace SelveNia.Services.Data.Database
{
    public interface IRevitPluginDataContext
    {
        bool IsModified<TEntity>(TEntity entity) where TEntity : class;
    }
}
