/*
 * Boots the app with no window and signs a worker in, following the app from the splash page to
 * the login page and then to the home page. The upload queue is registered the way the platform
 * does it. MainThread.Attach takes over the current synchronization context, so UI work the app
 * posts only runs while PumpUntil pumps. The finally block puts the previous context back so later
 * tests are not left on the pump. Settings are shared by the app and the assertions, so the
 * session the app stores is read back from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using GalroVex.Core;
using GalroVex.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GalroVex.Tests
{
    public class AppTests
    {

        /// <summary>
        /// What MainActivity registers: the upload queue rebuilt from the settings.
        /// </summary>
        static void PlatformRegistrations(ContainerBuilder builder)
        {
            // The queue is rebuilt from the JSON in Settings.Queue with TypeNameHandling.Auto, so
            // each item comes back as its concrete type. SingleInstance gives every resolver the
            // same queue.
            builder.Register(c => new SharedConcurrentQueue<QueueItem>(JsonConvert.DeserializeObject<List<QueueItem>>(Settings.Queue, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto })))
                .As<IConcurrentQueue<QueueItem>>().SingleInstance();
        }

        [Fact]
        public void TheAppStartsOnTheSignInScreenAndSignsTheWorkerIn()
        {
            TestApp.InitAsync().GetAwaiter().GetResult();
            // This is captured before MainThread.Attach replaces it, so the finally block can
            // restore it.
            var context = SynchronizationContext.Current;
            MainThread.Attach();
            try
            {
                // An empty session makes the worker signed out, so the app must move on from the
                // splash page to the login page.
                Settings.SessionID = string.Empty;
                var app = new App(() => TestDatabase.Connection, PlatformRegistrations, 1080, 1920, 3);
                var host = new HeadlessHost();
                host.Load(app);
                Assert.IsType<SplashPage>(host.CurrentPage);
                // Until the shell's Detail is a navigation page, a view model gets no navigation.
                Assert.Null(IoC.Resolve<MenuViewModel>().Navigation);

                Assert.True(MainThread.PumpUntil(() => host.CurrentPage is LoginPage, TestApp.Patience));
                var login = (LoginViewModel)host.CurrentPage.BindingContext;
                login.Email = TestCloud.WorkerEmail;
                login.Password = TestCloud.WorkerPassword;
                login.LoginCommand.Execute(null);

                // The wait passes only once the home page's view model reports a login. A page
                // change without a completed sign-in would time out here.
                Assert.True(MainThread.PumpUntil(() => host.CurrentPage is HomePage home && home.ViewModel.IsLoggedIn, TestApp.Patience));
                Assert.Equal(TestCloud.WorkerId, Settings.UserID);
                Assert.False(string.IsNullOrEmpty(Settings.SessionID));
                host.Sleep();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
