// Stand-in for Azure Mobile Apps' IMobileServiceTableQuery: a LINQ query over a sync table. It
// runs on the local store (ToListAsync, ToCollectionAsync) or, given to PullAsync, picks the
// server rows to keep.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;

namespace Microsoft.WindowsAzure.MobileServices
{
    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        IMobileServiceTableQuery<U> Select<U>(Expression<Func<T, U>> selector);

        Task<List<T>> ToListAsync();

        Task<MobileServiceCollection<T, T>> ToCollectionAsync();
    }

    /// <summary>
    /// TRow is the table's type and T the type after any Select; Shape turns the table's rows into
    /// the query's results.
    /// </summary>
    internal sealed class MobileServiceTableQuery<TRow, T> : IMobileServiceTableQuery<T>
    {
        internal MobileServiceTableQuery(MobileServiceSyncTable<TRow> table, Func<IQueryable<TRow>, IQueryable<T>> shape)
        {
            Table = table;
            Shape = shape;
        }

        internal MobileServiceSyncTable<TRow> Table { get; }

        internal Func<IQueryable<TRow>, IQueryable<T>> Shape { get; }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            var shape = Shape;
            return new MobileServiceTableQuery<TRow, T>(Table, rows => shape(rows).Where(predicate));
        }

        public IMobileServiceTableQuery<U> Select<U>(Expression<Func<T, U>> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            var shape = Shape;
            return new MobileServiceTableQuery<TRow, U>(Table, rows => shape(rows).Select(selector));
        }

        public async Task<List<T>> ToListAsync()
        {
            var rows = await Table.ReadLocalAsync();
            return Apply(rows).ToList();
        }

        public async Task<MobileServiceCollection<T, T>> ToCollectionAsync()
        {
            return new MobileServiceCollection<T, T>(await ToListAsync());
        }

        internal IEnumerable<T> Apply(IEnumerable<TRow> rows)
        {
            return Shape(rows.AsQueryable());
        }
    }
}
