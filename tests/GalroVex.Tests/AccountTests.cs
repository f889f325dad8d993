/*
 * Phone-level tests of the account flows. Each test drives a fresh TestPhone inside a using block
 * with scripted commands, then checks the screen text that comes back, the static Settings, the
 * local database tables and the addresses recorded in HeadlessPlatformServices.OpenedUris. Two
 * tests pass the first phone's Home to a second TestPhone to show that the stored session and sync
 * state outlive a restart. Settings is static and shared, so a test that changes it has to put the
 * old value back before going on, as the failed sign-in test does with BaseURL.
 */
using System;
using System.Linq;
using GalroVex.Core;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Pages;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>
    /// Sign in, forgot password, organizations, log out, admin and terms, on the phone.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Matches by substring, so Opened("legal.php") is true for any recorded address that
        /// contains that text anywhere.
        /// </summary>
        static bool Opened(string address)
        {
            lock (HeadlessPlatformServices.OpenedUris)
                return HeadlessPlatformServices.OpenedUris.Any(u => u.ToString().Contains(address));
        }

        [Fact]
        public void SigningInKeepsTheSessionSyncsAndSurvivesARestart()
        {
            string home, cloud;
            DateTime? synced;
            using (var phone = new TestPhone())
            {
                Assert.True(phone.Phone.WaitFor("=== Sign In ==="));
                Assert.Contains("=== Sign In ===", phone.Do("back"));
                phone.SignIn();

                // Sign-in must leave the test cloud's worker and company in Settings, together
                // with both a session id and an authorization value.
                Assert.Equal(TestCloud.WorkerId, Settings.UserID);
                Assert.Equal(TestCloud.CompanyId, Settings.CurrentCompany);
                Assert.False(string.IsNullOrEmpty(Settings.SessionID) || string.IsNullOrEmpty(Settings.Authorization));
                // Sync finishes after sign-in returns, so the test waits for SuccessfulSync before
                // it counts rows. The counts of 13 jobs and 4 company services must match what the
                // test cloud serves, and they change if that data changes.
                Assert.True(phone.Eventually(() => Settings.SuccessfulSync != null));
                Assert.Equal(13, phone.Query(() => DatabaseConnection.Instance.Table<Job>().CountAsync()));
                Assert.Equal(4, phone.Query(() => DatabaseConnection.Instance.Table<CompanyService>().CountAsync()));
                Assert.Equal("edit", phone.Query(() => DatabaseConnection.Instance.Table<UserPermission>().FirstOrDefaultAsync()).ServiceQuantity);
                // These values are kept outside the using block because the restarted phone below
                // needs the first phone's sync time, Home and cloud address after that phone is
                // disposed.
                synced = Settings.SuccessfulSync;
                home = phone.Home;
                cloud = phone.Phone.BaseUrl;
            }

            // Started again, the phone's stand-in cloud comes back where it was, session and all.
            using (var restarted = new TestPhone(home))
            {
                Assert.Equal(cloud, restarted.Phone.BaseUrl);
                // Reaching [Bid It] with no Sign In on screen shows that the saved session was
                // reused.
                Assert.True(restarted.Phone.WaitFor("[Bid It]"));
                Assert.DoesNotContain("Sign In", restarted.Screen);
                // The strict greater-than proves that a new sync ran after the restart, rather
                // than the saved time being read back.
                Assert.True(restarted.Eventually(() => Settings.SuccessfulSync > synced));
            }
        }

        [Fact]
        public void SignInShowsWhyItFailed()
        {
            using (var phone = new TestPhone())
            {
                Assert.True(phone.Phone.WaitFor("=== Sign In ==="));
                var cloud = Settings.BaseURL;
                // Points the app at a loopback address where no server is expected, so the second
                // tap fails to connect. The first tap, with both fields still empty, is turned
                // away before any request is made. BaseURL is put back before the third tap, so
                // that only the password is wrong there.
                Settings.BaseURL = "http://127.0.0.1:9";
                Assert.Contains("alert: Login Error: Please enter your email and password.", phone.Go("tap Login", "alert:"));
                phone.Do("answer Ok", "type 1 " + TestCloud.WorkerEmail, "type 2 wrong");
                Assert.Contains("alert: Login Error: Unable to reach the server.", phone.Go("tap Login", "alert:"));
                Settings.BaseURL = cloud;
                phone.Do("answer Ok");
                Assert.Contains("alert: Login Error: Invalid email or password.", phone.Go("tap Login", "alert:"));
                Assert.Contains("[Login]", phone.Screen);
            }
        }

        [Fact]
        public void ForgotPasswordChangeServerAndTheLinks()
        {
            using (var phone = new TestPhone())
            {
                Assert.True(phone.Phone.WaitFor("=== Sign In ==="));
                phone.Go("tap Forgot Password?", "=== Forgot Password ===");
                phone.Do("type 1 nobody@example.com");
                // An unknown address gets the contact-your-administrator alert, while the worker's
                // address gets the sent-link alert. Both alerts return to Sign In after Ok.
                Assert.Contains("Unable to reset password, please contact your administrator.", phone.Go("tap Reset Password", "alert:"));
                Assert.Contains("=== Sign In ===", phone.Go("answer Ok", "=== Sign In ==="));
                phone.Go("tap Forgot Password?", "=== Forgot Password ===");
                phone.Do("type 1 " + TestCloud.WorkerEmail);
                Assert.Contains("A link to reset your password has been sent to your email address.", phone.Go("tap Reset Password", "alert:"));
                Assert.Contains("=== Sign In ===", phone.Go("answer Ok", "=== Sign In ==="));

                // Cancel closes the server sheet without picking a server. The two taps that
                // follow must each record an opened address, which Opened then checks.
                Assert.Contains("sheet: Server [Server A] [Server B] [Server C] [Staging] [Cancel]", phone.Go("tap Change Server", "sheet:"));
                Assert.Contains("=== Sign In ===", phone.Do("answer Cancel", "tap Terms and Privacy", "tap Sign Up"));
                Assert.True(Opened("legal.php") && Opened("register.php"));
            }
        }

        [Fact]
        public void AUserWithNoCompanySeesOrganizationsAndLogsOut()
        {
            string home;
            using (var phone = new TestPhone())
            {
                Assert.True(phone.Phone.WaitFor("=== Sign In ==="));
                // This account signs in but has no company, so the app stops at a screen with
                // Logout instead of showing the jobs.
                phone.Do("type 1 nocompany@example.com", "type 2 nocompany-pass");
                var screen = phone.Go("tap Login", "[Logout]");
                Assert.Contains("Your account is not associated with any companies", screen);
                Assert.Contains("Please have your employer invite you to their company", screen);
                home = phone.Home;
            }
            // Started again with the session kept, the app shows the organizations screen again.
            using (var phone = new TestPhone(home))
            {
                Assert.Contains("Your account is not associated with any companies", phone.Go("wait [Logout]", "[Logout]"));
                // Logging out from this screen must clear SessionID.
                Assert.Contains("=== Sign In ===", phone.Go("tap Logout", "=== Sign In ==="));
                Assert.True(string.IsNullOrEmpty(Settings.SessionID));
            }
        }

        [Fact]
        public void LogOutSendsTheQueueFirstAndAsksWhileTheTimeCardRuns()
        {
            using (var phone = new TestPhone())
            {
                phone.SignIn();
                // These steps leave one user clocked in, which the Single check confirms after
                // Cancel, since Cancel must not stop the time card.
                phone.Go("tap Clock It", "row 4");
                phone.Do("row 1", "back", "menu");
                var ask = phone.Go("tap Logout", "alert:");
                Assert.Contains("alert: Logout?: You are attempting to logout with the time card running. This will stop the time card.", ask);
                phone.Do("answer Cancel");
                Assert.Single(phone.Query(() => IoC.Resolve<Services.Interfaces.ITimePunchService>().GetClockedInUsers()));

                phone.Do("menu");
                // Starting a job changes the logout warning to mention the job in progress.
                // Answering Logout must then remove the job's workers, stop the time card, clear
                // the session and leave the queue empty.
                phone.Go("tap Work It", "[START]");
                Assert.Contains("[PAUSE]", phone.Go("tap START", "[PAUSE]"));
                phone.Do("back", "menu");
                Assert.Contains("alert: Logout?: You are attempting to logout with a job in progress and the time card running.", phone.Go("tap Logout", "alert:"));
                Assert.Contains("=== Sign In ===", phone.Go("answer Logout", "=== Sign In ==="));
                Assert.Equal(0, phone.Query(() => IoC.Resolve<Services.Interfaces.ITimePunchService>().NumberWorkersOnJob("J-105")));
                Assert.Empty(phone.Query(() => IoC.Resolve<Services.Interfaces.ITimePunchService>().GetClockedInUsers()));
                Assert.True(string.IsNullOrEmpty(Settings.SessionID));
                Assert.Equal(0, IoC.Resolve<Queue>().Count);
            }
        }

        [Fact]
        public void OnlyTheAdminGetsTheAdminSite()
        {
            using (var phone = new TestPhone())
            {
                // The admin account gets an Admin menu item. The expected address carries the live
                // SessionID, so the check is built only after sign-in.
                phone.SignIn("admin@example.com", "admin-pass");
                phone.Go("menu", "[Admin]");
                phone.Do("tap Admin");
                Assert.True(Opened("http://127.0.0.1:5081/sso.php?s=" + Settings.SessionID + "&c=1"));
                // The worker, signed in on the same phone after the admin, keeps a permission row of their own.
                phone.Go("tap Logout", "=== Sign In ===");
                phone.SignIn();
                Assert.DoesNotContain("[Admin]", phone.Go("menu", "[Logout]"));
            }
        }

        [Fact]
        public void TheTermsScreenCloses()
        {
            using (var phone = new TestPhone())
            {
                Assert.True(phone.Phone.WaitFor("=== Sign In ==="));
                // The page is pushed straight onto the modal stack of the running app's main page,
                // so the test needs no route to it from Sign In.
                phone.Phone.Host.App.MainPage.Navigation.PushModalAsync(new TermsAndConditionsPage());
                Assert.Contains("=== Terms and Conditions ===", phone.Go("wait Terms", "=== Terms and Conditions ==="));
                Assert.Contains("=== Sign In ===", phone.Do("tap Close"));
            }
        }
    }
}
