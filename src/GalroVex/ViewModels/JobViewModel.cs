/*
 * Backs one scheduled job entry. It holds the job and exposes commands that open the job's map or
 * publish the job as selected. InitAsync asks the job service for the current or next job and sets
 * IsActiveOrNext. That setter derives Color, IsComplete and TextColor, so those keep their
 * defaults until InitAsync has run.
 */
using System;
using GalroVex.Core;
using GalroVex.Models.Old;
using GalroVex.Mvvm;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;

using Xamarin;
using System.Windows.Input;
using System.Threading.Tasks;

namespace GalroVex.ViewModels
{
	public class JobViewModel : ViewModel
	{
		private MapItViewModel.Factory MapItViewModelFactory;
		private MapItPage.Factory MapItPageFactory;

		public JobViewModel(INavigation nav, ScheduledJob job, IJobService jobService, MapItPage.Factory mapItPageFactory,MapItViewModel.Factory mapItViewModelFactory)
			: base(nav)
		{
			Job = job;
			JobService = jobService;
			MapItPageFactory = mapItPageFactory;
			MapItViewModelFactory = mapItViewModelFactory;
		}

		private IJobService JobService { get; set; }

		ScheduledJob job;
		public ScheduledJob Job 
		{ 
			get { return job; } 
			set
			{
				job = value;
				OnPropertyChanged();
			}
		}

		bool isActiveOrNext;
		public bool IsActiveOrNext
		{
			get { return isActiveOrNext; }
			set
			{
				isActiveOrNext = value;
				// For example, an active job with no Completed value gets the highlight colour and
				// MainColor text. A completed job gets gray text whether or not it is active.
				Color = IsActiveOrNext ? AppConstants.HighlightColor : Color.Gray;
				IsComplete = Job.Completed.HasValue;
				TextColor = IsComplete ? Color.Gray : AppConstants.MainColor;
				OnPropertyChanged();
			}
		}

		Color textColor;
		public Color TextColor
		{
			get { return textColor; }
			set
			{
				textColor = value;
				OnPropertyChanged();
			}
		}

		Color color;
		public Color Color
		{
			get { return color; }
			set
			{
				color = value;
				OnPropertyChanged();
			}
		}

		bool isComplete;
		public bool IsComplete
		{
			get { return isComplete; }
			set
			{
				isComplete = value;
				OnPropertyChanged();
			}
		}

		public async Task InitAsync()
		{
			var job = await JobService.GetCurrentOrNextJob();
			// Only the comparison is guarded. An exception from GetCurrentOrNextJob itself reaches
			// the caller.
			try
			{
				IsActiveOrNext = job.Id != null && job.Id == Job.Id;
			} 
			catch(Exception ex)
			{
				Insights.Report(ex);
			}
		}

		ICommand mapItCommand;
		public ICommand MapItCommand
		{
		    // Created lazily on the first read. The setter raises a change only when it is given a
		    // different instance.
		    get { return mapItCommand ?? (mapItCommand = new Command(MapIt)); }
		    set
		    {
		        if (mapItCommand == value)
		            return;

		        mapItCommand = value;
		        OnPropertyChanged();
		    }
		}

        /// <summary>
        /// Opens the job's map.
        /// </summary>
        async void MapIt()
        {
			// The job is reloaded by Id before the view model and page are built through the
			// injected factories. InitAsync runs after the push, so the page is already on the
			// navigation stack.
			var page = MapItPageFactory(MapItViewModelFactory(Navigation, await JobService.GetById(Job.Id)));
			await Navigation.PushAsync(page);
			await page.InitAsync();
		}
			
		/// <summary>
		/// Callers supply only nav and job. The service and both factories must come from whatever
		/// builds this delegate.
		/// </summary>
		public delegate JobViewModel Factory(INavigation nav, GalroVex.Core.ScheduledJob job);

		ICommand itemSelectedCommand;
		public ICommand ItemSelectedCommand
		{
			get { return itemSelectedCommand ?? (itemSelectedCommand = new Command(ItemSelected)); }
			set
			{
				if (itemSelectedCommand == value)
					return;

				itemSelectedCommand = value;
				OnPropertyChanged();
			}
		}

		void ItemSelected()
		{
			// Publishes the job under "ItemSelected" with this view model as sender, for any
			// subscriber.
			MessagingCenter.Send(this, "ItemSelected", Job);
		}
    }
}
