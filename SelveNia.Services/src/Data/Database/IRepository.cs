using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SelveNia.Services.Data.Database
{
    /// <summary>
    /// A basic CRUD repository method which surfaces a unit of work and lets
    /// us interact with the database using typical methodology for the given
    /// unit of work itself.
    /// </summary>
    /// <typeparam name="T">Generic type shared by all custom type objects.</typeparam>
    public interface IRepository<T> : IDisposable
            where T : class
    {
        IQueryable<T> All();

        IQueryable<T> Filter(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// With index 0 and size 50, the first 50 rows are returned.
        /// </summary>
        IQueryable<T> Filter<TKey>(Expression<Func<T, bool>> filter, out int total, int index = 0, int size = 50);

        bool Contains(Expression<Func<T, bool>> predicate);

        T Find(params object[] keys);

        T Find(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Whether this writes to the store at once depends on whether the context is shared.
        /// </summary>
        T Create(T t);

        void Create(IEnumerable<T> list);

        int Delete(T t);

        int Delete(Expression<Func<T, bool>> predicate);

        /// <summary>
        /// Removes every row of the set.
        /// </summary>
        int Clear();

        int Update(T t);

        int Count { get; }

        T Refresh(T original);

        /// <summary>
        /// Returns the number of rows written.
        /// </summary>
        int Save();

        bool IsModified(T t);
    }
}
