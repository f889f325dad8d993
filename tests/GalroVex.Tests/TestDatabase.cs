using System;
using System.IO;
using System.Threading.Tasks;
using GalroVex.Database;
using SQLite.Net;
using SQLite.Net.Platform.XamarinAndroid;

namespace GalroVex.Tests
{
    /// <summary>
    /// Opens the database once per test run the way MainActivity does: a file, dates as text.
    /// </summary>
    public static class TestDatabase
    {
        static Task _init;
        static readonly object Gate = new object();

        /// <summary>
        /// The one connection, as MainActivity's factory hands it out.
        /// </summary>
        public static SQLiteConnectionWithLock Connection { get; private set; }

        public static Task InitAsync()
        {
            lock (Gate)
            {
                if (_init == null)
                {
                    var path = Path.Combine(Path.GetTempPath(), "galrovex-tests-" + Guid.NewGuid().ToString("N") + ".db");
                    Connection = new SQLiteConnectionWithLock(new SQLitePlatformAndroid(), new SQLiteConnectionString(path, storeDateTimeAsTicks: false));
                    _init = DatabaseConnection.Init(() => Connection);
                }
                return _init;
            }
        }

        public static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
