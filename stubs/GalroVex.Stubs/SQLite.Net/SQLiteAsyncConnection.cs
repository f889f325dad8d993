// Stand-in for SQLite.Net-PCL's async connection, handing on to sqlite-net (sqlite-net-pcl).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
    /// <summary>
    /// Runs each call on the pool while holding the lock of the connection the factory hands out.
    /// Every table is mapped with an implicit primary key named Id.
    /// </summary>
    public class SQLiteAsyncConnection
    {
        readonly Func<SQLiteConnectionWithLock> _connectionFactory;
        readonly SemaphoreSlim _transaction = new SemaphoreSlim(1);

        public SQLiteAsyncConnection(Func<SQLiteConnectionWithLock> connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        internal static TableMapping Map(SQLiteConnection connection, Type type)
        {
            return connection.GetMapping(type, CreateFlags.ImplicitPK);
        }

        internal Task<T> RunAsync<T>(Func<SQLiteConnectionWithLock, T> action)
        {
            return Task.Run(() =>
            {
                var connection = _connectionFactory();
                using (connection.Lock())
                {
                    return action(connection);
                }
            });
        }

        public Task<CreateTableResult> CreateTableAsync(Type type)
        {
            return RunAsync(c => c.CreateTable(type, CreateFlags.ImplicitPK));
        }

        public AsyncTableQuery<T> Table<T>() where T : new()
        {
            var connection = _connectionFactory();
            Map(connection, typeof(T));
            return new AsyncTableQuery<T>(this, connection.Table<T>());
        }

        /// <summary>
        /// The cancellation token is ignored in this stub, here and in the calls below that take
        /// one, so a cancelled token does not stop the call; SQLite.Net-PCL hands the token to the
        /// task it starts.
        /// </summary>
        public Task<T> GetAsync<T>(object pk, CancellationToken cancellationToken = default(CancellationToken)) where T : new()
        {
            return RunAsync(c => (T)c.Get(pk, Map(c, typeof(T))));
        }

        public Task<int> InsertAsync(object item, CancellationToken cancellationToken = default(CancellationToken))
        {
            return RunAsync(c => { Map(c, item.GetType()); return c.Insert(item); });
        }

        public Task<int> UpdateAsync(object item, CancellationToken cancellationToken = default(CancellationToken))
        {
            return RunAsync(c => { Map(c, item.GetType()); return c.Update(item); });
        }

        public Task<int> InsertOrReplaceAsync(object item, CancellationToken cancellationToken = default(CancellationToken))
        {
            return RunAsync(c => { Map(c, item.GetType()); return c.InsertOrReplace(item); });
        }

        public Task<int> DeleteAsync(object item, CancellationToken cancellationToken = default(CancellationToken))
        {
            return RunAsync(c => { Map(c, item.GetType()); return c.Delete(item); });
        }

        public Task<int> DeleteAllAsync<T>(CancellationToken cancellationToken = default(CancellationToken))
        {
            return RunAsync(c => c.DeleteAll(Map(c, typeof(T))));
        }

        public Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : new()
        {
            return RunAsync(c => c.Query<T>(sql, args));
        }

        public Task<T> ExecuteScalarAsync<T>(string sql, params object[] args)
        {
            return RunAsync(c => c.ExecuteScalar<T>(sql, args));
        }

        public Task<int> ExecuteAsync(string sql, params object[] args)
        {
            return RunAsync(c => c.Execute(sql, args));
        }

        /// <summary>
        /// Runs the action inside a transaction (a savepoint when one is already open).
        /// </summary>
        public Task RunInTransactionAsync(Action<SQLiteConnection> action)
        {
            return RunAsync(c => { c.RunInTransaction(() => action(c)); return 0; });
        }

        /// <summary>
        /// Runs the asynchronous action inside a transaction; an exception rolls the whole of it back. Such
        /// transactions run one at a time.
        /// </summary>
        public async Task RunInTransactionAsync(Func<SQLiteAsyncConnection, Task> action)
        {
            await _transaction.WaitAsync();
            try
            {
                var point = await RunAsync(c => c.SaveTransactionPoint());
                try
                {
                    await action(this);
                    await RunAsync(c => { c.Release(point); return 0; });
                }
                catch
                {
                    await RunAsync(c => { c.Rollback(); return 0; });
                    throw;
                }
            }
            finally
            {
                _transaction.Release();
            }
        }
    }

    /// <summary>
    /// A table query whose results are read on the pool under the connection's lock.
    /// </summary>
    public class AsyncTableQuery<T> where T : new()
    {
        readonly SQLiteAsyncConnection _connection;
        readonly TableQuery<T> _query;

        internal AsyncTableQuery(SQLiteAsyncConnection connection, TableQuery<T> query)
        {
            _connection = connection;
            _query = query;
        }

        public AsyncTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new AsyncTableQuery<T>(_connection, _query.Where(predicate));
        }

        public AsyncTableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr)
        {
            return new AsyncTableQuery<T>(_connection, _query.OrderBy(orderExpr));
        }

        public AsyncTableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr)
        {
            return new AsyncTableQuery<T>(_connection, _query.OrderByDescending(orderExpr));
        }

        public Task<List<T>> ToListAsync()
        {
            return _connection.RunAsync(c => _query.ToList());
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return _connection.RunAsync(c => _query.FirstOrDefault());
        }

        public Task<int> CountAsync()
        {
            return _connection.RunAsync(c => _query.Count());
        }
    }
}
