/*
 * Shows one day's scheduled jobs as a list of job view models, marks the job that is current or
 * next, and opens a work page when one is selected. InitAsync loads the company and then starts
 * the first load. The day commands change Date and start a fresh load. BeginUpdateJobs cancels any
 * earlier load through a shared token source and swaps in a new one. UpdateJobs rechecks that
 * token between steps, so a load that has been replaced stops before it rebuilds Jobs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalroVex.Core;
using GalroVex.Models.Old;
using GalroVex.Mvvm;
using GalroVex.Pages;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;

namespace GalroVex.ViewModels
{
    public class ScheduleItViewModel : ViewModel
    {
        /// <summary>
        /// Lets a caller create the view model from the navigation alone; whatever builds the
        /// delegate supplies the other constructor arguments.
        /// </summary>
        public delegate ScheduleItViewModel Factory(INavigation nav);
        
        public ScheduleItViewModel(INavigation nav, ICompanyService companyService, IJobService jobService, WorkItViewModel.Factory workItViewModelFactory) : base(nav)
        {
            CompanyService = companyService;
            JobService = jobService;
            WorkItViewModelFactory = workItViewModelFactory;
            Jobs = new ObservableCollection<JobViewModel>();
            Date = DateTime.Today;
        }

        public async Task InitAsync()
        {
            Company = await CompanyService.GetCurrentCompanyAsync();
            // Not awaited, so InitAsync finishes once the company is set while the job list keeps
            // loading.
            BeginUpdateJobs();
        }

        DateTime date;
        public DateTime Date
        {
            get { return date; }
            set
            {
                date = value;
                OnPropertyChanged();
            }
        }

        Company company;
        public Company Company
        {
            get { return company; }
            set
            {
                company = value;
                OnPropertyChanged();
            }
        }

        ObservableCollection<JobViewModel> jobs;
        public ObservableCollection<JobViewModel> Jobs
        {
            get { return jobs; }
            set
            {
                jobs = value;
                OnPropertyChanged();
            }
        }

        private ICompanyService CompanyService { get; set; }
        private IJobService JobService { get; set; }
        private WorkItViewModel.Factory WorkItViewModelFactory { get; set; }

        /// <summary>
        /// Marks the newest load; after awaiting, BeginUpdateJobs compares it with its own local
        /// copy to tell whether a later load replaced it.
        /// </summary>
        volatile CancellationTokenSource _jobSource;

        /// <summary>
        /// Passed to UpdateJobs through this field. UpdateJobs copies it before its first await, so
        /// a later load overwriting the field does not change the copy an older pass checks.
        /// </summary>
        CancellationToken _jobToken;

        async Task BeginUpdateJobs()
        {
            //If there was a previously running task, tell it to stop.
            if (_jobSource != null)
            {
                 _jobSource.Cancel();
                //We want to give the task a chance to cancel itself.
                await Task.Delay(18);
            }

            var jobSource = _jobSource = new CancellationTokenSource();
            _jobToken = _jobSource.Token;

            // The day buttons stay disabled while a load runs.
            AddDayEnabled = SubtractDayEnabled = false;
            await UpdateJobs();
            // Only the load that is still newest re-enables the buttons. An older load finishing
            // late leaves the newer load's disabled state alone.
            if (_jobSource == jobSource)
                AddDayEnabled = SubtractDayEnabled = true;
        }

        /// <summary>
        /// Checks its own token after every await, because a newer load may have started meanwhile;
        /// a cancelled pass returns without touching Jobs, or empties it if it was already filling.
        /// </summary>
        async Task UpdateJobs()
        {
            var jobToken = _jobToken;
            if (jobToken.IsCancellationRequested) return;

            var jobViewModelFactory = IoC.Resolve<JobViewModel.Factory>();
            // Date is read here, so a change made while this call is in flight is picked up only
            // by the next load.
            var jobs = await JobService.GetScheduleOfJobsForDay(Date);

            if (jobToken.IsCancellationRequested) return;

            // Select is lazy: the factory and subscription run only during the foreach below,
            // after the unsubscribe, so the new subscriptions are not removed by it.
            var jobViewModels = jobs.Select(j =>
            {
                var jobViewModel = jobViewModelFactory(Navigation, j);
                // The last argument limits the handler to messages sent by this particular job
                // view model.
                MessagingCenter.Subscribe<JobViewModel, ScheduledJob>(this, "ItemSelected", (s, job) => ItemSelected(job), jobViewModel);

                return jobViewModel;
            });

            if (jobToken.IsCancellationRequested) return;

            // The earlier list's view models no longer open their jobs.
            MessagingCenter.Unsubscribe<JobViewModel, ScheduledJob>(this, "ItemSelected");
            Jobs.Clear();

            // Fetched once per pass and compared against every listed job.
            Job job = await JobService.GetCurrentOrNextJob();
            foreach (var jobViewModel in jobViewModels)
            {
                // A null job or a null Id marks nothing; otherwise only the job with the equal Id
                // gets the flag.
                jobViewModel.IsActiveOrNext = job != null && job.Id != null ? job.Id == jobViewModel.Job.Id : false;

                Jobs.Add(jobViewModel);
                // Checked after each add, so a cancelled pass empties the list partway through
                // instead of finishing it.
                if (jobToken.IsCancellationRequested)
                {
                    Jobs.Clear();
                    return;
                }
            }
        }

        #region Commands

        ICommand subtractDayCommand;
        public ICommand SubtractDayCommand
        {
            // Created on first read; a command assigned through the setter replaces it.
            get { return subtractDayCommand ?? (subtractDayCommand = new Command(SubtractDay)); }
            set
            {
                if (subtractDayCommand == value) return;

                subtractDayCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// async void because Command takes a plain Action. Date moves back one day before the
        /// reload starts, so the load reads the new day.
        /// </summary>
        async void SubtractDay()
        {
            Date = Date.AddDays(-1);
            await BeginUpdateJobs();
        }

        bool subtractDayEnabled = true;
        public bool SubtractDayEnabled
        {
            get { return subtractDayEnabled; }
            set
            {
                subtractDayEnabled = value;
                OnPropertyChanged();
            }
        }

        ICommand addDayCommand;
        public ICommand AddDayCommand
        {
            get { return addDayCommand ?? (addDayCommand = new Command(AddDay)); }
            set
            {
                if (addDayCommand == value) return;

                addDayCommand = value;
                OnPropertyChanged();
            }
        }

        async void AddDay()
        {
            Date = Date.AddDays(1);
            await BeginUpdateJobs();
        }

        bool addDayEnabled = true;
        public bool AddDayEnabled
        {
            get { return addDayEnabled; }
            set
            {
                addDayEnabled = value;
                OnPropertyChanged();
            }
        }

        ICommand todayCommand;
        public ICommand TodayCommand
        {
            get { return todayCommand ?? (todayCommand = new Command(Today)); }
            set
            {
                if (todayCommand == value) return;

                todayCommand = value;
                OnPropertyChanged();
            }
        }

        async void Today()
        {
            Date = DateTime.Today;
            await BeginUpdateJobs();
        }

        async void ItemSelected(ScheduledJob job) 
        {
            // Permissions are refreshed and the full job is fetched by Id. The work view model is
            // then initialized before its page is pushed.
            Settings.UserPermissions = await CompanyService.GetUserPermissionsAsync();
            var j = await JobService.GetById(job.Id);
            var workitViewModel = WorkItViewModelFactory(Navigation, j);
            await workitViewModel.InitAsync();
            await Navigation.PushAsync(new WorkItPage(workitViewModel));
        }
        
        #endregion
    }
}
