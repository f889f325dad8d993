/*
 * Drives the Bid It page and the new-client form through the text screen of a TestPhone. The phone
 * is signed in before each test starts. OpenBid owns the phone and turns screen commands into
 * waits, so each step acts and then pumps the main thread until the expected text appears. The
 * static helpers read the SQLite database, the persisted upload queue and the test cloud from
 * outside the UI. Db and Eventually block on work started with Task.Run. Several tests stop the
 * Queue so that the last check on Queued() reads the persisted queue while nothing is being sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.XamForms.Mobile.Media;
using GalroVex.Cloud;
using GalroVex.Core;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>
    /// Bid It and the new-client form, on the phone as MainActivity runs it.
    /// </summary>
    public class BidTests
    {
        /// <summary>
        /// This is the client picker's text when no client is chosen. The selected entry is the one
        /// shown in brackets, and here none is.
        /// </summary>
        const string Clients = "picker 1: [Select Client] | Harper Residence | Oakridge HOA | Lakeside Dental";

        /// <summary>
        /// The phone with a new bid open (signed in, Bid It tapped). Disposing leaves the bid page
        /// with the back button, so its page-wide subscriptions do not outlive the test's phone.
        /// </summary>
        sealed class OpenBid : IDisposable
        {
            /// <summary>
            /// OpenBid owns this phone and disposes it in Dispose, after leaving the bid page.
            /// </summary>
            public readonly TestPhone Phone = new TestPhone();
            public readonly WorkItViewModel Bid;

            /// <summary>
            /// Waits for the sign-in screen, signs in, then taps Bid It and waits for the
            /// new-client link. The binding context of the page shown at that point is the new
            /// bid's view model.
            /// </summary>
            public OpenBid()
            {
                WaitFor("=== Sign In ===");
                Phone.SignIn();
                Steps("tap Bid It", "Add new client here");
                Bid = (WorkItViewModel)Phone.Phone.Host.CurrentPage.BindingContext;
            }

            public string Screen => Phone.Screen;

            public void Do(params string[] lines) => Phone.Do(lines);

            /// <summary>
            /// With shown set to false, it waits for the text to disappear, as AddService does
            /// until Save loses its disabled mark.
            /// </summary>
            public void WaitFor(string text, bool shown = true) => Until(() => Screen.Contains(text) == shown);

            void Until(Func<bool> condition)
            {
                // The current screen is the failure message, so a timeout shows what the app
                // displayed. Settle then runs after every successful wait.
                Assert.True(MainThread.PumpUntil(condition, TestApp.Patience), Screen);
                Phone.Phone.Settle();
            }

            /// <summary>
            /// Taps a tab not shown yet and waits for it (each tab first saves the draft).
            /// </summary>
            public void Tab(string tab)
            {
                // Info, Services and Notes map to their own flags, and every other name falls
                // through to DisplayPhotosTab, which is how "Pictures" is checked.
                Func<bool> shown = () => tab == "Info" ? Bid.DisplayInfoTab : tab == "Services" ? Bid.DisplayServicesTab : tab == "Notes" ? Bid.DisplayNotesTab : Bid.DisplayPhotosTab;
                // The tab is tapped only when it is not already shown. That is why the every-tab
                // test visits Info last: by then another tab is showing, so Info is really tapped
                // and the draft saved.
                if (!shown())
                {
                    Do("tap " + tab);
                    Until(shown);
                }
            }

            /// <summary>
            /// Runs each command (letting the app settle), then waits for the text given after it.
            /// </summary>
            public void Steps(params string[] commandsAndTexts)
            {
                // Even positions hold commands and odd positions hold the text to wait for. For
                // example, six entries run three commands, each followed by a wait. With an odd
                // count, the last command runs without a wait.
                for (var i = 0; i < commandsAndTexts.Length; i += 2)
                {
                    Do(commandsAndTexts[i]);
                    if (i + 1 < commandsAndTexts.Length)
                        WaitFor(commandsAndTexts[i + 1]);
                }
            }

            public void PickOakridge() => Steps("pick 1 Oakridge HOA", "Springfield, IL 62704");

            public void AddService(string service)
            {
                Tab("Services");
                // Opens the service picker and waits for the service to be listed. It then picks
                // the service and waits until it appears in brackets as the selection.
                Steps("tap icon_add", service, "pick 1 " + service, "[" + service + "]");
                WaitFor("[Save] (disabled)", false);
                Steps("tap Save", "=== JobBidPage ===");
            }

            public void AddNote(string text)
            {
                Tab("Notes");
                // The last wait matches the text followed by "}", which is how a note row ends on
                // the screen. This way the typed text still in the editor does not end the wait
                // early.
                Steps("tap icon_add", "[NOTE IT]", "type 1 " + text, text, "tap NOTE IT", text + "}");
            }

            public void Dispose()
            {
                try
                {
                    Bid.HoldSubscription = false;
                    // Back is pressed at most three times, stopping once no JobBidPage is left in
                    // the visible chain. A form or dialog opened over the bid page is closed along
                    // with it.
                    for (var i = 0; i < 3 && Phone.Phone.Host.VisibleChain().OfType<JobBidPage>().Any(); i++)
                        Phone.Do("back");
                }
                finally
                {
                    // The phone is disposed even when going back throws.
                    Phone.Dispose();
                }
            }
        }

        /// <summary>
        /// Task.Run starts the query without the caller's synchronization context. Blocking on the
        /// result therefore cannot wait for a continuation posted to the blocked thread.
        /// </summary>
        static T Db<T>(Func<SQLite.Net.Async.SQLiteAsyncConnection, Task<T>> query) => Task.Run(() => query(DatabaseConnection.Instance)).GetAwaiter().GetResult();

        static bool Eventually(Func<Task<bool>> condition) => Task.Run(() => TestApp.EventuallyAsync(condition)).GetAwaiter().GetResult();

        /// <summary>
        /// The calls waiting in the persisted upload queue.
        /// </summary>
        static List<QueueItem> Queued() => JsonConvert.DeserializeObject<List<QueueItem>>(Settings.Queue, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }) ?? new List<QueueItem>();

        /// <summary>
        /// What the stand-in cloud answers a signed-in worker at the path, once it has it.
        /// </summary>
        static JToken InCloud(string baseUrl, string path)
        {
            // Each attempt signs in again and sends the new session id in the client handler's
            // session header. A failed GET leaves found as null, so Eventually retries until the
            // path answers or patience runs out. The assertion message then names the path.
            JToken found = null;
            Assert.True(Eventually(async () =>
            {
                using (var http = new HttpClient { BaseAddress = new Uri(baseUrl) })
                {
                    var login = JObject.Parse(await (await http.PostAsync("/auth/login", new StringContent("{\"email\":\"" + TestCloud.WorkerEmail + "\",\"password\":\"" + TestCloud.WorkerPassword + "\"}"))).Content.ReadAsStringAsync());
                    http.DefaultRequestHeaders.Add(AuthorizationHttpClientHandler.SessionHeader, (string)login["sessionID"]);
                    var reply = await http.GetAsync(path);
                    found = reply.IsSuccessStatusCode ? JToken.Parse(await reply.Content.ReadAsStringAsync()) : null;
                    return found != null;
                }
            }), path + " never reached the cloud");
            return found;
        }

        [Fact]
        public void BidItOpensANewBidOnItsInfoTabLoadsThePickedClientAndEveryTabSavesTheDraft()
        {
            using (var open = new OpenBid())
            {
                var bid = open.Bid;
                Assert.Contains(Clients, open.Screen);
                Assert.True(bid.IsBid && bid.DisplayInfoTab);
                Assert.Equal(Settings.CurrentJobBid, bid.Job.Id);
                // The draft row exists as soon as the bid page opens, and it is the bid recorded
                // in Settings.CurrentJobBid.
                Assert.Equal(1, Db(db => db.Table<JobBid>().Where(b => b.Id == bid.Job.Id).CountAsync()));

                // Oakridge HOA is not local: it comes from the cloud and is stored.
                Db(db => db.ExecuteAsync("DELETE FROM Client WHERE Id = 'C-101'"));
                // The preceding DELETE removes C-101 locally, so picking it must fetch the client
                // from the cloud and store it again. It also sets the bid's location to L-2.
                open.PickOakridge();
                Assert.Contains("picker 1: Select Client | Harper Residence | [Oakridge HOA] | Lakeside Dental", open.Screen);
                Assert.Contains("1 Oakridge Blvd", open.Screen);
                Assert.Equal("Oakridge HOA", Db(db => db.Table<Client>().Where(c => c.Id == "C-101").FirstOrDefaultAsync())?.Name);
                Assert.Equal("L-2", bid.Job.LocationId);

                foreach (var tab in new[] { "Services", "Notes", "Pictures", "Info" })
                {
                    // Each pass empties JobBid first. A draft found afterwards can only come from
                    // the save made by switching to that tab, and it must still carry C-101 and
                    // L-2.
                    Db(db => db.DeleteAllAsync<JobBid>());
                    open.Tab(tab);
                    var draft = Db(db => db.Table<JobBid>().Where(b => b.Id == bid.Job.Id).FirstOrDefaultAsync());
                    Assert.True(draft != null, "the draft was not saved on the " + tab + " tab");
                    Assert.Equal(new[] { "C-101", "L-2" }, new[] { draft.ClientId, draft.LocationId });
                }

                // A client without a location takes Oakridge's address off the bid.
                Db(db => db.ExecuteAsync("UPDATE Client SET LocationId = NULL WHERE Name = 'Lakeside Dental'"));
                // Lakeside Dental's LocationId was just cleared. Picking it must drop Oakridge's
                // address from the screen and null the job's location.
                open.Steps("pick 1 Lakeside Dental", "[Lakeside Dental]");
                Assert.DoesNotContain("Address 1\n1 Oakridge Blvd", open.Screen.Replace("\r", ""));
                Assert.Null(bid.Job.LocationId);
            }
        }

        [Fact]
        public void AddClientStoresItQueuesItAndSelectsIt()
        {
            using (var open = new OpenBid())
            {
                open.Steps("tap icon_add", "[Add]");
                // Entries are addressed by their position on the form and the state by picker 1.
                // The expected city line "Decatur, Illinois 62521" shows that the new client's
                // location was loaded onto the bid.
                open.Do("type 1 Maple Court", "type 2 5 Maple Ct", "type 3 Decatur", "pick 1 Illinois", "type 4 62521",
                    "type 5 Ann", "type 6 Lee", "type 7 Manager", "type 8 555-0199", "type 9 ann@example.com", "tap Add");
                open.WaitFor("Decatur, Illinois 62521");
                Assert.Contains("picker 1: Select Client | Harper Residence | Oakridge HOA | Lakeside Dental | [Maple Court]", open.Screen);

                var client = Db(db => db.Table<Client>().Where(c => c.Name == "Maple Court").FirstOrDefaultAsync());
                Assert.Equal(client.Id, open.Bid.Client.Id);
                var location = Db(db => db.Table<Location>().Where(l => l.Id == client.LocationId).FirstOrDefaultAsync());
                Assert.Equal(new[] { "5 Maple Ct", "Decatur", "Illinois", "62521" }, new[] { location.Street1, location.City, location.State, location.Zip });
                Assert.Equal(location.Id, open.Bid.Job.LocationId);
                var contact = Db(db => db.Table<Contact>().Where(c => c.ClientId == client.Id).FirstOrDefaultAsync());
                Assert.Equal(new[] { "Ann", "Lee", "Manager", "555-0199", "ann@example.com" }, new[] { contact.FirstName, contact.LastName, contact.Title, contact.Phone, contact.Email });

                // Local rows are checked first. The cloud copy arrives only through the upload
                // queue, so InCloud polls for it.
                var cloud = InCloud(open.Phone.Phone.BaseUrl, "/api/companies/1/clients/" + client.Id);
                Assert.Equal("Maple Court", (string)cloud["name"]);
                Assert.Contains("5 Maple Ct", cloud["locations"].ToString());
                Assert.Contains("ann@example.com", cloud["contacts"].ToString());
            }
        }

        [Fact]
        public void AddClientWithAnEmptyNameOnlyClosesTheForm()
        {
            using (var open = new OpenBid())
            {
                // The queue is stopped before acting, so the check on Queued() at the end reads
                // the persisted queue while nothing is sent.
                IoC.Resolve<Queue>().Stop();
                var clients = Db(db => db.Table<Client>().CountAsync());
                // Only the street is typed. With an empty name, Add just closes the form: no
                // client is picked, the client count is unchanged and no AddClientAsync call is
                // queued.
                open.Steps("tap icon_add", "[Add]", "type 2 5 Nowhere Rd", "5 Nowhere Rd", "tap Add", "Add new client here");
                Assert.Contains(Clients, open.Screen);
                Assert.Null(open.Bid.Client);
                Assert.Equal(clients, Db(db => db.Table<Client>().CountAsync()));
                Assert.DoesNotContain(Queued(), q => q.CloudCall == CloudCallEnum.AddClientAsync);
            }
        }

        [Fact]
        public void ServicesNotesAndPicturesOfABidStayLocal()
        {
            using (var open = new OpenBid())
            {
                IoC.Resolve<Queue>().Stop();
                // The media picker hands back this file when the Pictures tab adds an image.
                MediaPicker.PhotoFile = Path.Combine(AppContext.BaseDirectory, "photo.png");
                open.PickOakridge();
                var id = open.Bid.Job.Id;

                open.AddService("Lawn Mowing");
                open.AddService("Hedge Trimming");
                Assert.Equal(2, Db(db => db.Table<JobTask>().Where(t => t.JobId == id).CountAsync()));
                // Deleting the second of the two services leaves one task row, shown as "Tasks
                // (1)".
                open.Steps("hold 2", "What do you want to do with this service?", "answer Delete", "Tasks (1)");
                Assert.Equal(1, Db(db => db.Table<JobTask>().Where(t => t.JobId == id).CountAsync()));

                open.AddNote("Side gate");
                // Deleting a note asks twice, and both answers are Delete.
                open.Steps("hold 1", "What do you want to do with this note?", "answer Delete", "Are you sure you want to delete this note?", "answer Delete");
                open.WaitFor("Side gate", false);
                open.AddNote("Gate code 99");
                // Editing rewrites the held note. The last wait expects the first row to show the
                // new text.
                open.Steps("hold 1", "What do you want to do with this note?", "answer Edit", "[NOTE IT]", "type 1 Gate code 42", "Gate code 42", "tap NOTE IT", "{hold 1: Gate code 42}");
                // Notes with no ImageId are the text notes. The list must be exactly the edited
                // text, so both the deleted note and the old text are gone. The writes may finish
                // later, so the check is polled.
                Assert.True(Eventually(async () => (await DatabaseConnection.Instance.Table<Note>().Where(n => n.JobId == id && n.ImageId == null).ToListAsync())
                    .Select(n => n.Text).SequenceEqual(new[] { "Gate code 42" })));

                open.Tab("Pictures");
                open.Steps("tap icon_add", "(image ");
                // A picture is stored as a Note that has an ImageId.
                Assert.Equal(1, Db(db => db.Table<Note>().Where(n => n.JobId == id && n.ImageId != null).CountAsync()));

                // With the queue stopped, nothing from the services, notes or picture is waiting
                // to be sent.
                Assert.Empty(Queued().Select(q => q.CloudCall));
            }
        }

        [Fact]
        public void SubmitSendsTheBidThroughTheQueueDropsTheDraftAndGoesBack()
        {
            using (var open = new OpenBid())
            {
                var bid = open.Bid;
                open.PickOakridge();
                open.AddService("Lawn Mowing");
                open.AddNote("Gate code 99");
                var draft = bid.Job.Id;
                // A successful submit shows the alert, and after Ok the app returns to the screen
                // with Bid It.
                open.Steps("tap Submit Bid", "The bid was successfully added", "answer Ok", "[Bid It]");
                // After submitting, the view model holds a different job id. The current-bid
                // setting is cleared and no JobBid row is left.
                Assert.NotEqual(draft, bid.Job.Id);
                Assert.Null(Settings.CurrentJobBid);
                Assert.Equal(0, Db(db => db.Table<JobBid>().CountAsync()));

                var sent = InCloud(open.Phone.Phone.BaseUrl, "/api/bids/" + bid.Job.Id);
                Assert.Equal("C-101", (string)sent["client"]?["id"]);
                Assert.Contains("Mow, edge and blow clippings", sent["tasks"]?.ToString() ?? "");
                Assert.Contains("Gate code 99", sent["notes"]?.ToString() ?? "");
                Assert.Contains("Lawn Mowing", sent["services"]?.ToString() ?? "");
            }
        }

        [Fact]
        public void SubmitWithoutAClientOrWithoutServicesOnlyAlerts()
        {
            using (var open = new OpenBid())
            {
                IoC.Resolve<Queue>().Stop();
                // With no client, submitting only shows the client alert. After Oakridge is
                // picked, the empty service list gives the second alert.
                open.Steps("tap Submit Bid", "Please select or add a client in order to submit this bid.", "answer Ok");
                open.PickOakridge();
                open.Steps("tap Submit Bid", "No Services added for bid", "answer Ok");

                Assert.Contains("Add new client here", open.Screen);
                Assert.Equal(Settings.CurrentJobBid, open.Bid.Job.Id);
                Assert.Equal(1, Db(db => db.Table<JobBid>().Where(b => b.Id == open.Bid.Job.Id).CountAsync()));
                // Neither refused submit leaves the bid: it stays the current draft in Settings
                // and in JobBid, and no AddJobBidAsync call is queued.
                Assert.DoesNotContain(Queued(), q => q.CloudCall == CloudCallEnum.AddJobBidAsync);
            }
        }

        [Fact]
        public void CancelRemovesTheBidsServicesAndTasksAndGoesBack()
        {
            using (var open = new OpenBid())
            {
                open.PickOakridge();
                open.AddService("Lawn Mowing");
                var id = open.Bid.Job.Id;
                // Adding one service stored one JobService row for this job.
                Assert.Equal(1, Db(db => db.Table<Models.Old.JobService>().Where(s => s.JobId == id).CountAsync()));
                open.Steps("tap Cancel", "[Bid It]");
                // Cancel removes the rows after the page has gone back, so both counts are polled
                // until they reach zero.
                Assert.True(Eventually(async () => await DatabaseConnection.Instance.Table<JobTask>().Where(t => t.JobId == id).CountAsync() == 0
                    && await DatabaseConnection.Instance.Table<Models.Old.JobService>().Where(s => s.JobId == id).CountAsync() == 0));
            }
        }
    }
}
