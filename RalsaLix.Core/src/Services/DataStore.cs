using System;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Community.Plugins.Sqlite;

namespace RalsaLix.Core.Services
{
	/// <summary>
	/// Hands out one connection at a time, guarded by a single-slot semaphore.
	/// </summary>
	public class DataStore
	{
		private readonly Func<bool, ISQLiteConnection> _initConnection;
		private ISQLiteConnection _connection = null;

		private bool _isInitialized = false;
		private Semaphore _semaphore;

		public DataStore(Func<bool, ISQLiteConnection> initConnection)
		{
			_initConnection = initConnection;
			_semaphore = new Semaphore(1, 1);
		}

		public ISQLiteConnection OpenConnection()
		{
			if (!_semaphore.WaitOne(TimeSpan.FromSeconds(10)))
			{
				Mvx.Error("DataStore.OpenConnection: Timeout expired. Forcing connection close.");
				// Disposing the held connection's wrapper closes it and gives its slot back once;
				// this caller then takes the slot like any other.
				_connection.Dispose();
				_semaphore.WaitOne();
			}
			// Passes true only on the first call, so one-time setup runs once.
			var connection = _initConnection(!_isInitialized);
			_isInitialized = true;
			// The semaphore goes to the wrapper together with the connection.
			_connection = new SQLiteConnectionWrapper(connection, _semaphore);
			return _connection;
		}

	}
}
