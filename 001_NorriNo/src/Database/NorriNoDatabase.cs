/*
 * Holds the single SQLite connection for the local store and wraps sqlite-net calls behind one
 * lock. InitDatabase must be called with a folder before Instance is used; it opens or creates
 * NorriNo.db there and makes sure each mapped table exists. Each public method takes the same lock
 * around its connection call, so calls from different threads run one at a time. DoTransaction
 * runs a caller's batch of work inside a single transaction under that lock.
 */
using System;
using System.Collections.Generic;
using SQLite;
using NorriNo.Database.Models;
using NorriNo.Toolkit;

namespace NorriNo.Database
{
    public class NorriNoDatabase
    {
        private static NorriNoDatabase _instance;

        public static NorriNoDatabase Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Only the first call creates the instance; later calls, even with another path, keep the
        /// existing database. Until this runs, Instance returns null.
        /// </summary>
        public static void InitDatabase(string path)
        {
            if (_instance == null)
            {
                _instance = new NorriNoDatabase(path);
            }
        }

        private object _lock = new object();
        /// <summary>
        /// Opened with FullMutex, so SQLite itself also serializes access to this connection.
        /// </summary>
        private SQLiteConnection _connection;

        /// <summary>
        /// If opening or creating tables throws, the exception is logged and thrown on, so no
        /// instance is kept with a missing connection.
        /// </summary>
        public NorriNoDatabase(string path)
        {
            var dbName = "NorriNo.db";
            var databasePath = System.IO.Path.Combine(path, dbName);
            lock (_lock)
            {
                try
                {
                    Logger.LogInfo("Loading NorriNo DB");

                    // The final false is sqlite-net's storeDateTimeAsTicks flag, so DateTime
                    // columns are stored as text rather than ticks.
                    _connection = new SQLiteConnection(databasePath, SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);

                    CreateTablesIfNotExists();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// sqlite-net's CreateTable creates a missing table and adds missing columns to an existing
        /// one, so running it on each start keeps stored rows.
        /// </summary>
        private void CreateTablesIfNotExists()
        {
            _connection.CreateTable<Location>();
            _connection.CreateTable<CurrentShiftLocation>();
            _connection.CreateTable<OfflineEvent>();
            _connection.CreateTable<UserNotificationDbEntity>();
            _connection.CreateTable<ActivityNote>();
            _connection.CreateTable<IdempotentRequest>();
            _connection.CreateTable<AppTelemetryEvent>();
            _connection.CreateTable<AppTelemetryKv>();
        }

        /// <summary>
        /// Translates the predicate to a SQL DELETE and returns the number of rows removed.
        /// </summary>
        public int Delete<T>(System.Linq.Expressions.Expression<Func<T, bool>> predExpr) where T : BaseEntity, new()
        {
            lock (_lock)
            {
                return _connection.Table<T>().Delete(predExpr);
            }
        }

        public int DeleteAll<T>()
        {
            lock (_lock)
            {
                return _connection.DeleteAll<T>();
            }
        }

        public int Insert<T>(T obj) where T : BaseEntity, new()
        {
            lock (_lock)
            {
                return _connection.Insert(obj);
            }
        }

        public int UpdateAll<T>(IEnumerable<T> objects, bool runInTransaction = true) where T : BaseEntity, new()
        {
            lock (_lock)
            {
                return _connection.UpdateAll(objects, runInTransaction);
            }
        }

        /// <summary>
        /// Matches the row by primary key, so obj.Id must hold an existing id; returns the number
        /// of rows changed, 0 when none matches.
        /// </summary>
        public int Update<T>(T obj)
        {
            lock (_lock)
            {
                return _connection.Update(obj);
            }
        }

        public int Count<T>() where T : BaseEntity, new()
        {
            lock (_lock)
            {
                return _connection.Table<T>().Count();
            }
        }

        public IEnumerable<T> GetList<T>() where T : BaseEntity, new()
        {
            lock (_lock)
            {
                // ToList runs the query inside the lock, so the returned list is fully loaded.
                return _connection.Table<T>().ToList();
            }
        }

        /// <summary>
        /// Returns a lazy query; the lock covers only building it, and the SQL runs later when the
        /// caller enumerates or counts it.
        /// </summary>
        public TableQuery<T> Table<T>() where T : BaseEntity, new()
        {
            lock (_lock)
            {
                return _connection.Table<T>();
            }
        }

        public List<T> Query<T>(string query, params object[] args) where T : BaseEntity, new()
        {
            lock (_lock)
            {
                return _connection.Query<T>(query, args);
            }
        }

        public int Execute(string query, params object[] args)
        {
            lock (_lock)
            {
                return _connection.Execute(query, args);
            }
        }

        public delegate void TransactionCallback(SQLiteConnection connection);

        /// <summary>
        /// An exception from the callback is logged and the transaction is rolled back without
        /// rethrowing, so the caller gets a normal return either way.
        /// </summary>
        public void DoTransaction(TransactionCallback callback)
        {
            lock (_lock)
            {
                try
                {
                    _connection.BeginTransaction();
                    callback(_connection);
                    _connection.Commit();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    _connection.Rollback();
                }
            }
        }
    }
}
