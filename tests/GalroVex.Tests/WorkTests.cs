/*
 * Drives the app's job screens end to end on a headless phone. Each test runs inside OnPhone,
 * which starts a fresh TestPhone, signs the seed worker in and waits for the sync. Afterwards it
 * sets the jobs the test started back to inactive in the cloud. Tests send host commands through
 * Steps and helpers built on it (ClockIn, Open, Start, Pause, Sign, NoteIt), then check three
 * things: the screen text, local SQLite rows through Db, and the cloud through Cloud. Cloud
 * effects arrive later, so Eventually and Gone poll them while pumping the main thread between
 * tries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.XamForms.Mobile.Media;
using GalroVex.Cloud;
using GalroVex.Cloud.DTO;
using GalroVex.Controls;
using GalroVex.Core;
using GalroVex.Database;
using GalroVex.Host;
using GalroVex.Models.Old;
using GalroVex.Services.Interfaces;
using SQLite.Net.Async;
using SQLiteNetExtensions.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Job = GalroVex.Models.Old.Job;

namespace GalroVex.Tests
{
    // Working a job on the phone (Work It, tasks, notes, photos, Sign It, Finish It, Map It) on today's J-105 (Harper
    // mow and trim), J-106 (Oakridge entrance mow), J-108 (Clubhouse mow, no coordinates) and J-109 (finished here).
    public class WorkTests
    {
        /// <summary>
        /// The exact alert Finish It shows when a task is open or the job is unsigned; the refusal
        /// test expects this same text in both cases.
        /// </summary>
        const string CantFinish = "alert: Invalid Action: Cannot finish job without completing all tasks and signing the job. [Ok]";
        /// <summary>
        /// The image MediaPicker hands back as the camera's capture; tests compare the bytes on the
        /// phone and in the cloud against this file.
        /// </summary>
        static readonly string Photo = Path.Combine(AppContext.BaseDirectory, "photo.png");

        /// <summary>
        /// J-105 is passed to OnPhone because this test starts it, so the cloud's copy is set
        /// inactive afterwards even if an assertion fails.
        /// </summary>
        [Fact]
        public void WorkItShowsTheJobRunsItForTheClockedInCrewSwitchesTabsAndPhones() => OnPhone(phone =>
        {
            // Both workers are clocked in before the job opens, so starting it puts both on its
            // crew.
            ClockIn(phone, "Sam Rivera", "Chris Dunn");
            var screen = Steps(phone, "tap Work It", "wait Tasks (2)");
            // Subset compares sets of whole lines, so order and extra lines don't matter, but each
            // listed line must appear verbatim.
            Assert.Subset(Lines(screen).ToHashSet(), new[] { "=== Work It ===", "Harper mow and trim", "12 Elm St", "Springfield, IL 62701", "[START]", "{hold 1: Mow front lawn | [Complete]}", "{hold 2: Edge the driveway | [Complete]}" }.ToHashSet());
            // The task list spans the header's columns, not just its stripe.
            Assert.All(phone.Phone.Host.CurrentPage.Descendants().OfType<EnhancedGrid>().Where(g => g.LongTapCommandParameter is JobTask), g => Assert.True(g.Width > 100, "task row width " + g.Width));
            // Each tab replaces the list below the header: Notes shows the note and no task,
            // Pictures shows neither, Signature an empty image, and Services brings the tasks
            // back.
            screen = phone.Do("tap Notes");
            Assert.Contains("{hold 1: Client asked for short cut}", screen);
            Assert.DoesNotContain("Mow front lawn", screen);
            Assert.DoesNotContain("Client asked", phone.Do("tap Pictures"));
            Assert.Contains("(image no image)", phone.Do("tap Signature"));
            Assert.Contains("Mow front lawn", phone.Do("tap Services"));
            Steps(phone, "tap START", "wait [PAUSE]");
            Assert.True(Get<Job>("J-105").IsActive);
            // Read right after START, from the TimeClockUser rows bound to J-105; sorting the ids
            // makes the final comparison independent of row order.
            var crew = Run(() => Db.Table<TimeClockUser>().Where(u => u.ClockedJob == "J-105").ToListAsync()).Select(u => u.Id).OrderBy(id => id).ToArray();
            // The pattern accepts 00:00:01 to 00:00:59 on a line of its own, so the clock must
            // have ticked at least once; a display stuck at 00:00:00 never matches.
            Assert.True(MainThread.PumpUntil(() => Regex.IsMatch(phone.Screen, @"^00:00:(0[1-9]|[1-5]\d)$", RegexOptions.Multiline), TestApp.Patience), "the time display runs");
            Steps(phone, "tap PAUSE", "wait [RESUME]", "tap RESUME", "wait [PAUSE]");
            // Opens returns only the URIs opened by this one command, so links opened earlier in
            // the test don't count.
            Assert.Contains(new Uri("tel:555-0101"), Opens(phone, "tap Phone"));
            Assert.Equal(new int?[] { 1, 4 }, crew); // both clocked-in workers, Sam and Chris, are on the job
        }, "J-105");

        /// <summary>
        /// The job stays inactive in the database after each refusal, and dismissing the alert
        /// leaves the START button in place.
        /// </summary>
        [Fact]
        public void WorkItRefusesToStartWithoutATimeCardOrWhileAnotherJobIsCurrent() => OnPhone(phone =>
        {
            Open(phone, "Harper mow and trim");
            Assert.Contains("alert: Time Card Required: Please clock in via Time Card before starting this job. [Ok]", Steps(phone, "tap START", "wait alert: "));
            Assert.Contains("[START]", phone.Do("answer Ok"));
            Assert.False(Get<Job>("J-105").IsActive);
            // Two backs leave the job page and the schedule that Open pushed, so Clock It and
            // Schedule It can be tapped again.
            Steps(phone, "back", "back");
            Start(phone, "Harper mow and trim", "Sam Rivera");
            Steps(phone, "back", "back");
            Open(phone, "Oakridge entrance mow");
            Assert.Contains("alert: Invalid Action: Cannot start new job without completing current job [Ok]", Steps(phone, "tap START", "wait alert: "));
            Assert.Contains("[START]", phone.Do("answer Ok"));
            Assert.False(Get<Job>("J-106").IsActive);
            // Sam clocks out (pausing the job) and Chris clocks in and starts it again: a pause then
            // fails, since Sam can't be punched out, and leaves the button usable.
            var clock = Steps(phone, "back", "back", "tap Clock It", "wait Sam Rivera");
            // Both row numbers come from the clock screen captured before any tap. Tapping Sam's
            // row while his job runs raises an alert, answered with Pause Job. Chris's row then
            // clocks him in.
            Steps(phone, "row " + Number(clock, "row", "Sam Rivera"), "wait alert: ", "answer Pause Job", "wait Sam Rivera | OUT", "row " + Number(clock, "row", "Chris Dunn"), "back");
            Open(phone, "Harper mow and trim");
            // A newline is appended to both sides, so "[PAUSE]" must end a line; a disabled button
            // would read "[PAUSE] (disabled)" and fail the check.
            Assert.Contains("[PAUSE]" + Environment.NewLine, Steps(phone, "tap START", "wait [PAUSE]", "tap PAUSE") + Environment.NewLine);
        }, "J-105", "J-106");

        [Fact]
        public void TasksAreAddedEditedCompletedResetAndDeletedThroughTheTaskEditor() => OnPhone(phone =>
        {
            Start(phone, "Oakridge entrance mow", "Sam Rivera");
            // The editor opens with no service picked, and Save stays disabled until one is.
            Assert.Contains("[Save] (disabled)", Steps(phone, "tap icon_add", "wait [Cancel]"));
            // The worker may edit the quantity and only see the base and actual prices.
            var screen = phone.Do("pick 1 Hedge Trimming");
            // Picking a service fills the description, the base price, a quantity of 1 and the
            // actual price; only the quantity (entry 3) is editable.
            Assert.Subset(Lines(screen).ToHashSet(), new[] { "entry 1: Shape hedges and shrubs", "entry 2: 60.00 (disabled)", "entry 3: 1", "entry 4: 60.00 (disabled)", "[Save]" }.ToHashSet());
            // A quantity that is not a number gives way to 1 when another service is picked.
            Assert.Contains("entry 3: 1", Lines(phone.Do("type 3 many", "pick 1 Lawn Mowing", "pick 1 Hedge Trimming")));
            // With a quantity of 3 and a unit price of 60.00, the actual price becomes 3 × 60.00 =
            // 180.00.
            Assert.Contains("entry 4: 180.00 (disabled)", Lines(phone.Do("type 3 3")));
            screen = Steps(phone, "tap Save", "wait Tasks (2)");
            // This line is kept to check at the end that its Complete button was disabled while
            // the job ran.
            var added = Lines(screen).Single(l => l.Contains("Shape hedges and shrubs"));
            var task = Find<JobTask>(t => t.JobId == "J-106" && t.Description == "Shape hedges and shrubs");
            // GetWithChildrenAsync loads the task's JobService relation, where the 180 total is
            // stored.
            Assert.Equal(180.0, Run(() => Db.GetWithChildrenAsync<JobTask>(task.Id)).JobService.ActualPrice);
            Assert.True(Eventually(async () => (await Cloud.GetJobTaskAsync("J-106", task.Id)).Description == "Shape hedges and shrubs"), "AddJobTaskAsync reaches the cloud");
            // The editor keeps a total that is not quantity times unit price, as it was saved.
            Run(() => Db.ExecuteAsync("UPDATE JobService SET ActualPrice = 150 WHERE Id = ?", task.JobServiceId));
            // This editor screen is also kept for the picker check at the end.
            var editor = Steps(phone, "hold " + Number(screen, "hold", "Shape hedges and shrubs"), "answer Edit", "wait [Cancel]");
            Assert.Contains("entry 4: 150.00 (disabled)", Lines(editor));
            screen = Steps(phone, "pick 1 Hedge Trimming", "type 1 Trim the tall hedge", "tap Save", "wait Tasks (2)");
            Assert.Contains("Trim the tall hedge", screen);
            Assert.True(Eventually(async () => (await Cloud.GetJobTaskAsync("J-106", task.Id)).Description == "Trim the tall hedge"), "UpdateJobTaskAsync reaches the cloud");
            var hold = Number(screen, "hold", "Trim the tall hedge");
            // Complete works only while the job is paused. Its button is picked by the same number
            // as the task's hold row.
            Assert.Contains("Trim the tall hedge | Completed ", Steps(phone, "tap PAUSE", "wait [RESUME]", "tap Complete #" + hold, "wait [Reset]"));
            var done = Get<JobTask>(task.Id);
            // Completing stamps the signed-in worker's id and a time within a minute of now.
            Assert.True(done.CompletedBy == TestCloud.WorkerId && DateTime.Now - done.CompletedOn < TimeSpan.FromMinutes(1), "completing sets who and when");
            Assert.DoesNotContain("Completed ", Steps(phone, "tap Reset", "wait Trim the tall hedge | [Complete]"));
            done = Get<JobTask>(task.Id);
            Assert.True(done.CompletedBy == null && done.CompletedOn == null, "resetting clears who and when");
            Assert.DoesNotContain("Trim the tall hedge", Steps(phone, "hold " + hold, "answer Delete"));
            // Gone holds once fetching the task from the cloud throws, meaning the task no longer
            // exists there.
            Assert.True(Gone(() => Cloud.GetJobTaskAsync("J-106", task.Id)), "DeleteJobTaskAsync reaches the cloud");
            // The editor opens on the task's own service; a task added to the running job can't be
            // completed before a pause, like the others.
            Assert.Contains("picker 1: Service | Fertilizing | [Hedge Trimming] | Lawn Mowing | Leaf Cleanup", editor);
            Assert.EndsWith("[Complete] (disabled)}", added);
        }, "J-106");

        [Fact]
        public void NotesAreAddedEditedAndDeletedAndAPdfNoteOpensInTheViewer() => OnPhone(phone =>
        {
            // The seed's work order, a PDF note, comes with the sign-in's sync.
            Start(phone, "Clubhouse mow", "Sam Rivera");
            var notes = NoteIt(phone, "Gate was open", "tap Note It");
            var lines = Lines(notes);
            // The line just above the note's text is its timestamp. Duration makes the difference
            // absolute, so a time a minute off in either direction fails.
            Assert.True((DateTime.Now - DateTime.Parse(lines[Array.FindIndex(lines, l => l.Contains("Gate was open")) - 1])).Duration() < TimeSpan.FromMinutes(1), "shown with its time");
            var note = Find<Note>(n => n.JobId == "J-108" && n.Text == "Gate was open");
            Assert.True(Eventually(async () => (await Cloud.GetJobNotesAsync("J-108")).Notes.Any(n => n.ID == note.Id && n.Text == "Gate was open")), "AddJobNoteAsync reaches the cloud");
            var edited = NoteIt(phone, "Gate was locked", "hold " + Number(notes, "hold", "Gate was open"), "answer Edit");
            Assert.True(Eventually(async () => (await Cloud.GetJobNoteAsync("J-108", note.Id)).Text == "Gate was locked"), "UpdateJobNoteAsync reaches the cloud");
            // Delete first opens a confirmation sheet; the second Delete answers the sheet.
            Assert.Contains("sheet: Are you sure you want to delete this note?", Steps(phone, "hold " + Number(edited, "hold", "Gate was locked"), "answer Delete"));
            var deleted = phone.Do("answer Delete");
            // The local row is gone as soon as the deletion is confirmed, before any cloud call
            // completes.
            Assert.Null(Find<Note>(n => n.Id == note.Id));
            Assert.True(Eventually(async () => !(await Cloud.GetJobNotesAsync("J-108")).Notes.Any(n => n.ID == note.Id)), "DeleteJobNoteAsync reaches the cloud");
            Assert.Single(Lines(edited), l => l.Contains("Gate was locked"));
            Assert.DoesNotContain("Gate was locked", deleted);
            // Opening the PDF writes an intent line naming the application/pdf type to the
            // console, which Prints captures.
            Assert.True(Prints(() => phone.Do("tap PDF File"), @"\[intent\] .*application/pdf"), "IFileType opens the PDF");
        }, "J-108");

        [Fact]
        public void CaptureItAddsAPhotoNoteThatOpensAndIsDeletedWithItsNote() => OnPhone(phone =>
        {
            Start(phone, "Oakridge entrance mow", "Sam Rivera");
            // The next capture returns this file, so the tap below adds a photo without a camera.
            MediaPicker.PhotoFile = Photo;
            // The "(image …)" text is kept so the test can tap it and later check that it has left
            // the screen.
            var image = Regex.Match(Steps(phone, "tap Capture It", "tap Pictures", "wait (image "), @"\(image [^)]*\)").Value;
            // An attachment whose LocalUrl starts with "photo" is the capture's copy inside the
            // phone's Documents folder.
            var attachment = Find<Attachment>(a => a.JobID == "J-106" && a.LocalUrl.StartsWith("photo")); // the camera's file
            Assert.Equal(File.ReadAllBytes(Photo), File.ReadAllBytes(Path.Combine(phone.Home, "Documents", attachment.LocalUrl)));
            string url = null;
            // The URL is taken from inside the condition, so the value from the successful poll
            // survives. It is set only once the note exists and the photo has been uploaded.
            Assert.True(Eventually(async () => (url = (await Cloud.GetJobNoteAsync("J-106", attachment.NoteID)).Attachment?.URL) != null), "the note, then AddPhotoAsync, reach the cloud");
            Assert.Equal(File.ReadAllBytes(Photo), Run(() => new HttpClient().GetByteArrayAsync(url)));
            // The cloud's reply gives the local attachment the same URL that the cloud serves.
            Assert.True(Eventually(async () => (await Db.GetWithChildrenAsync<Note>(attachment.NoteID)).Image?.Url == url), "the cloud's reply gives the attachment its Url");
            // The note's job is read now, because after the delete the note row is gone.
            var jobOfNote = Get<Note>(attachment.NoteID).JobId;
            // Tapping the photo opens it; if the phone can't tap it, the test opens it by its command,
            // as a renderer would, to go on to Delete, and fails at the end.
            var photo = phone.Phone.Host.CurrentPage.Descendants().OfType<EnhancedImage>().Single();
            // Record.Exception keeps a failing tap instead of throwing, so the test can still
            // reach Delete; the recorded failure is asserted at the very end.
            var untappable = Record.Exception(() => phone.Do("tap " + image));
            if (untappable != null)
                photo.Command.Execute(photo.CommandParameter);
            Assert.Contains("sheet: Are you sure you want to delete this photo?", Steps(phone, "wait === Photo ===", "tap Delete"));
            Assert.DoesNotContain(image, Steps(phone, "answer Delete", "wait === Work It ==="));
            Assert.Null(Find<Note>(n => n.Id == attachment.NoteID));
            Assert.True(Eventually(async () => !(await Cloud.GetJobNotesAsync("J-106")).Notes.Any(n => n.ID == attachment.NoteID)), "DeleteJobNoteAsync reaches the cloud");
            // The note still belongs to J-106, as read before the delete.
            Assert.Equal("J-106", jobOfNote); // the photo's note stays on its job
            Assert.Null(untappable);
        }, "J-106");

        [Fact]
        public void SignItSavesTheDrawnSignatureOnTheJobAndReplacesAnEarlierOne() => OnPhone(phone =>
        {
            Start(phone, "Clubhouse mow", "Sam Rivera");
            Sign(phone);
            // The job's Signature relation holds a LocalUrl relative to the phone's Documents
            // folder.
            var file = Path.Combine(phone.Home, "Documents", Run(() => Db.GetWithChildrenAsync<Job>("J-108")).Signature.LocalUrl);
            // A PNG file starts with 0x89 followed by the letters P, N, G, so these four bytes
            // show the pad saved a PNG.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4).ToArray());
            Assert.Contains("(image " + file + ")", Steps(phone, "tap Signature", "wait signature-J-108.png"));
            // The first URL is kept so the replacement can be told apart from it and the old file
            // checked as deleted.
            string first = null;
            Assert.True(Eventually(async () => (first = (await Cloud.GetJobAsync("J-108")).Signature?.URL) != null), "AddSignatureAsync reaches the cloud");
            Assert.Equal(File.ReadAllBytes(file), Run(() => new HttpClient().GetByteArrayAsync(first)));
            Sign(phone);
            // The pattern match requires a non-null URL that differs from the first one.
            Assert.True(Eventually(async () => (await Cloud.GetJobAsync("J-108")).Signature?.URL is string url && url != first), "the new signature reaches the cloud");
            // Downloading the old URL must fail, which shows the earlier signature was removed
            // from the cloud.
            Assert.True(Gone(() => new HttpClient().GetByteArrayAsync(first)), "DeleteSignatureAsync went first");
        }, "J-108");

        [Fact]
        public void FinishItRefusesAJobWithoutASignatureOrWithAnOpenTask() => OnPhone(phone =>
        {
            Start(phone, "Oakridge entrance mow", "Sam Rivera");
            // J-106 has one task, so completing it closes every task while the job is still
            // unsigned.
            Pause(phone, "tap Complete");
            Assert.Contains(CantFinish, Steps(phone, "tap Finish It", "wait alert: "));
            phone.Do("answer Ok");
            // Here the task is reopened before signing, giving the opposite case: signed with an
            // open task.
            Pause(phone, "tap Reset");
            Sign(phone);
            Assert.Contains(CantFinish, Steps(phone, "tap Finish It", "wait alert: "));
            Assert.Contains("=== Work It ===", phone.Do("answer Ok"));
            // After both refusals, the job still has no completion time.
            Assert.Null(Get<Job>("J-106").Completed);
        }, "J-106");

        [Fact]
        public void FinishItShowsTheProofAndConfirmingCompletesTheJob() => OnPhone(phone =>
        {
            Start(phone, "Harper leaf cleanup", "Sam Rivera");
            MediaPicker.PhotoFile = Photo;
            NoteIt(phone, "All raked", "tap Note It");
            Steps(phone, "tap Capture It", "tap Pictures", "wait (image ");
            // Services is tapped first because Capture It left the Pictures tab showing, and
            // Complete needs the task list.
            Pause(phone, "tap Services", "tap Complete");
            Sign(phone);
            var screen = Steps(phone, "tap Finish It", "wait Rake back yard");
            Assert.Contains("=== Proof ===", screen);
            // The proof page shows the task count header exactly once.
            Assert.Single(Regex.Matches(screen, @"Tasks \(\d+\)"));
            Assert.Matches(@"Rake back yard\s+Completed ", screen);
            Assert.Contains("All raked", screen);
            Assert.Matches(@"\(image [^)]*photo[^)]*\)", screen);
            Assert.Contains("signature-J-109.png)", screen);
            // Confirm completes the job and returns to the home page, where [Bid It] appears.
            Steps(phone, "tap Confirm", "wait [Bid It]");
            Assert.True(Get<Job>("J-109").Completed != null && !Get<Job>("J-109").IsActive, "the job is completed");
            // With J-109 completed, the job service no longer reports a current job.
            Assert.Null(Run(() => IoC.Resolve<IJobService>().GetCurrentJob()));
            Assert.True(Eventually(async () => (await Cloud.GetJobAsync("J-109")).Completed != null), "UpdateJobAsync reaches the cloud");
        }, "J-109");

        [Fact]
        public void MapItCentresOnTheJobNavigatesThereAndGoesOnToWorkIt() => OnPhone(phone =>
        {
            var schedule = Steps(phone, "tap Schedule It", "wait Clubhouse mow");
            // The row number comes from the schedule screen captured above; the same capture is
            // reused after the two backs below.
            var map = MapOf(phone, "tap Map It #" + Number(schedule, "row", "Harper mow and trim"));
            // The fourth argument compares to four decimal places.
            Assert.Equal(39.7817, map.VisibleRegion.Center.Latitude, 4);
            Assert.Equal(-89.6501, map.VisibleRegion.Center.Longitude, 4);
            Assert.Equal("Harper mow and trim", map.Pins.Single().Label);
            // Navigate opens a geo: URI that starts with the pin's coordinates.
            Assert.StartsWith("geo:39.7817,-89.6501", Opens(phone, "tap Navigate").Single().ToString());
            Assert.Contains("Harper mow and trim", Steps(phone, "tap Work It", "wait Tasks (2)"));
            // A location without coordinates is looked up by its address (hostsettings.json lists it).
            Steps(phone, "back", "back");
            // J-108 has no coordinates, so its position comes from the address lookup in the
            // places TestPhone loads from hostsettings.json.
            map = MapOf(phone, "tap Map It #" + Number(schedule, "row", "Clubhouse mow"));
            Assert.Equal(new Position(39.8012, -89.6419), map.VisibleRegion.Center);
            Assert.Equal("Clubhouse mow", map.Pins.Single().Label);
            Assert.StartsWith("geo:39.8012,-89.6419", Opens(phone, "tap Navigate").Single().ToString());
        });

        [Fact]
        public void MapItClosesForAJobWithoutALocation() => OnPhone(phone =>
        {
            // J-106, the current job, has lost its location.
            Run(() => Db.ExecuteAsync("UPDATE Job SET LocationId = NULL, IsActive = 1 WHERE Id = ?", "J-106"));
            ClockIn(phone, "Sam Rivera");
            // Work It opens straight on the current job, which shows its one task.
            Steps(phone, "tap Work It", "wait Tasks (1)");
            Assert.Contains("alert: Invalid Location: Invalid location data [Ok]", Steps(phone, "tap Map It", "wait alert: "));
            var screen = phone.Do("answer Ok");
            Assert.Contains("=== Work It ===", screen);
            Assert.Contains("Oakridge entrance mow", screen);
        });

        /// <summary>
        /// The open async connection from DatabaseConnection, used for direct reads and writes.
        /// </summary>
        static SQLiteAsyncConnection Db => DatabaseConnection.Instance;
        /// <summary>
        /// The app's own cloud client from its container, which carries the session set at sign-in.
        /// </summary>
        static IGalroVexCloud Cloud => IoC.Resolve<IGalroVexCloud>();

        // Runs the test on a new phone, the worker signed in and synced; then puts the jobs it
        // started back as not started in the phone's stand-in cloud.
        static void OnPhone(Action<TestPhone> test, params string[] startedJobs)
        {
            // Disposing the phone makes its pages disappear and sends the app to sleep, even when
            // the test fails.
            using (var phone = new TestPhone())
            {
                Steps(phone, "wait === Sign In ===");
                phone.SignIn();
                // Sign-in alone returns early, so this also waits until J-108 and the permissions
                // are in the database.
                Assert.True(Eventually(async () => Settings.SuccessfulSync != null && await Db.Table<Job>().Where(j => j.Id == "J-108").CountAsync() > 0 && await Db.Table<UserPermission>().CountAsync() > 0), "the sync ends");
                // The finally block resets the started jobs even if the test throws. Try swallows
                // each reset's failure, so a failed reset can't replace the test's own exception
                // or skip later resets.
                try { test(phone); }
                finally { Array.ForEach(startedJobs, id => Try(() => Cloud.UpdateJobAsync(id, new JobDTO { ID = id, IsActive = false }))); }
            }
        }

        // Host commands (see Phone.Run), one at a time, the phone settling after each; answers the screen.
        static string Steps(TestPhone phone, params string[] lines)
        {
            foreach (var line in lines)
            {
                // A failing command's message is rethrown with the screen text at the moment of
                // failure.
                try { phone.Do(line); }
                catch (PhoneException e) { throw new PhoneException(e.Message + " on:\n" + phone.Screen); }
            }
            return phone.Screen;
        }

        static string Steps(TestPhone phone, IEnumerable<string> lines) => Steps(phone, lines.ToArray());

        static void ClockIn(TestPhone phone, params string[] workers)
        {
            var screen = Steps(phone, "tap Clock It", "wait Sam Rivera");
            // Row numbers are read from the screen captured before any tap; back then leaves Clock
            // It.
            Steps(phone, workers.Select(worker => "row " + Number(screen, "row", worker)).Append("back"));
        }

        /// <summary>
        /// "wait Tasks (" matches any count, so Open returns once a job's task header is shown.
        /// </summary>
        static string Open(TestPhone phone, string job) => Steps(phone, "tap Schedule It", "wait " + job, "tap " + job, "wait Tasks (");

        static void Start(TestPhone phone, string job, params string[] workers)
        {
            ClockIn(phone, workers);
            Open(phone, job);
            Steps(phone, "tap START", "wait [PAUSE]");
        }

        // Runs the commands while the job is paused (when task buttons work), then resumes it.
        static string Pause(TestPhone phone, params string[] lines) => Steps(phone, lines.Prepend("wait [RESUME]").Prepend("tap PAUSE").Append("tap RESUME").Append("wait [PAUSE]"));

        /// <summary>
        /// Draws three points on the pad and saves, then waits until Work It is back.
        /// </summary>
        static string Sign(TestPhone phone) => Steps(phone, "tap Sign It", "wait signature pad", "draw 10,10 50,60 90,20", "tap Save", "wait === Work It ===");

        // Opens the note editor with the commands, writes the text and saves; answers the notes tab.
        static string NoteIt(TestPhone phone, string text, params string[] open) => Steps(phone, open.Concat(new[] { "wait [NOTE IT]", "type 1 " + text, "tap NOTE IT", "wait === Work It ===", "tap Notes", "wait " + text }));

        static Uri[] Opens(TestPhone phone, string line)
        {
            // The count is taken before the command, so only URIs opened by this command are
            // returned.
            var before = HeadlessPlatformServices.OpenedUris.Count;
            phone.Do(line);
            return HeadlessPlatformServices.OpenedUris.Skip(before).ToArray();
        }

        static Map MapOf(TestPhone phone, string line)
        {
            Steps(phone, line, "wait map: ");
            // Single throws unless exactly one map is on the page.
            return phone.Phone.Host.CurrentPage.Descendants().OfType<Map>().Single();
        }

        static string[] Lines(string screen) => screen.Split(Environment.NewLine);

        // The number of the list row or holdable view ("row" or "hold") that shows the text.
        static int Number(string screen, string kind, string text)
        {
            // For example, kind "row" and text "Sam Rivera" match "row 3: Sam Rivera | IN" and
            // give 3. The class excluding line breaks and "{" keeps the match on one line and
            // within one group.
            var match = Regex.Match(screen, kind + @" (\d+): [^\r\n{]*" + Regex.Escape(text));
            Assert.True(match.Success, kind + " \"" + text + "\" in:\n" + screen);
            return int.Parse(match.Groups[1].Value);
        }

        /// <summary>
        /// The work runs on the thread pool while the caller blocks; GetAwaiter().GetResult
        /// rethrows the original exception rather than an AggregateException.
        /// </summary>
        static T Run<T>(Func<Task<T>> work) => Task.Run(work).GetAwaiter().GetResult();
        static T Get<T>(object id) where T : new() => Run(() => Db.GetAsync<T>(id));
        static T Find<T>(Expression<Func<T, bool>> where) where T : new() => Run(() => Db.Table<T>().Where(where).FirstOrDefaultAsync());
        /// <summary>
        /// Any failure is swallowed, so a best-effort call like a cleanup reset never throws.
        /// </summary>
        static void Try<T>(Func<Task<T>> work) { try { Run(work); } catch (Exception) { } }

        // Keeps the phone running until the condition holds (a failing call counts as false), for
        // TestApp.Patience at most; Gone: until the cloud call fails, what it asks for being gone.
        static bool Eventually(Func<Task<bool>> condition)
        {
            // The deadline is checked only after a false result, so a condition that is already
            // true returns at once.
            var end = DateTime.UtcNow + TestApp.Patience;
            // The condition runs on the thread pool; any exception it throws counts as false, so a
            // cloud call that fails just means try again.
            while (!Run(async () => { try { return await condition(); } catch (Exception) { return false; } }))
            {
                if (DateTime.UtcNow > end)
                    return false;
                // A condition that never holds makes PumpUntil pump the main thread for the full
                // 100 ms, letting UI work and timers run between tries.
                MainThread.PumpUntil(() => false, TimeSpan.FromMilliseconds(100));
            }
            return true;
        }

        // Whether the phone prints (an intent, a toast) what matches the pattern, in ten seconds.
        static bool Prints(Action action, string pattern)
        {
            // The current console writer is saved so the finally block can put it back.
            var (console, output) = (Console.Out, new StringWriter());
            // The output is wrapped as synchronized because the phone may write to the console
            // from other threads.
            Console.SetOut(TextWriter.Synchronized(output));
            // The pattern is polled while pumping, since the intent or toast may be printed after
            // the command returns.
            try { action(); return MainThread.PumpUntil(() => Regex.IsMatch(output.ToString(), pattern), TestApp.Patience); }
            finally { Console.SetOut(console); }
        }

        /// <summary>
        /// Succeeds once the call throws, for example a 404 for a deleted record; it returns false
        /// if the call keeps succeeding past TestApp.Patience.
        /// </summary>
        static bool Gone<T>(Func<Task<T>> call) => Eventually(async () => { try { await call(); return false; } catch (Exception) { return true; } });
    }
}
