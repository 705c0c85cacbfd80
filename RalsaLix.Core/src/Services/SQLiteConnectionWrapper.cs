/*
 * Every query and write passes straight through to the inner connection, and the wrapper adds only
 * the semaphore release on disposal. Whoever waited on the semaphore before building a wrapper
 * should dispose it when done, for example with a using block, so the slot it took is returned.
 */
using System.Threading;
using Cirrious.MvvmCross.Community.Plugins.Sqlite;
using SQLite;
using ISQLiteConnection = Cirrious.MvvmCross.Community.Plugins.Sqlite.ISQLiteConnection;

namespace RalsaLix.Core.Services
{
	/// <summary>
	/// DataStore's connection: disposing it closes the connection and gives the store's
	/// semaphore back.
	/// </summary>
	public class SQLiteConnectionWrapper : ISQLiteConnection
	{
		private readonly ISQLiteConnection _connection;
		/// <summary>
		/// Not readonly because Dispose swaps it to null, which marks the release as already done.
		/// </summary>
		private Semaphore _semaphore;

		public SQLiteConnectionWrapper(ISQLiteConnection connection, Semaphore semaphore)
		{
			_connection = connection;
			_semaphore = semaphore;
		}

		public CreateTableResult CreateTable<T>(CreateFlags createFlags = CreateFlags.None) => _connection.CreateTable<T>(createFlags);
		public int Insert(object obj) => _connection.Insert(obj);
		public int InsertOrReplace(object obj) => _connection.InsertOrReplace(obj);
		public int Update(object obj) => _connection.Update(obj);
		public int Delete(object objectToDelete) => _connection.Delete(objectToDelete);
		public T Find<T>(object pk) where T : new() => _connection.Find<T>(pk);
		public TableQuery<T> Table<T>() where T : new() => _connection.Table<T>();
		public int Execute(string query, params object[] args) => _connection.Execute(query, args);

		public void Dispose()
		{
			// The inner connection is disposed on every call; only the release is guarded against
			// repeats.
			_connection.Dispose();
			// Released once, however often Dispose is called.
			var semaphore = Interlocked.Exchange(ref _semaphore, null);
			if (semaphore != null)
				semaphore.Release();
		}
	}
}
