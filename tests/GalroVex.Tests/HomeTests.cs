/*
 * Drives the home screen and its Work It, Capture It, Schedule It and Clock It flows on a
 * TestPhone, checking both the screens' text and what lands in the database. Each test signs in,
 * then steps through screens with Go and Do, where Go pairs an action with the text expected next.
 * Query runs database calls and returns their results for assertions. Some checks read the current
 * page's view model through Host.CurrentPage.BindingContext. Background work is awaited with
 * Eventually rather than fixed delays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.XamForms.Mobile.Media;
using GalroVex.Core;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Services.Interfaces;
using GalroVex.ViewModels;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>
    /// Home, Schedule It and Clock It, on the phone.
    /// </summary>
    public class HomeTests
    {
        static TimeClockUser User(TestPhone phone, int id)
        {
            // Reads the stored user with this id through phone.Query, so tests can check the clock
            // state the screens wrote.
            return phone.Query(() => DatabaseConnection.Instance.FindWithPredicateAsync<TimeClockUser>(u => u.Id == id));
        }

        [Fact]
        public void HomeOpensWorkItAndCaptureItOrSaysWhyNot()
        {
            using (var phone = new TestPhone())
            {
                phone.SignIn();
                var home = phone.Screen;
                Assert.True(new[] { "[Schedule It]", "[Clock It]", "[Work It]", "[Capture It]", "[Bid It]" }.All(home.Contains));

                // Before anyone is clocked in, Work It refuses with an alert. Capture It also
                // refuses, because no job is running yet.
                Assert.Contains("alert: Not Clocked In: You must clock in to proceed", phone.Go("tap Work It", "alert:"));
                phone.Do("answer Ok");
                Assert.Contains("alert: Invalid Action: No job in progress to assign a photo to", phone.Go("tap Capture It", "alert:"));
                phone.Do("answer Ok");
                // Opening Clock It waits for a fourth row, so the user list has loaded before row
                // 1 is tapped to clock in.
                phone.Go("tap Clock It", "row 4");
                phone.Do("row 1", "back");
                Assert.Contains("Harper mow and trim", phone.Go("tap Work It", "=== Work It ==="));
                Assert.Contains("[PAUSE]", phone.Go("tap START", "[PAUSE]"));
                phone.Do("back");

                // With no photo file set the picker has nothing to return, so Capture It reports
                // no camera.
                MediaPicker.PhotoFile = null;
                Assert.Contains("alert: No Camera: No camera available", phone.Go("tap Capture It", "alert:"));
                MediaPicker.PhotoFile = Path.Combine(phone.Home, "photo.png");
                File.WriteAllBytes(MediaPicker.PhotoFile, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
                phone.Do("answer Ok");
                // Run is used rather than Go because the result is awaited below in the database,
                // not on the screen.
                phone.Phone.Run("tap Capture It");
                // The upload's reply gives the note's photo its address, so Work It lists it, even
                // when memory is collected while it is on its way.
                Assert.True(phone.Eventually(() =>
                {
                    GC.Collect();
                    // Exactly one attachment on J-105 must have its Url filled, which is the
                    // upload reply written back.
                    return phone.Query(() => DatabaseConnection.Instance.Table<Attachment>().Where(a => a.JobID == "J-105" && a.Url != null).CountAsync()) == 1;
                }));
                phone.Go("tap Work It", "=== Work It ===");
                var work = (WorkItViewModel)phone.Phone.Host.CurrentPage.BindingContext;
                // The view model loads its notes in the background, so the photo's ImageId is
                // polled for.
                Assert.True(phone.Eventually(() => work.Notes.Any(n => n.Note.ImageId != null)));
                phone.Do("back");

                // With every Job row deleted, Work It has nothing to open and alerts instead.
                phone.Query(() => DatabaseConnection.Instance.DeleteAllAsync<Job>());
                Assert.Contains("alert: No Jobs: No Jobs Found", phone.Go("tap Work It", "alert:"));
            }
        }

        [Fact]
        public void ScheduleItListsTheDayAndOpensAJobOrItsMap()
        {
            using (var phone = new TestPhone())
            {
                phone.SignIn();
                // A job without a duration is listed with no times.
                phone.Query(() => DatabaseConnection.Instance.ExecuteAsync("UPDATE Job SET Duration = NULL WHERE Id = 'J-109'"));
                var today = phone.Go("tap Schedule It", "row 5");
                Assert.Contains("row 1: <Harper mow and trim | 8:00 AM - 10:00 AM | 12 Elm St  Springfield, IL 62701", today);
                Assert.Contains("row 5: <Harper leaf cleanup", today);
                var jobs = ((ScheduleItViewModel)phone.Phone.Host.CurrentPage.BindingContext).Jobs;
                // Of the day's five jobs only the first is flagged as active or next.
                Assert.Equal(new[] { true, false, false, false, false }, jobs.Select(j => j.IsActiveOrNext));

                // The previous day lists four jobs, which is why no fifth row may remain from
                // today.
                Assert.Contains("row 4: <Lakeside fertilizing", phone.Go("tap Previous Day", "Lakeside fertilizing"));
                Assert.DoesNotContain("row 5:", phone.Screen);
                // The header is matched by the day's long date, as in "Monday, June 3", so each
                // tap is known to have landed on the intended day.
                phone.Go("tap Next Day", DateTime.Today.ToString("dddd, MMMM d"));
                Assert.Contains("row 4: <", phone.Go("tap Next Day", DateTime.Today.AddDays(1).ToString("dddd, MMMM d")));
                Assert.Contains("row 5: <Harper leaf cleanup", phone.Go("tap Today", "row 5"));
                // A second day change while the first load waits for a busy database shows the last day alone.
                var schedule = (ScheduleItViewModel)phone.Phone.Host.CurrentPage.BindingContext;
                var todays = jobs.Select(j => j.Job.Id).ToList();
                // This recursive query counts to five million, keeping the database busy while the
                // day changes are tapped.
                var busy = Task.Run(() => DatabaseConnection.Instance.ExecuteScalarAsync<int>("WITH RECURSIVE c(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM c WHERE x < 5000000) SELECT count(*) FROM c"));
                // The condition never holds, so this simply pumps the UI thread for 200 ms,
                // letting the busy query start first.
                MainThread.PumpUntil(() => false, TimeSpan.FromMilliseconds(200));
                phone.Phone.Run("tap Next Day");
                // AddDayEnabled turning false shows the Next Day load is under way, and held up,
                // before Today is tapped.
                Assert.True(phone.Eventually(() => !schedule.AddDayEnabled));
                phone.Phone.Run("tap Today");
                Assert.True(phone.Eventually(() => busy.IsCompleted && schedule.AddDayEnabled));
                // After both loads finish, the list must hold exactly today's ids captured above,
                // with nothing left over from the next day's load.
                Assert.Equal(todays, jobs.Select(j => j.Job.Id));

                // "#2" picks the second row's map button, whose job is Oakridge entrance mow.
                Assert.Contains("map: Oakridge entrance mow", phone.Go("tap Map It #2", "map:"));
                phone.Do("back");
                var work = phone.Go("row 3", "=== Work It ===");
                Assert.Contains("=== Work It ===", work);
                Assert.Contains("Lakeside hedges", work);
                // Opening Work It from the schedule leaves the synced permission in place, so the
                // service quantity stays editable.
                Assert.Equal("edit", Settings.UserPermissions.ServiceQuantity);
            }
        }

        [Fact]
        public void ClockItClocksPeopleInAndOutAndPausesTheJobOnOnesOwnClockOut()
        {
            using (var phone = new TestPhone())
            {
                phone.SignIn();
                var list = phone.Go("tap Clock It", "row 4");
                Assert.Contains("row 2: Alex Morgan | OUT", list);
                // Tapping a person's row toggles their clock, here from OUT to IN.
                Assert.Contains("row 2: Alex Morgan | IN", phone.Do("row 2"));
                // The running clocks are redrawn on the UI thread.
                var threads = new List<int>();
                ((ClockItViewModel)phone.Phone.Host.CurrentPage.BindingContext).Users.CollectionChanged += (s, e) => { lock (threads) threads.Add(Environment.CurrentManagedThreadId); };
                // More than one change is awaited, so at least one of them comes from the running
                // timer and not only from the tap.
                Assert.True(phone.Eventually(() => { lock (threads) return threads.Count > 1; }));
                lock (threads) Assert.All(threads, t => Assert.Equal(MainThread.ThreadId, t));
                Assert.Contains("row 2: Alex Morgan | OUT", phone.Do("row 2"));
                // Row 1 is the signed-in worker, who clocks in here so Work It can start J-105.
                phone.Do("row 1", "back");
                phone.Go("tap Work It", "[START]");
                phone.Go("tap START", "[PAUSE]");
                phone.Do("back");
                // The list still has four people, with no row added by starting the job.
                Assert.DoesNotContain("row 5", phone.Go("tap Clock It", "row 4"));
                phone.Do("row 2");
                // Someone clocked in while a job runs is put on that job.
                Assert.True(phone.Eventually(() => User(phone, 2).ClockedJob == "J-105"));

                // The worker's own clock-out, with J-105 running, asks whether to pause the job.
                Assert.Contains("alert: Pause Job?: You are attempting to clockout with a job in progress", phone.Go("row 1", "alert:"));
                phone.Do("answer Cancel");
                // Cancel changes nothing: the worker stays clocked in and both people stay on
                // J-105.
                Assert.Equal("CIN", User(phone, TestCloud.WorkerId).ClockStatus);
                Assert.Equal(2, phone.Query(() => IoC.Resolve<ITimePunchService>().NumberWorkersOnJob("J-105")));

                // Choosing Pause Job clocks out everyone on the job and makes the job inactive.
                phone.Do("row 1", "answer Pause Job");
                Assert.True(phone.Eventually(() => phone.Screen.Contains("row 1: Sam Rivera | OUT") && phone.Screen.Contains("row 2: Alex Morgan | OUT")));
                Assert.Empty(phone.Query(() => IoC.Resolve<ITimePunchService>().GetClockedInUsers()));
                Assert.False(phone.Query(() => DatabaseConnection.Instance.GetAsync<Job>("J-105")).IsActive);
                // Three COUT entries are expected, matching this test's three clock-outs: Alex's
                // toggle earlier and both people at the pause.
                Assert.True(phone.Eventually(() => phone.Query(() => TestCloud.TimeEntriesAsync(phone.Phone.BaseUrl)).Count(e => (string)e["type"] == "COUT") == 3));
            }
        }
    }
}
