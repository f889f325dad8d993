/*
 * Tests the app's services (time clock, jobs, notes, tasks, company) against the database and the
 * upload queue. xUnit builds a new instance per test, so the constructor runs before each one: it
 * starts the core, stops the app's queue and routes its saves into the static persisted string.
 * Queued and IsQueued read that string back, so a test can check which cloud calls a service
 * queued without the calls being sent. Tests that change shared rows or settings put them back at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalroVex.Cloud;
using GalroVex.Cloud.DTO;
using GalroVex.CloudServices;
using GalroVex.Core;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Services.Interfaces;
using Newtonsoft.Json;
using Xunit;

namespace GalroVex.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// The app's upload queue stays stopped here, so what the services queue can be read.
        /// </summary>
        public ServiceTests()
        {
            TestApp.InitAsync().GetAwaiter().GetResult();
            TestApp.Queue.Stop();
            TestApp.Queue.Persist = x => persisted = x;
        }

        /// <summary>
        /// Starts as an empty JSON list, so Queued returns no items before the first save.
        /// </summary>
        static string persisted = "[]";

        /// <summary>
        /// The calls waiting in the app's upload queue (not started in these tests), as it saves them.
        /// </summary>
        static List<QueueItem> Queued()
        {
            return JsonConvert.DeserializeObject<List<QueueItem>>(persisted, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
        }

        static bool IsQueued(CloudCallEnum call, string id)
        {
            // Matches by searching the call's serialized parameters for the id, which finds it
            // inside any DTO or JSON string.
            return Queued().Any(q => q.CloudCall == call && JsonConvert.SerializeObject(q.CloudParameters).Contains(id));
        }

        static async Task<TimeClockUser> UserAsync(int id)
        {
            return await DatabaseConnection.Instance.FindWithPredicateAsync<TimeClockUser>(u => u.Id == id);
        }

        [Fact]
        public async Task TheTimeClockClocksInWorksOnAJobAndClocksOut()
        {
            await TestApp.InitAsync();
            var db = DatabaseConnection.Instance;
            var clock = IoC.Resolve<ITimePunchService>();
            await db.UpdateOrInsertByIdAsync(new TimeClockUser { Id = 40, FirstName = "Pat", ClockStatus = "COUT" });
            // The time entry is stored under the job's id, which is how the clock finds the job's
            // hours.
            await db.UpdateOrInsertByGUIDAsync(new TimeEntry { Id = "TP-JOB", FirstStart = DateTime.UtcNow });

            Assert.True(await clock.ClockInUser(40));
            // Clocking in an already clocked-in user returns false.
            Assert.False(await clock.ClockInUser(40));
            Assert.Contains(await clock.GetClockedInUsers(), u => u.Id == 40);

            Assert.True(await clock.BeginWorkOn(40, "TP-JOB"));
            Assert.Equal(1, await clock.NumberWorkersOnJob("TP-JOB"));
            var user = await UserAsync(40);
            // Backdating JobTimeIn by 90 minutes makes EndWorkOn credit about 1.5 man-hours, hence
            // the 1.49 to 1.52 range.
            user.JobTimeIn = DateTime.UtcNow.AddMinutes(-90);
            await db.UpdateAsync(user);
            Assert.True(await clock.EndWorkOn(40));
            Assert.InRange((await db.GetAsync<TimeEntry>("TP-JOB")).ManHours, 1.49, 1.52);

            await clock.BeginWorkOn(40, "TP-JOB");
            // Clocking out while on a job also ends the job work: ClockedJob is cleared and the
            // job's worker count drops to 0.
            Assert.True(await clock.ClockOutUser(40));
            user = await UserAsync(40);
            Assert.Equal("COUT", user.ClockStatus);
            Assert.Null(user.ClockedJob);
            Assert.Equal(0, await clock.NumberWorkersOnJob("TP-JOB"));
            // A clocked-out user can't begin work on a job.
            Assert.False(await clock.BeginWorkOn(40, "TP-JOB"));
            // Each punch is queued as a time entry (or, where the queue already sent it, is in the cloud).
            Assert.True(await TestApp.EventuallyAsync(async () => Queued().SelectMany(q => q.CloudParameters).OfType<TimeEntryDTO>().Count(t => t.UserId == 40)
                + (await TestCloud.TimeEntriesAsync(await TestCloud.StartAsync())).Count(e => (int)e["userId"] == 40) >= 6));
        }

        [Fact]
        public async Task AJobStartsPausesResumesAndCompletes()
        {
            await TestApp.InitAsync();
            Settings.SuccessfulSync = null;
            await SyncService.SyncIncompleteJobs(Settings.CurrentCompany, Settings.UserID);
            await SyncService.SyncTimeClockUsers(Settings.UserID);
            var jobs = IoC.Resolve<IJobService>();
            var clock = IoC.Resolve<ITimePunchService>();
            // The worker is clocked in first, so starting the job can put them on it.
            await clock.ClockInUser(Settings.UserID);

            var job = await jobs.StartJob("J-107");

            Assert.True(job.IsActive);
            Assert.Equal("J-107", (await jobs.GetCurrentJob()).Id);
            Assert.Equal("J-107", (await UserAsync(Settings.UserID)).ClockedJob);
            Assert.NotNull((await DatabaseConnection.Instance.GetAsync<TimeEntry>("J-107")).Start);

            await jobs.PauseJob(job);
            // Pausing takes the worker off the job, and resuming puts them back.
            Assert.Null((await UserAsync(Settings.UserID)).ClockedJob);
            await jobs.ResumeJob(job);
            Assert.Equal("J-107", (await UserAsync(Settings.UserID)).ClockedJob);
            Assert.NotNull((await DatabaseConnection.Instance.GetAsync<Job>("J-107")).StartedAt);

            // An hour's work, paused, then completed: the hour counts once.
            var entry = await DatabaseConnection.Instance.GetAsync<TimeEntry>("J-107");
            entry.Start = DateTime.UtcNow.AddHours(-1);
            await DatabaseConnection.Instance.UpdateAsync(entry);
            await jobs.PauseJob(job);
            await jobs.CompleteJob(job);
            // The upper bound leaves a few minutes for the test's own running time.
            Assert.InRange((await DatabaseConnection.Instance.GetAsync<TimeEntry>("J-107")).TotalHours, 0.99, 1.05);
            Assert.NotNull((await DatabaseConnection.Instance.GetAsync<Job>("J-107")).Completed);
            // Completing the job queues an UpdateJobAsync carrying its id.
            Assert.True(IsQueued(CloudCallEnum.UpdateJobAsync, "J-107"));
            Assert.Null((await UserAsync(Settings.UserID)).ClockedJob);

            var stored = await DatabaseConnection.Instance.GetAsync<Job>("J-107");
            // The job is made inactive and the worker clocked out, so later tests start with no
            // active job.
            stored.IsActive = false;
            await DatabaseConnection.Instance.UpdateAsync(stored);
            await clock.ClockOutUser(Settings.UserID);
        }

        [Fact]
        public async Task ADayStartsAtMidnightAndTheNextJobIsAnOpenOne()
        {
            await TestApp.InitAsync();
            var db = DatabaseConnection.Instance;
            var jobs = IoC.Resolve<IJobService>();
            var company = Settings.CurrentCompany;
            // Switches to company 77 for this test; the finally block restores the signed-in
            // company.
            Settings.CurrentCompany = 77;
            try
            {
                // A company not stored yet is none; then its only job is an old, completed one.
                Assert.Null(await IoC.Resolve<ICompanyService>().GetCurrentCompanyAsync());
                await db.InsertAsync(new Company { Id = 77, Name = "Night shift" });
                var location = new Location { Id = TestDatabase.NewId(), Street1 = "1 Late St" };
                await db.InsertAsync(location);
                await db.InsertAsync(new Job { Id = TestDatabase.NewId(), CompanyId = 77, LocationId = location.Id, Appointment = DateTime.Today.AddDays(-3).ToUniversalTime(), Completed = DateTime.UtcNow.AddDays(-3) });
                // A job from three days ago that is already completed is not the current or next
                // job.
                Assert.Null(await jobs.GetCurrentOrNextJob());

                // The appointment is local midnight today, converted to UTC, so it falls on today
                // in any time zone.
                var midnight = new Job { Id = TestDatabase.NewId(), CompanyId = 77, LocationId = location.Id, Appointment = DateTime.Today.ToUniversalTime(), Duration = 60 };
                await db.InsertAsync(midnight);
                Assert.Single(await jobs.GetScheduleOfJobsForDay(DateTime.Today), j => j.Id == midnight.Id);
                // An open job today becomes the next job.
                Assert.Equal(midnight.Id, (await jobs.GetCurrentOrNextJob()).Id);
            }
            finally
            {
                Settings.CurrentCompany = company;
            }
        }

        [Fact]
        public async Task NotesAndTasksAreSavedAndQueuedButBidOnesStayLocal()
        {
            await TestApp.InitAsync();
            var db = DatabaseConnection.Instance;
            var notes = IoC.Resolve<INoteService>();
            var tasks = IoC.Resolve<ITaskService>();

            var note = new Note { Id = TestDatabase.NewId(), JobId = "J-108", Text = "Check the gate", TimeStamp = DateTime.Now };
            await notes.AddNote(note);
            var bidNote = new Note { Id = TestDatabase.NewId(), JobId = "B-1", Text = "Bid note", TimeStamp = DateTime.Now };
            await notes.AddBidNote(bidNote);

            Assert.Equal("Check the gate", (await db.GetAsync<Note>(note.Id)).Text);
            Assert.True(await TestApp.EventuallyAsync(() => IsQueued(CloudCallEnum.AddJobNoteAsync, note.Id)));
            note.Text = "Gate is locked";
            await notes.UpdateNote(note);
            Assert.True(await TestApp.EventuallyAsync(() => IsQueued(CloudCallEnum.UpdateJobNoteAsync, note.Id)));
            await notes.DeleteNote(note);
            // The delete is checked at once, without waiting as the add and update checks do.
            Assert.True(IsQueued(CloudCallEnum.DeleteJobNoteAsync, note.Id));
            // A photo is queued after its note, and its file is closed once read.
            var file = Path.Combine(TestApp.Home, "Documents", "photo-" + TestDatabase.NewId() + ".png");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            var photo = new Note { Id = TestDatabase.NewId(), JobId = "J-108", TimeStamp = DateTime.Now, Image = new Attachment { Id = TestDatabase.NewId(), JobID = "J-108", LocalUrl = Path.GetFileName(file), Size = 3 } };
            await notes.AddPhoto(photo);
            Assert.True(await TestApp.EventuallyAsync(() => IsQueued(CloudCallEnum.AddPhotoAsync, photo.Id)));
            // Of the calls naming the photo's id, the note's add comes before the photo upload.
            Assert.Equal(new[] { CloudCallEnum.AddJobNoteAsync, CloudCallEnum.AddPhotoAsync }, Queued().Where(q => JsonConvert.SerializeObject(q.CloudParameters).Contains(photo.Id)).Select(q => q.CloudCall));
            // Opening with FileShare.None throws if any handle to the file is still open, so this
            // proves the photo was closed.
            File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None).Dispose();
            // The bid note is stored locally even though nothing is queued for it.
            Assert.NotNull(await db.FindWithPredicateAsync<Note>(n => n.Id == bidNote.Id));

            // A job inserted only into the local database gives the task service a job to attach
            // to.
            var job = new Job { Id = "J-LOCAL-" + TestDatabase.NewId(), CompanyId = TestCloud.CompanyId };
            await db.InsertAsync(job);
            var bid = new JobBid { Id = TestDatabase.NewId(), CompanyId = TestCloud.CompanyId };
            await db.InsertAsync(bid);
            var task = NewTask(job.Id);
            var bidTask = NewTask(bid.Id);

            await tasks.CreateTask(job, task);
            await tasks.CreateBidTask(bid, bidTask);

            Assert.Single((await tasks.GetTasks(await IoC.Resolve<IJobService>().GetById(job.Id))), t => t.Id == task.Id);
            Assert.True(IsQueued(CloudCallEnum.AddJobTaskAsync, task.Id));
            await tasks.UpdateTask(task);
            Assert.True(IsQueued(CloudCallEnum.UpdateJobTaskAsync, task.Id));
            await tasks.DeleteTask(task);
            Assert.True(IsQueued(CloudCallEnum.DeleteJobTaskAsync, task.Id));
            // Deleting the task removes it locally, while the bid task stays.
            Assert.Null(await db.FindWithPredicateAsync<JobTask>(t => t.Id == task.Id));
            Assert.NotNull(await db.FindWithPredicateAsync<JobTask>(t => t.Id == bidTask.Id));
            // No queued call may mention the bid task or the bid note.
            Assert.DoesNotContain(Queued(), q => JsonConvert.SerializeObject(q.CloudParameters).Contains(bidTask.Id) || JsonConvert.SerializeObject(q.CloudParameters).Contains(bidNote.Id));
        }

        static JobTask NewTask(string jobId)
        {
            // The same id is used for ServiceId and for the CompanyService's Id, so the job
            // service points at its own service.
            var serviceId = TestDatabase.NewId();
            return new JobTask
            {
                Id = TestDatabase.NewId(),
                JobId = jobId,
                Description = "Mow the back lawn",
                JobService = new JobService { Id = TestDatabase.NewId(), JobId = jobId, Quantity = 2, ActualPrice = 50, ServiceId = serviceId, Service = new CompanyService { Id = serviceId, Name = "Mowing", BasePrice = 25 } }
            };
        }
    }
}
