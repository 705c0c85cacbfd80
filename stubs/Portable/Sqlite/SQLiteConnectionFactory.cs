// Stand-in for MvvmCross's Community SQLite plugin (Cirrious.MvvmCross.Community.Plugins.Sqlite):
// its connection interface, handed on to sqlite-net-pcl's SQLiteConnection.
using SQLite;

namespace Cirrious.MvvmCross.Community.Plugins.Sqlite
{
    public interface ISQLiteConnection : System.IDisposable
    {
        CreateTableResult CreateTable<T>(CreateFlags createFlags = CreateFlags.None);
        int Insert(object obj);
        int InsertOrReplace(object obj);
        int Update(object obj);
        int Delete(object objectToDelete);
        T Find<T>(object pk) where T : new();
        TableQuery<T> Table<T>() where T : new();
        int Execute(string query, params object[] args);
    }

    public interface ISQLiteConnectionFactory
    {
        ISQLiteConnection Create(string address);
    }

    public class SQLiteConnectionFactory : ISQLiteConnectionFactory
    {
        private readonly System.Func<string, string> _nativePath;

        /// <param name="nativePath">turns the address the app gives into a file path (the file store's NativePath)</param>
        public SQLiteConnectionFactory(System.Func<string, string> nativePath)
        {
            _nativePath = nativePath;
        }

        public ISQLiteConnection Create(string address) => new Connection(_nativePath(address));

        private class Connection : SQLiteConnection, ISQLiteConnection
        {
            public Connection(string path) : base(path)
            {
                // Other connections to the same file wait for its lock rather than fail at once.
                BusyTimeout = System.TimeSpan.FromSeconds(10);
            }
        }
    }
}
