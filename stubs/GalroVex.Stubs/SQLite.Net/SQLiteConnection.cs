// Stand-in for SQLite.Net-PCL's connection types, handing on to sqlite-net (sqlite-net-pcl).
using System;

namespace SQLite.Net.Interop
{
    /// <summary>
    /// The platform object SQLite.Net-PCL took; sqlite-net finds its native library itself.
    /// </summary>
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net
{
    /// <summary>
    /// Dates kept as text are written in the form SQLite's own date functions write.
    /// </summary>
    public class SQLiteConnectionString : SQLite.SQLiteConnectionString
    {
        public const string DateFormat = "yyyy'-'MM'-'dd' 'HH':'mm':'ss";

        public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks)
            : base(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, storeDateTimeAsTicks, null, null, null, null, DateFormat, true)
        {
        }
    }

    /// <summary>
    /// A locked connection; like the phone's SQLite it accepts double-quoted string literals.
    /// </summary>
    public class SQLiteConnectionWithLock : SQLite.SQLiteConnectionWithLock
    {
        const int SQLITE_DBCONFIG_DQS_DML = 1013;

        public SQLiteConnectionWithLock(Interop.ISQLitePlatform platform, SQLiteConnectionString connectionString)
            : base(connectionString)
        {
            SQLitePCL.raw.sqlite3_db_config(Handle, SQLITE_DBCONFIG_DQS_DML, 1, out int _);
        }
    }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    /// <summary>
    /// Stand-in for the Android platform object.
    /// </summary>
    public class SQLitePlatformAndroid : Interop.ISQLitePlatform
    {
    }
}
