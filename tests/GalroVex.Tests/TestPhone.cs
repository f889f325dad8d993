using System;
using System.IO;
using System.Threading;
using GalroVex.Core;
using GalroVex.Host;

namespace GalroVex.Tests
{
    /// <summary>
    /// The app on the host stand-in's phone, started as Android starts MainActivity, in a new
    /// empty home folder, against the test run's stand-in cloud.
    /// </summary>
    public sealed class TestPhone : IDisposable
    {
        readonly SynchronizationContext context = SynchronizationContext.Current;

        public TestPhone(Action<string> prepare = null)
        {
            TestCloud.StartAsync().GetAwaiter().GetResult();
            Home = Path.Combine(Path.GetTempPath(), "galrovex-phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Settings.Reload();
            prepare?.Invoke(Home);
            Phone = new Phone(new HostSettings { BaseURL = TestCloud.StartAsync().Result, SingleSignOnURL = "http://127.0.0.1:5081/" });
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
                Phone.Run(line);
            Phone.Settle();
            return Phone.Screen();
        }

        public void SignIn(string email = TestCloud.WorkerEmail, string password = TestCloud.WorkerPassword)
        {
            Do("type 1 " + email, "type 2 " + password, "tap Login");
            Phone.WaitFor("[Bid It]");
            Phone.Settle();
        }

        public void Dispose()
        {
            Phone.Dispose();
            SynchronizationContext.SetSynchronizationContext(context);
        }
    }
}
