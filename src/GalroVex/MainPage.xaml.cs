/*
 * Runs the app's master-detail shell. It opens with a placeholder menu and a splash detail. After
 * InitAsync opens the database, Navigate builds fresh home and menu pages from the injected
 * factories. Navigate then either shows a modal login or, for a kept session, passes the stored
 * credentials to the cloud handler and syncs company data. Messaging subscriptions link the shell
 * to the view models: logout messages rerun Navigate, login completion may show organizations, and
 * a company change closes the menu. Core.Settings (SessionID, CurrentCompany, UserID) is the state
 * shared across these paths.
 */
using System;
using Xamarin.Forms;
using GalroVex.Services.Interfaces;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace GalroVex
{
    public class MainPage
        : MasterDetailPage
    {
        #region Constructor

        public MainPage(
            ICompanyService companyService,
            HomePage.Factory homePageFactory,
            LoginPage.Factory loginPageFactory,
            MenuPage.Factory menuPageFactory,
            OrganizationsPage.Factory organizationsPageFactory)
        {
            CompanyService = companyService;
            HomePageFactory = homePageFactory;
            LoginPageFactory = loginPageFactory;
            MenuPageFactory = menuPageFactory;
            OrganizationsPageFactory = organizationsPageFactory;

            // MenuViewModel.PerformLogout has already cleared SessionID before sending this
            // message, so Navigate ends at the login page.
            MessagingCenter.Subscribe<ViewModels.MenuViewModel>(this, "LogoutSucceeded", async (vm) => await Navigate());
            // The organizations screen is modal, so it is popped before Navigate rebuilds the
            // pages and pushes the login modal.
            MessagingCenter.Subscribe<ViewModels.OrganizationsViewModel>(this, "LogoutSucceeded", async (vm) =>
                {
                    Core.Settings.SessionID = string.Empty;
                    await Navigation.PopModalAsync();
                    await Navigate();
                });
            // A user who works for no company is shown the organizations screen once signed in.
            MessagingCenter.Subscribe<ViewModels.LoginViewModel>(this, "LoginComplete", async (vm) =>
                {
                    if (Core.Settings.CurrentCompany == 0)
                        await Navigation.PushModalAsync(OrganizationsPageFactory());
                });
            // A company change only closes the menu drawer; the pages are not rebuilt.
            MessagingCenter.Subscribe<ViewModels.MenuViewModel, Models.Old.Company>(this, "CompanyChanged", (vm, company) =>
                {
                    this.IsPresented = false;
                });

            // While the splash shows, the drawer stays closed and swiping is off. MasterDetailPage
            // needs a Master page with a Title, which is why a titled placeholder stands in until
            // Navigate sets the real menu.
            this.IsPresented = false;
            this.IsGestureEnabled = false;
            this.Master = new ContentPage() { Title = "Placeholder", Icon = "icon_menu.png" };
            this.Detail = new SplashPage();
        }

        #endregion

        #region Properties

        private ICompanyService CompanyService { get; set; }

        private HomePage.Factory HomePageFactory { get; set; }
        private LoginPage.Factory LoginPageFactory { get; set; }
        private OrganizationsPage.Factory OrganizationsPageFactory { get; set; }
        private MenuPage.Factory MenuPageFactory { get; set; }

        #endregion

        #region Async Init

        /// <summary>
        /// The database is initialised before the first Navigate. Being async void, callers cannot
        /// await its completion.
        /// </summary>
        public async void InitAsync(Func<SQLite.Net.SQLiteConnectionWithLock> connectionFactory)
        {
            await Database.DatabaseConnection.Init(connectionFactory);
			await Navigate();
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Each call replaces both Detail and Master with new pages, so nothing from a previous
        /// session's pages survives. The menu's InitAsync is awaited before gestures are enabled,
        /// so admin visibility already reflects the current session.
        /// </summary>
        public async Task Navigate()
        {
            var home = this.HomePageFactory();
            this.Detail = CreateNavPage(home);

            var menu = this.MenuPageFactory();
            this.Master = menu;
            await menu.ViewModel.InitAsync();

            this.IsPresented = false;
            this.IsGestureEnabled = true;

            if (string.IsNullOrEmpty(Core.Settings.SessionID))
            {
                await Navigation.PushModalAsync(LoginPageFactory());
            }
            else
            {
                home.ViewModel.IsLoggedIn = true;
                // A kept session of a user who works for no company shows the organizations screen, as signing in does.
                if (Core.Settings.CurrentCompany == 0)
                    await Navigation.PushModalAsync(OrganizationsPageFactory());

                //perform syncing for current company.                     
                try
                {
                    // These static handler values are set before the sync calls so that their
                    // requests carry the current session, company and authorization.
                    Cloud.AuthorizationHttpClientHandler.SessionToken = Core.Settings.SessionID;
                    Cloud.AuthorizationHttpClientHandler.CompanyID = Core.Settings.CurrentCompany;
                    Cloud.AuthorizationHttpClientHandler.Authorization = Core.Settings.Authorization;

                    await CloudServices.SyncService.SyncCompanyServices(Core.Settings.CurrentCompany);
                    await CloudServices.SyncService.SyncIncompleteJobs(Core.Settings.CurrentCompany, Core.Settings.UserID, false);
                    await CloudServices.SyncService.SyncUserPermissions(Core.Settings.UserID);
                }
                catch (Exception)
                {
                }
            }
        }

        private NavigationPage CreateNavPage(Page page)
        {
            NavigationPage navPage = new NavigationPage(page);

            navPage.BarBackgroundColor = AppConstants.MainColor;
            navPage.BarTextColor = AppConstants.HighlightColor;
            navPage.Popped += WatchForNoSwipePages;
            navPage.Pushed += WatchForNoSwipePages;
            return navPage;
        }

        /// <summary>
        /// Runs after every push or pop on the detail stack. Swiping open the menu is disabled
        /// while SignItPage is on top and restored for any other page.
        /// </summary>
        private void WatchForNoSwipePages(object sender, NavigationEventArgs e)
        {
            var navPage = sender as NavigationPage;

            if (navPage.CurrentPage is SignItPage)
            {
                this.IsGestureEnabled = false;
            }
            else
            {
                this.IsGestureEnabled = true;
            }
        }

        #endregion
    }
}
