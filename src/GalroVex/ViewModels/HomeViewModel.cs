/*
 * Drives the home screen's five commands, each created on first read and each run by an async void
 * handler. Schedule It, Work It and Bid It build a view model through an injected factory,
 * initialize it and push its page, while Clock It pushes its page without initializing. Work It
 * and Capture It check their preconditions in order and report a failure only as a MessagingCenter
 * message, which the page must subscribe to. Work It and Bid It refresh Settings.UserPermissions
 * before opening the job. Capture It reuses Work It's view model without showing its page.
 */
using System.Windows.Input;
using Acr.XamForms.Mobile.Media;
using GalroVex.Core;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Mvvm;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;

namespace GalroVex.ViewModels
{
    /// <summary>
    /// The home screen: the way to Schedule It, Clock It, Work It, Capture It and Bid It.
    /// </summary>
    public class HomeViewModel : ViewModel
    {
        public delegate HomeViewModel Factory(INavigation nav);

        public HomeViewModel(INavigation nav, ICompanyService companyService, IJobService jobService, ITimePunchService timePunchService, IMediaPicker mediaPicker,
            ScheduleItViewModel.Factory scheduleItViewModelFactory, ClockItViewModel.Factory clockItViewModelFactory, WorkItViewModel.Factory workItViewModelFactory)
            : base(nav)
        {
            CompanyService = companyService;
            JobService = jobService;
            TimePunchService = timePunchService;
            MediaPicker = mediaPicker;
            ScheduleItViewModelFactory = scheduleItViewModelFactory;
            ClockItViewModelFactory = clockItViewModelFactory;
            WorkItViewModelFactory = workItViewModelFactory;
        }

        ICompanyService CompanyService { get; set; }
        IJobService JobService { get; set; }
        ITimePunchService TimePunchService { get; set; }
        IMediaPicker MediaPicker { get; set; }
        ScheduleItViewModel.Factory ScheduleItViewModelFactory { get; set; }
        ClockItViewModel.Factory ClockItViewModelFactory { get; set; }
        WorkItViewModel.Factory WorkItViewModelFactory { get; set; }
        // MessagingCenter holds its subscribers weakly, so Capture It's view model is kept here
        // for as long as its upload's reply may come.
        WorkItViewModel CaptureItViewModel { get; set; }

        bool isLoggedIn;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return isLoggedIn; }
            set
            {
                isLoggedIn = value;
                OnPropertyChanged();
            }
        }

        #region Commands

        ICommand scheduleItCommand;
        public ICommand ScheduleItCommand
        {
            // Created on first read and then cached, so bindings keep getting the same Command
            // instance.
            get { return scheduleItCommand ?? (scheduleItCommand = new Command(ScheduleIt)); }
        }

        async void ScheduleIt()
        {
            var vm = ScheduleItViewModelFactory(Navigation);
            await vm.InitAsync();
            await Navigation.PushAsync(new ScheduleItPage(vm));
        }

        ICommand clockItCommand;
        public ICommand ClockItCommand
        {
            get { return clockItCommand ?? (clockItCommand = new Command(ClockIt)); }
        }

        async void ClockIt()
        {
            // Clock It's view model reaches its page with no InitAsync call here.
            await Navigation.PushAsync(new ClockItPage(ClockItViewModelFactory(Navigation)));
        }

        ICommand workItCommand;
        public ICommand WorkItCommand
        {
            get { return workItCommand ?? (workItCommand = new Command(WorkIt)); }
        }

        /// <summary>
        /// Opens the current job, or else the next one, once someone is clocked in.
        /// </summary>
        async void WorkIt()
        {
            // Checks run in order: with no job, "NoJobsFound" is sent even if nobody is clocked
            // in.
            var job = await JobService.GetCurrentOrNextJob();
            if (job == null)
            {
                MessagingCenter.Send(this, "NoJobsFound");
                return;
            }
            if ((await TimePunchService.GetClockedInUsers()).Count == 0)
            {
                MessagingCenter.Send(this, "NotClockedIn");
                return;
            }

            // Permissions are refreshed from the company service before the job opens.
            Settings.UserPermissions = await CompanyService.GetUserPermissionsAsync();
            // The job is reloaded by its Id, so the view model gets the record GetById returns
            // rather than the one found above.
            var vm = WorkItViewModelFactory(Navigation, await JobService.GetById(job.Id));
            await vm.InitAsync();
            await Navigation.PushAsync(new WorkItPage(vm));
        }

        ICommand captureItCommand;
        public ICommand CaptureItCommand
        {
            get { return captureItCommand ?? (captureItCommand = new Command(CaptureIt)); }
        }

        /// <summary>
        /// The camera's photo becomes a note with an image on the job in progress, as Work It's
        /// Capture It does.
        /// </summary>
        async void CaptureIt()
        {
            // Only a job in progress counts here, unlike Work It, which also accepts the next job.
            var job = await JobService.GetCurrentJob();
            if (job == null)
            {
                MessagingCenter.Send(this, "NoJobInProgress");
                return;
            }
            // The camera check comes after the job check, so with neither, only "NoJobInProgress"
            // is sent.
            if (!MediaPicker.IsCameraAvailable)
            {
                MessagingCenter.Send(this, "NoCameraAvailable");
                return;
            }

            var vm = CaptureItViewModel = WorkItViewModelFactory(Navigation, job);
            await vm.InitAsync();
            // Work It is not shown, but its view model must hear the upload's reply ("UpdatePhoto").
            vm.OnEnter();
            // Runs Work It's own Capture It command, so the photo is handled as it would be from
            // the Work It page.
            vm.CaptureItCommand.Execute(null);
        }

        ICommand bidItCommand;
        public ICommand BidItCommand
        {
            get { return bidItCommand ?? (bidItCommand = new Command(BidIt)); }
        }

        /// <summary>
        /// Opens a new bid, kept as the current bid while it is written.
        /// </summary>
        async void BidIt()
        {
            // The bid's Id comes from GUID.Job with the current company and user; its service,
            // task and note lists start empty rather than null.
            var bid = new JobBid
            {
                Id = GUID.Job(Settings.CurrentCompany, Settings.UserID),
                CompanyId = Settings.CurrentCompany,
                UserId = Settings.UserID,
                Services = new System.Collections.Generic.List<JobService>(),
                Tasks = new System.Collections.Generic.List<JobTask>(),
                Notes = new System.Collections.Generic.List<Note>()
            };
            Settings.CurrentJobBid = bid.Id;
            Settings.UserPermissions = await CompanyService.GetUserPermissionsAsync();

            var vm = WorkItViewModelFactory(Navigation, bid);
            // Set before saving and initializing, so any check of IsBid in those calls already
            // sees true.
            vm.IsBid = true;
            // Saved first, then initialized, then pushed as a JobBidPage rather than a WorkItPage.
            await vm.SaveJobAsBid(bid);
            await vm.InitAsync();
            await Navigation.PushAsync(new JobBidPage(vm));
        }

        #endregion
    }
}
