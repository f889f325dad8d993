using System;
using System.IO;
using System.Reflection;
using System.Threading;
using GalroVex.Core;
using GalroVex.Host;
using Xamarin.Forms;

namespace GalroVex.Tests
{
    /// <summary>
    /// The app on the host stand-in's phone, started as Android starts MainActivity, in a new
    /// empty home folder, against a stand-in cloud of its own.
    /// </summary>
    public sealed class TestPhone : IDisposable
    {
        readonly SynchronizationContext context = SynchronizationContext.Current;

        /// <summary>
        /// A new install, or the app started again in the home folder of an earlier one (and so
        /// on its cloud's data).
        /// </summary>
        public TestPhone(string home = null, Action<string> prepare = null)
        {
            // A new phone is a new process: nothing an earlier app subscribed to hears it.
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Home = home ?? Path.Combine(Path.GetTempPath(), "galrovex-phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Settings.Reload();
            prepare?.Invoke(Home);
            var places = HostSettings.Load(Path.Combine(AppContext.BaseDirectory, "hostsettings.json")).Places;
            Phone = new Phone(new HostSettings { BaseURL = string.Empty, SingleSignOnURL = "http://127.0.0.1:5081/", Places = places });
            Phone.Start();
        }

        public string Home { get; private set; }
        public Phone Phone { get; private set; }

        public string Screen
        {
            get { return Phone.Screen(); }
        }

        /// <summary>
        /// Runs host commands (one a line) and answers the screen after them.
        /// </summary>
        public string Do(params string[] lines)
        {
            foreach (var line in lines)
            {
                Phone.Run(line);
                Phone.Settle();
            }
            return Phone.Screen();
        }

        /// <summary>
        /// Runs a host command that changes the page, waits for the new page's text and answers
        /// the screen.
        /// </summary>
        public string Go(string line, string shows)
        {
            Phone.Run(line);
            Phone.WaitFor(shows);
            Phone.Settle();
            return Phone.Screen();
        }

        /// <summary>
        /// Waits for a condition that the app's background work makes true, pumping meanwhile.
        /// </summary>
        public bool Eventually(Func<bool> condition)
        {
            return Xamarin.Forms.Platform.Android.MainThread.PumpUntil(condition, TestApp.Patience);
        }

        /// <summary>
        /// A database query, run off the main thread while it is pumped.
        /// </summary>
        public T Query<T>(Func<System.Threading.Tasks.Task<T>> query)
        {
            var task = System.Threading.Tasks.Task.Run(query);
            Eventually(() => task.IsCompleted);
            return task.Result;
        }

        public void SignIn(string email = TestCloud.WorkerEmail, string password = TestCloud.WorkerPassword)
        {
            Phone.WaitFor("=== Sign In ===");
            Do("type 1 " + email, "type 2 " + password, "tap Login");
            Phone.WaitFor("[Bid It]");
            // The sign-in's sync: services, jobs, then permissions.
            Eventually(() => Settings.SuccessfulSync != null && Query(() => GalroVex.Database.DatabaseConnection.Instance.Table<GalroVex.Models.Old.UserPermission>().CountAsync()) > 0
                && Query(() => GalroVex.Database.DatabaseConnection.Instance.Table<GalroVex.Models.Old.CompanyService>().CountAsync()) > 0);
            Phone.Settle();
        }

        /// <summary>
        /// Closes the app as Android does when it leaves the screen: its pages disappear (which
        /// stops their timers) and it goes to sleep (which stops the upload queue).
        /// </summary>
        public void Dispose()
        {
            foreach (var page in Phone.Host.VisibleChain())
                page.SendDisappearing();
            Phone.Host.Sleep();
            Phone.Dispose();
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
