using System.Data.Common;
using System.Data.Entity;

namespace SelveNia.Services.Data.Database
{
    /// <summary>
    /// The EntityFramework unit of work that Repository works through.
    /// </summary>
    public class RevitPluginDataContext : DbContext, IRevitPluginDataContext
    {
        public RevitPluginDataContext(DbConnection existingConnection, bool contextOwnsConnection)
            : base(existingConnection, contextOwnsConnection)
        {
        }

        public bool IsModified<TEntity>(TEntity entity) where TEntity : class
        {
            // An entity this context does not track has Detached state, so it reports false rather
            // than throwing.
            return Entry(entity).State == EntityState.Modified;
        }
    }
}
