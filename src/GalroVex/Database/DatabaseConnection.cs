using System;
using System.Threading.Tasks;
using GalroVex.Models.Old;
using SQLite.Net;
using SQLite.Net.Async;

namespace GalroVex.Database
{
    /// <summary>
    /// The one async connection every caller uses, over the connection the platform hands in.
    /// </summary>
    public static class DatabaseConnection
    {
        static readonly Type[] StoredModels =
        {
            typeof(Attachment), typeof(Client), typeof(Company), typeof(CompanyService), typeof(Contact),
            typeof(DeletionRecord), typeof(EmploymentDetails), typeof(Job), typeof(JobBid), typeof(JobService),
            typeof(JobTask), typeof(Location), typeof(Note), typeof(TimeClockUser), typeof(TimeEntry), typeof(UserPermission)
        };

        public static SQLiteAsyncConnection Instance { get; private set; }

        /// <summary>
        /// Opens the connection and creates a table for every stored model.
        /// </summary>
        public static async Task Init(Func<SQLiteConnectionWithLock> connectionFactory)
        {
            var connection = new SQLiteAsyncConnection(connectionFactory);
            foreach (var model in StoredModels)
            {
                await connection.CreateTableAsync(model);
            }
            Instance = connection;
        }
    }
}
