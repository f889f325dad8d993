/*
 * View model exposing a logout command that broadcasts a logout message through MessagingCenter.
 */
using GalroVex.Mvvm;
using Xamarin.Forms;

namespace GalroVex.ViewModels
{
	class OrganizationsViewModel : ViewModel
	{
		private Command logoutCommand;

		public OrganizationsViewModel(INavigation nav) : base(nav){}

		public Command LogoutCommand
		{
			get { return logoutCommand ?? (logoutCommand = new Command(Logout)); }
			set
			{
				if(logoutCommand == value) return;
				logoutCommand = value;
				OnPropertyChanged("LogoutCommand");
			}
		}
		async void Logout()
		{
			// The command only broadcasts; any logout work is left to subscribers of the
			// "LogoutSucceeded" message from this view model.
			MessagingCenter.Send(this, "LogoutSucceeded");
		}

		// factory
		public delegate OrganizationsViewModel Factory(INavigation nav);
	}
}
