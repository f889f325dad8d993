/*
 * Checks that syncing pulls companies' services, incomplete jobs, permissions and time-clock users
 * from the cloud into the local database. SyncAllAsync runs the four syncs in a fixed order,
 * services first and time-clock users last. One test seeds the cloud and then reads back the
 * stored rows and their children. The other shows that a cloud change replaces a stored job unless
 * that job is active locally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalroVex.CloudServices;
using GalroVex.Cloud;
using GalroVex.Cloud.DTO;
using GalroVex.Core;
using GalroVex.Database;
using GalroVex.Models.Old;
using SQLiteNetExtensions.Extensions;
using Xunit;

namespace GalroVex.Tests
{
    public class SyncTests
    {
        static async Task SyncAllAsync()
        {
            await SyncService.SyncCompanyServices(Settings.CurrentCompany);
            await SyncService.SyncIncompleteJobs(Settings.CurrentCompany, Settings.UserID);
            await SyncService.SyncUserPermissions(Settings.UserID);
            await SyncService.SyncTimeClockUsers(Settings.UserID);
        }

        [Fact]
        public async Task SyncFillsTheDatabaseFromTheCloud()
        {
            await TestApp.InitAsync();
            Settings.SuccessfulSync = null;
            // A job whose client has no contacts is stored with the rest.
            var cloud = IoC.Resolve<IGalroVexCloud>();
            // Copies J-110 under a new id, 60 days out, with a new client that has no contacts and
            // no services or notes.
            var lone = await cloud.GetJobAsync("J-110");
            lone.ID = "J-" + TestDatabase.NewId();
            lone.Appointment = DateTime.UtcNow.AddDays(60);
            lone.Client.ID = TestDatabase.NewId();
            lone.Client.Contacts = new List<ContactDTO>();
            lone.Services = new List<JobServiceDTO>();
            lone.Notes = new List<NoteDTO>();
            await cloud.AddJobAsync(lone);

            await SyncAllAsync();

            var db = DatabaseConnection.Instance;
            // GetWithChildrenAsync also loads the job's related client, contact, location,
            // services, tasks and notes.
            var job = await db.GetWithChildrenAsync<Job>("J-105");
            Assert.False(string.IsNullOrEmpty(job.Name));
            Assert.NotNull(job.Appointment);
            Assert.False(string.IsNullOrEmpty(job.Client.Name));
            Assert.False(string.IsNullOrEmpty(job.Contact.Phone));
            Assert.False(string.IsNullOrEmpty(job.Location.Street1));
            // J-105 has a single service, priced 50 with quantity 1.
            Assert.Equal(new[] { 50.0, 1 }, job.Services.Select(s => new[] { s.ActualPrice, s.Quantity }).Single());
            Assert.Equal(2, job.Tasks.Count);
            Assert.NotEmpty(job.Notes);
            Assert.NotNull(await db.FindWithPredicateAsync<Job>(j => j.Id == "J-113"));
            Assert.NotNull(await db.FindWithPredicateAsync<Job>(j => j.Id == lone.ID));
            Assert.NotNull(Settings.SuccessfulSync);

            Assert.Equal(4, await db.Table<CompanyService>().Where(s => s.CompanyId == TestCloud.CompanyId && s.OriginalService).CountAsync());
            var permissions = await db.FindWithPredicateAsync<UserPermission>(p => p.UserId == TestCloud.WorkerId && p.CompanyId == TestCloud.CompanyId);
            Assert.Equal("edit", permissions.ServiceQuantity);
            var users = await db.Table<TimeClockUser>().ToListAsync();
            // xUnit's Subset takes the superset first, so users 1, 2, 4 and 5 must all be stored.
            Assert.Subset(users.Select(u => u.Id.Value).ToHashSet(), new[] { 1, 2, 4, 5 }.ToHashSet());
        }

        [Fact]
        public async Task ALaterCloudChangeReplacesALocalJobButNotAnActiveOne()
        {
            await TestApp.InitAsync();
            await SyncAllAsync();
            var db = DatabaseConnection.Instance;
            var active = await db.GetAsync<Job>("J-111");
            // J-111 is marked active locally before the cloud renames it.
            active.IsActive = true;
            await db.UpdateAsync(active);

            var cloud = IoC.Resolve<IGalroVexCloud>();
            await cloud.UpdateJobAsync("J-110", new JobDTO { ID = "J-110", Name = "Renamed in the cloud" });
            await cloud.UpdateJobAsync("J-111", new JobDTO { ID = "J-111", Name = "Also renamed" });
            await SyncAllAsync();

            Assert.Equal("Renamed in the cloud", (await db.GetAsync<Job>("J-110")).Name);
            // The active job keeps its local name; the inactive J-110 took the cloud's.
            Assert.NotEqual("Also renamed", (await db.GetAsync<Job>("J-111")).Name);
            // Made inactive again so later tests find J-111 as synced.
            active.IsActive = false;
            await db.UpdateAsync(active);
        }
    }
}
