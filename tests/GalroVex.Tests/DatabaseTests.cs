/*
 * Tests the app's SQLite layer and the SQLite-Net Extensions relation helpers on the test
 * database. They cover upserts by GUID and by integer id, rollback of a transaction that throws,
 * and loading a job with all of its relations or just one. They also cover saving the key of a
 * changed relation and the text form in which dates are stored. Every test calls
 * TestDatabase.InitAsync first. StoreJobAsync inserts one job with its location, client, contact,
 * signature, task and note, and three tests build on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVex.Database;
using GalroVex.Models.Old;
using SQLiteNetExtensions.Extensions;
using Xunit;

namespace GalroVex.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public async Task UpdateOrInsertInsertsThenUpdatesTheSameRow()
        {
            await TestDatabase.InitAsync();
            var db = DatabaseConnection.Instance;

            var location = new Location { Id = TestDatabase.NewId(), City = "Austin" };
            // The call returns the row's key. The second call with the same Id updates the row, so
            // exactly one row exists afterwards.
            Assert.Equal(location.Id, await db.UpdateOrInsertByGUIDAsync(location));
            location.City = "Dallas";
            await db.UpdateOrInsertByGUIDAsync(location);
            Assert.Equal("Dallas", (await db.GetAsync<Location>(location.Id)).City);
            Assert.Equal(1, await db.Table<Location>().Where(l => l.Id == location.Id).CountAsync());

            var user = new TimeClockUser { Id = 9001, FirstName = "Ann" };
            // The same holds for integer keys: 9001 is returned, and the second call changes the
            // name without adding a second row.
            Assert.Equal(9001, await db.UpdateOrInsertByIdAsync(user));
            user.FirstName = "Anne";
            await db.UpdateOrInsertByIdAsync(user);
            var stored = await db.Table<TimeClockUser>().Where(u => u.Id == 9001).ToListAsync();
            Assert.Equal("Anne", Assert.Single(stored).FirstName);
        }

        static async Task<Job> StoreJobAsync()
        {
            var db = DatabaseConnection.Instance;
            var job = new Job { Id = TestDatabase.NewId(), Name = "Lawn", Appointment = new DateTime(2026, 3, 4, 9, 30, 0) };
            var location = new Location { Id = TestDatabase.NewId(), Street1 = "1 Main St" };
            var client = new Client { Id = TestDatabase.NewId(), Name = "Acme" };
            var contact = new Contact { Id = TestDatabase.NewId(), FirstName = "Jo", ClientId = client.Id };
            var signature = new Attachment { Id = TestDatabase.NewId(), LocalUrl = "sig.png" };
            job.LocationId = location.Id;
            job.ClientId = client.Id;
            job.ContactId = contact.Id;
            job.SignatureId = signature.Id;
            // Each row is inserted on its own. The job is tied to them only through the key
            // columns set above, which is what the relation loaders follow.
            foreach (var row in new object[] { job, location, client, contact, signature })
                await db.InsertAsync(row);
            await db.InsertAsync(new JobTask { Id = TestDatabase.NewId(), JobId = job.Id, Description = "Mow" });
            await db.InsertAsync(new Note { Id = TestDatabase.NewId(), JobId = job.Id, Text = "Gate code 12" });
            return job;
        }

        [Fact]
        public async Task ATransactionThatThrowsIsRolledBackAndLaterWritesAreCommitted()
        {
            await TestDatabase.InitAsync();
            // This is a separate async connection over the test connection, so the transaction
            // does not run through DatabaseConnection.Instance.
            var db = new SQLite.Net.Async.SQLiteAsyncConnection(() => TestDatabase.Connection);
            var lost = new Location { Id = TestDatabase.NewId() };
            // The exception thrown inside the transaction comes out of RunInTransactionAsync, and
            // the insert made before it is rolled back.
            await Assert.ThrowsAsync<InvalidOperationException>(() => db.RunInTransactionAsync(async connection =>
            {
                await connection.InsertAsync(lost);
                throw new InvalidOperationException("a job without a location");
            }));
            var kept = new Location { Id = TestDatabase.NewId() };
            await db.InsertAsync(kept);

            // Another connection reads only what was committed.
            using (var reader = new SQLite.SQLiteConnection(TestDatabase.Connection.DatabasePath))
            {
                // A fresh connection on the database file sees zero rows for the rolled-back id
                // and one row for the later insert.
                Assert.Equal(0, reader.ExecuteScalar<int>("SELECT COUNT(*) FROM Location WHERE Id = ?", lost.Id));
                Assert.Equal(1, reader.ExecuteScalar<int>("SELECT COUNT(*) FROM Location WHERE Id = ?", kept.Id));
            }
        }

        [Fact]
        public async Task AJobReadsBackWithAllItsRelations()
        {
            await TestDatabase.InitAsync();
            var job = await StoreJobAsync();

            var read = await DatabaseConnection.Instance.GetWithChildrenAsync<Job>(job.Id);

            Assert.Equal("1 Main St", read.Location.Street1);
            Assert.Equal("Acme", read.Client.Name);
            Assert.Equal("Jo", read.Contact.FirstName);
            Assert.Equal("sig.png", read.Signature.LocalUrl);
            Assert.Equal("Mow", Assert.Single(read.Tasks).Description);
            Assert.Equal("Gate code 12", Assert.Single(read.Notes).Text);
            // No service rows were stored, so Services loads as an empty collection rather than
            // null.
            Assert.Empty(read.Services);
            Assert.Equal(job.Appointment, read.Appointment);
        }

        [Fact]
        public async Task GetChildLoadsOnlyTheRelationItNames()
        {
            await TestDatabase.InitAsync();
            var job = await StoreJobAsync();
            var read = await DatabaseConnection.Instance.GetAsync<Job>(job.Id);

            // GetChildAsync fills only the named property. Client and Notes stay null, as plain
            // GetAsync left them.
            await DatabaseConnection.Instance.GetChildAsync(read, j => j.Location);

            Assert.Equal("1 Main St", read.Location.Street1);
            Assert.Null(read.Client);
            Assert.Null(read.Notes);

            // The note is never inserted: loading a child needs only its key, here ImageId set to
            // the signature's id.
            var note = new Note { Id = TestDatabase.NewId(), ImageId = job.SignatureId };
            await DatabaseConnection.Instance.GetChildAsync(note, n => n.Image);
            Assert.Equal("sig.png", note.Image.LocalUrl);

            // An integer-keyed Company loads its Location the same way, from LocationId alone.
            var company = new Company { Id = 9100, LocationId = job.LocationId };
            await DatabaseConnection.Instance.GetChildAsync(company, c => c.Location);
            Assert.Equal("1 Main St", company.Location.Street1);
        }

        [Fact]
        public async Task UpdateWithChildrenStoresTheKeyOfANewSignature()
        {
            await TestDatabase.InitAsync();
            var db = DatabaseConnection.Instance;
            var job = await StoreJobAsync();
            var signature = new Attachment { Id = TestDatabase.NewId(), LocalUrl = "new.png" };
            await db.InsertAsync(signature);
            var read = await db.GetWithChildrenAsync<Job>(job.Id);

            read.Signature = signature;
            // Setting the navigation property and saving with children writes the new SignatureId.
            // The plain GetAsync below reads the stored column, not the object.
            await db.UpdateWithChildrenAsync(read);

            Assert.Equal(signature.Id, (await db.GetAsync<Job>(job.Id)).SignatureId);
        }

        [Fact]
        public async Task DatesAreTextThatSQLiteDateFunctionsCompare()
        {
            await TestDatabase.InitAsync();
            var db = DatabaseConnection.Instance;
            var job = await StoreJobAsync();

            // The appointment is stored as text in year-month-day hour:minute:second form, which
            // SQLite's datetime() can parse.
            Assert.Equal("2026-03-04 09:30:00", await db.ExecuteScalarAsync<string>("SELECT Appointment FROM Job WHERE Id = ?", job.Id));
            var day = new DateTime(2026, 3, 4);
            // The bounds run from one day before the appointment's day to two days after it, so
            // the job falls between them. SQLite reads the double-quoted localtime as a string
            // because no column has that name.
            var found = await db.QueryAsync<Job>("SELECT Job.Id FROM Job WHERE Job.Id = ? AND datetime(Job.Appointment, \"localtime\") > ? AND datetime(Job.Appointment, 'localtime') < ?",
                job.Id, day.AddDays(-1), day.AddDays(2));
            Assert.Single(found);
        }
    }
}
