/*
 * Drives a map screen for one job. InitAsync loads the job's location through the job service when
 * it is still null, and it should finish before the navigate command runs, because Navigate reads
 * Job.Location directly. The work-it command either pops back for a bid, or loads tasks and notes,
 * builds a WorkItViewModel from the injected factory and pushes a WorkItPage. The navigate command
 * resolves coordinates, geocoding the address when they are missing, and hands them to the maps
 * service.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using GalroVex.Models.Old;
using GalroVex.Mvvm;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;

namespace GalroVex.ViewModels
{
    public class MapItViewModel : ViewModel
    {
        private Job job;
        private readonly WorkItViewModel.Factory WorkItViewModelFactory;
		public delegate MapItViewModel Factory(INavigation nav, Job job);
        public MapItViewModel(INavigation nav, IJobService jobService, IMapsService mapsService, WorkItViewModel.Factory workItViewModelFactory, Job job) : base(nav)
        {
            JobService = jobService;
            MapsService = mapsService;
            Job = job;
            WorkItViewModelFactory = workItViewModelFactory;
        }

        public Job Job
        {
            get { return job; }
            set
            {
                job = value;
                OnPropertyChanged("Job");
            }
        }

        /// <summary>
        /// When true, the work-it command only returns to the previous page instead of opening the
        /// job's work screen.
        /// </summary>
        public bool IsBid { get; set; }

        private IJobService JobService { get; set; }
        private IMapsService MapsService { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Exception handled internally")]
        public async Task InitAsync()
        {
            if(Job.Location == null)
            {
                await JobService.LoadLocation(Job);
            }
        }

        private ICommand workItCommand;

        public ICommand WorkItCommand
        {
            get { return workItCommand ?? (workItCommand = new Command(WorkIt)); }
            set
            {
                if(workItCommand == value) return;
                workItCommand = value;
                OnPropertyChanged("WorkItCommand");
            }
        }

        [SuppressMessage("Microsoft.Reliability", "CA2007:DoNotDirectlyAwaitATask", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Exception handled internally")]
        async void WorkIt()
        {
            if(IsBid)
            {
                await Navigation.PopAsync();
            } else
            {
                // Tasks and notes are loaded onto the same job instance before the work view model
                // is built from it and initialized.
                await JobService.LoadTasks(job);
                await JobService.LoadNotes(job);

                WorkItViewModel workViewModel = WorkItViewModelFactory(Navigation, job);
                await workViewModel.InitAsync();

                await Navigation.PushAsync(new WorkItPage(workViewModel));
            }
        }

        private ICommand navigateCommand;

        public ICommand NavigateCommand
        {
            get { return navigateCommand ?? (navigateCommand = new Command(Navigate)); }
            set
            {
                if(navigateCommand == value) return;
                navigateCommand = value;
                OnPropertyChanged("NavigateCommand");
            }
        }

        async void Navigate()
        {
            // Both values start at zero, so if geocoding yields no positions the maps service
            // receives 0,0.
            double lat = 0;
            double lon = 0;

            // Stored coordinates are used only when both latitude and longitude are present;
            // otherwise the full address text is geocoded.
            if(!Job.Location.Latitude.HasValue || !Job.Location.Longitude.HasValue)
            {
                var geocoder = new Xamarin.Forms.Maps.Geocoder();
                var positions = await geocoder.GetPositionsForAddressAsync(Job.Location.Full);

                // Each result overwrites the previous one, so the last returned position wins;
                // with two matches, the second match's coordinates are used.
                foreach(var position in positions)
                {
                    lat = position.Latitude;
                    lon = position.Longitude;
                }
            }
            else
            {
                lat = Job.Location.Latitude.Value;
                lon = Job.Location.Longitude.Value;
            }

            MapsService.NavigateTo(new Xamarin.Forms.Maps.Position(lat, lon));
        }
    }
}
