/*
 * Backs the side menu: it decides whether the admin entry is shown and handles logout. Logout
 * refuses, sending "LogoutWithJobInProgress" with a warning text, while a job is current or any
 * user is clocked in. Otherwise PerformLogout clears the current job, syncs, empties SessionID and
 * sends "LogoutSucceeded", which MainPage answers by navigating back to login. PerformLogout is
 * public and skips those checks.
 */
using System;
using Xamarin.Forms;
using GalroVex.Models.Old;
using GalroVex.Services.Interfaces;
using System.Threading.Tasks;

namespace GalroVex.ViewModels
{
    public class MenuViewModel : Mvvm.ViewModel
    {
        public MenuViewModel(INavigation nav, ICompanyService companyService, ITimePunchService timePunchService, IJobService jobService)
            : base(nav)
        {
            this.CompanyService = companyService;
            this.TimePunchService = timePunchService;
            this.JobService = jobService;
        }

        private ICompanyService CompanyService { get; set; }
		private ITimePunchService TimePunchService { get; set; }
        private IJobService JobService { get; set; }


        #region Init Method

        /// <summary>
        /// With a session, visibility comes from the user's AccessBackend permission, and a null
        /// permission result hides the entry. Without a session it is hidden.
        /// </summary>
        public async Task InitAsync()
        {
            if (!string.IsNullOrEmpty(Core.Settings.SessionID))
            {
                UserPermission perms = await CompanyService.GetUserPermissionsAsync();
                this.AdminVisible = perms != null && Models.Old.PermissionTypes.IsExecutable(perms.AccessBackend);
            }
            else
            {
                this.AdminVisible = false;
            }
        }

        #endregion

        #region Logout

        private Xamarin.Forms.Command logoutCommand;
        public Xamarin.Forms.Command LogoutCommand
        {
            get
            {
                // Created once on first read and reused afterwards.
                return logoutCommand ?? (logoutCommand = new Xamarin.Forms.Command(Logout));
            }
            set
            {
                // Change notification is raised only when a different command instance is
                // assigned.
                if (logoutCommand == value)
                    return;

                logoutCommand = value;
                OnPropertyChanged();
            }
        }

        public async void Logout()
        {
            // The job check comes first, so when both conditions hold the job warning, which
            // mentions both, is the one sent.
            var job = await this.JobService.GetCurrentJob();
            if(job != null)
            {
                MessagingCenter.Send<MenuViewModel, string>(this, "LogoutWithJobInProgress", "You are attempting to logout with a job in progress and the time card running. This will pause the job and stop the time card.");
                return;
            }

			var users = await this.TimePunchService.GetClockedInUsers();
			if (users.Count > 0)
			{
				MessagingCenter.Send<MenuViewModel, string>(this, "LogoutWithJobInProgress", "You are attempting to logout with the time card running. This will stop the time card.");
				return;
			}

			await this.PerformLogout();
        }

        public async Task PerformLogout()
        {
            Core.Services.Job.Instance.ClearCurrentJob();
            // SessionID is cleared only after the sync finishes, so the sync still runs with the
            // session set.
            await Database.SyncWorker.Instance.Sync();

            Core.Settings.SessionID = string.Empty;
            MessagingCenter.Send<MenuViewModel>(this, "LogoutSucceeded");
        }
        #endregion

        #region Admin

        private Xamarin.Forms.Command adminCommand;

        public Xamarin.Forms.Command AdminCommand
        {
            get
            {
                return adminCommand ?? (adminCommand = new Xamarin.Forms.Command(Admin));
            }
            set
            {
                if(adminCommand == value)
                    return;

                adminCommand = value;
                OnPropertyChanged(); 
            }
        }

        public void Admin()
        {
            if (AdminVisible)
            {
                // The setting is joined directly with "sso.php", so any separator must already be
                // in it. With SessionID "abc" and company 7, the query is "sso.php?s=abc&c=7".
                string admin = string.Format("{0}sso.php?s={1}&c={2}", Core.Settings.SingleSignOnURL, Core.Settings.SessionID, Core.Settings.CurrentCompany);
                Device.OpenUri(new System.Uri(admin));
            }
        }

        private bool _adminVisible = false;
        public bool AdminVisible
        {
            get
            {
                // The stored flag counts only on Android, so elsewhere the entry is hidden and
                // Admin does nothing.
                return _adminVisible
                    && Device.OS == TargetPlatform.Android;
            }
            set
            {
                _adminVisible = value;
                OnPropertyChanged();
            }
        }

        #endregion
    }
}
