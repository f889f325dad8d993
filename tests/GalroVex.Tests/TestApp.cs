using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using GalroVex.Database;
using GalroVex.Cloud;
using GalroVex.Cloud.Request;
using GalroVex.CloudDbMap;
using GalroVex.Core;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Platform.Services.Geolocation;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace GalroVex.Tests
{
    /// <summary>
    /// The app's core as the phone starts it: an empty home folder, the Forms platform, the
    /// container with the platform's upload queue, the database, settings on the stand-in cloud,
    /// and the worker signed in.
    /// </summary>
    public static class TestApp
    {
        static Task _init;
        static readonly object Gate = new object();

        public static readonly string Home = Path.Combine(Path.GetTempPath(), "galrovex-home-" + Guid.NewGuid().ToString("N"));

        static IContainer container;

        /// <summary>
        /// Starts the core once, then puts it back as it was where a test (such as one on the
        /// phone) changed it.
        /// </summary>
        public static async Task InitAsync()
        {
            Task init;
            lock (Gate)
                init = _init ?? (_init = Init());
            await init;
            Environment.SetEnvironmentVariable("HOME", Home);
            Settings.Reload();
            AuthorizationHttpClientHandler.SessionToken = Settings.SessionID;
            AuthorizationHttpClientHandler.Authorization = Settings.Authorization;
            AuthorizationHttpClientHandler.CompanyID = Settings.CurrentCompany;
            if (IoC.Container != container)
            {
                StartContainer();
                await DatabaseConnection.Init(() => TestDatabase.Connection);
                await SignInAsync();
            }
        }

        static void StartContainer()
        {
            IoC.Start(null, builder => builder.Register(c => new SharedConcurrentQueue<QueueItem>(
                    JsonConvert.DeserializeObject<List<QueueItem>>(Settings.Queue, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto })))
                .As<IConcurrentQueue<QueueItem>>().SingleInstance());
            container = IoC.Container;
            Queue.Persist = x => Settings.Queue = x;
        }

        static async Task Init()
        {
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Home);
            Settings.Reload();
            Forms.Init();
            Settings.BaseURL = await TestCloud.StartAsync();
            DependencyService.Register<Geolocator>();
            StartContainer();
            await TestDatabase.InitAsync();
            await SignInAsync();
        }

        static async Task SignInAsync()
        {
            var login = await IoC.Resolve<IGalroVexCloud>().Login(new LoginRequest { Email = TestCloud.WorkerEmail, Password = TestCloud.WorkerPassword });
            Settings.SessionID = login.SessionID;
            Settings.Authorization = login.Authorization;
            Settings.UserID = login.ID;
            Settings.CurrentCompany = login.EmployerDetails[0].Company.ID;
            AuthorizationHttpClientHandler.SessionToken = Settings.SessionID;
            AuthorizationHttpClientHandler.Authorization = Settings.Authorization;
            AuthorizationHttpClientHandler.CompanyID = Settings.CurrentCompany;
            await SaveFromCloud.Login(login);
        }

        public static Queue Queue
        {
            get { return IoC.Resolve<Queue>(); }
        }

        /// <summary>
        /// How long a test waits for background work: long enough for a busy machine, and a wait
        /// ends as soon as what it waits for holds.
        /// </summary>
        public static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Waits for a condition that background work makes true.
        /// </summary>
        public static async Task<bool> EventuallyAsync(Func<Task<bool>> condition)
        {
            for (var end = DateTime.UtcNow + Patience; DateTime.UtcNow < end; await Task.Delay(50))
            {
                if (await condition())
                    return true;
            }
            return await condition();
        }

        public static Task<bool> EventuallyAsync(Func<bool> condition)
        {
            return EventuallyAsync(() => Task.FromResult(condition()));
        }
    }
}
