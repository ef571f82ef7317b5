using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;

namespace SelveNia.Services.Data.Database.Implementation
{
    /// <summary>
    /// A repository designed to handle your typical CRUD database usage, surfacing the
    /// data using whatever unit of work the given connection/context typically uses.
    /// </summary>
    /// <typeparam name="TObject">Generic type to support the various objects the repository is meant to handle.</typeparam>
    /// <typeparam name="TContext">Generic type to accept any db connection/context given.</typeparam>
    public class Repository<TObject, TContext> : IRepository<TObject>
        where TObject : class
        where TContext : RevitPluginDataContext
    {
        /// <summary>
        /// The database context to be passed in as the unit of work to access the database using.
        /// </summary>
        protected TContext Context;

        /// <summary>
        /// Shares the unit of work with a consumer or has its own unit of work?
        /// </summary>
        protected readonly bool ShareContext;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="context">A database context using EntityFramework.</param>
        public Repository(TContext context)
        {
            Context = context;
            ShareContext = true;
        }
        #region Mandatory Overrides from IRepository

        /// <summary>
        /// Sets the DbSet using the given generic object type
        /// </summary>
        protected DbSet<TObject> DbSet
        {
            // Resolves the set on every access, so it always follows whatever context is currently
            // assigned.
            get { return Context.Set<TObject>(); }
        }

        /// <see cref="System.IDisposable.Dispose"/>
        public void Dispose()
        {
            if (!ShareContext && (Context != null))
                Context.Dispose();
        }

        /// <see cref="IRepository.All"/>
        public virtual IQueryable<TObject> All()
        {
            // The result is deferred; no query runs until the caller enumerates it.
            return DbSet.AsQueryable();
        }

        /// <see cref="IRepository.Filter"/>
        public virtual IQueryable<TObject> Filter(Expression<Func<TObject, bool>> predicate)
        {
            // Composes the predicate into the query, so it is translated to SQL rather than run in
            // memory.
            IQueryable<TObject> query = DbSet.Where(predicate);
            return query.AsQueryable();
        }

        /// <see cref="IRepository.Filter"/>
        public IQueryable<TObject> Filter<TKey>(Expression<Func<TObject, bool>> filter, out int total, int index = 0, int size = 50)
        {
            // Overload resolution picks the non-generic Filter here, so TKey never affects the
            // result.
            return Filter(filter, out total, index, size);
        }

        /// <see cref="IRepository.Filter"/>
        public virtual IQueryable<TObject> Filter(Expression<Func<TObject, bool>> filter, out int total, int index = 0, int size = 50)
        {
            // Index is zero-based. With index 2 and size 50, skipCount is 100, so rows 101 to 150
            // are returned.
            int skipCount = index * size;
            // A null filter means the whole set is paged.
            IQueryable<TObject> resultSet = filter != null ? DbSet.Where(filter).AsQueryable() : DbSet.AsQueryable();
            // Counts every matching row before paging, so callers can work out the page count.
            total = resultSet.Count();
            // Skip is only added when there is something to skip; the first page uses Take alone.
            resultSet = skipCount == 0 ? resultSet.Take(size) : resultSet.Skip(skipCount).Take(size);
            return resultSet.AsQueryable();
        }

        /// <see cref="IRepository.Contains"/>
        public bool Contains(Expression<Func<TObject, bool>> predicate)
        {
            // A null predicate is not handled here.
            return DbSet.Count(predicate) > 0;
        }

        /// <see cref="IRepository.Find"/>
        public virtual TObject Find(params object[] keys)
        {
            // Keys must be given in the order the entity's key columns are declared. Find checks
            // tracked entities before it queries the store.
            return DbSet.Find(keys);
        }

        /// <see cref="IRepository.Find"/>
        public virtual TObject Find(Expression<Func<TObject, bool>> predicate)
        {
            // Returns null when nothing matches. With several matches, the first one in store
            // order is returned.
            return DbSet.FirstOrDefault(predicate);
        }

        /// <see cref="IRepository.Create"/>
        public virtual TObject Create(TObject entity)
        {
            TObject newEntry = DbSet.Add(entity);
            // Changes are only written here when the context is not shared. With a shared context,
            // the caller must call Save.
            if (!ShareContext)
                Context.SaveChanges();

            return newEntry;
        }

        /// <see cref="IRepository.Create"/>
        public virtual void Create(System.Collections.Generic.IEnumerable<TObject> list)
        {
            // Each item goes through Create, so any override of Create also applies to bulk
            // inserts.
            foreach (TObject item in list)
            {
                Create(item);
            }
        }

        /// <see cref="IRepository.Count"/>
        public virtual int Count
        {
            get { return DbSet.Count(); }
        }

        /// <see cref="IRepository.Refresh"/>
        public TObject Refresh(TObject original)
        {
            // Attach marks the entity Unchanged and does not reload its values from the store.
            return DbSet.Attach(original);
        }

        /// <see cref="IRepository.Save"/>
        public int Save()
        {
            return Context.SaveChanges();
        }

        /// <see cref="IRepository.IsModified"/>
        public bool IsModified(TObject t)
        {
            return Context.IsModified(t);
        }

        /// <see cref="IRepository.Delete"/>
        public virtual int Delete(TObject entity)
        {
            // Remove requires the entity to be tracked by this context.
            DbSet.Remove(entity);
            if (!ShareContext)
                return Context.SaveChanges();
            return 0;
        }

        public virtual int DeleteAll()
        {
            // Enumerating the set loads every row before removing it. Nothing is saved here, so
            // the return value is always 0.
            foreach (TObject item in DbSet)
            {
                DbSet.Remove(item);
            }
            return 0;
        }

        /// <see cref="IRepository.Clear"/>
        public virtual int Clear()
        {
            // Every row is loaded and marked Deleted. The rows only disappear from the store once
            // SaveChanges runs.
            foreach (TObject item in DbSet)
            {
                DbSet.Remove(item);
            }
            if (!ShareContext)
                return Context.SaveChanges();
            return 0;
        }

        /// <see cref="IRepository.Update"/>
        public virtual int Update(TObject entity)
        {
            // The entry is taken before Attach. Setting its state to Modified then flags every
            // property for update.
            DbEntityEntry<TObject> entry = Context.Entry(entity);
            DbSet.Attach(entity);
            entry.State = EntityState.Modified;
            if (!ShareContext)
                return Context.SaveChanges();
            return 0;
        }

        /// <see cref="IRepository.Delete"/>
        public virtual int Delete(Expression<Func<TObject, bool>> predicate)
        {
            // The matching rows are materialized while they are being enumerated for removal.
            var objects = Filter(predicate);
            foreach (var obj in objects)
            {
                DbSet.Remove(obj);
            }
            if (!ShareContext)
                return Context.SaveChanges();
            return 0;
        }

        #endregion Mandatory Overrides from IRepository
    }
}
