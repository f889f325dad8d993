/*
 * View model holding the observable list of notification view models that a page binds to; the
 * note service and a per-item factory are stored at construction, then Init runs.
 */
using GalroVex.Mvvm;
using GalroVex.Services.Interfaces;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace GalroVex.ViewModels
{
	public class NotificationsViewModel : ViewModel
	{
		private ObservableCollection<NotificationViewModel> notifications;

		public NotificationsViewModel(INavigation nav, INoteService noteService, NotificationViewModel.Factory notificationViewModelFactory)
			: base(nav)
		{
			NoteService = noteService;
			NotificationViewModelFactory = notificationViewModelFactory;

			Notifications = new ObservableCollection<NotificationViewModel>();

			Init();
		}

		INoteService NoteService { get; set; }
		NotificationViewModel.Factory NotificationViewModelFactory { get; set; }


		public ObservableCollection<NotificationViewModel> Notifications
		{
			get { return notifications; }
			set
			{
				notifications = value;
				// Raised on every assignment, even of the same list, so bindings rebind to the
				// replacement collection.
				OnPropertyChanged("Notifications");
			}
		}

		public async void Init()
		{
		}


		// ViewModel Factory
		public delegate NotificationsViewModel Factory(INavigation nav);
	}
}
