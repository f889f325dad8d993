/*
 * Builds the home screen and creates its view model through an injected factory that is given this
 * page's navigation. It turns named messages from that view model into alert dialogs, and a
 * login-complete message from any LoginViewModel sets the view model's IsLoggedIn flag.
 */
using System;
using Xamarin.Forms;
using GalroVex.ViewModels;
using Autofac;

namespace GalroVex
{
    public partial class HomePage : ContentPage
    {
		public delegate HomePage Factory();
        public HomePage(HomeViewModel.Factory vmFactory)
        {
            InitializeComponent();
			// ViewModel has to be assigned before the subscriptions below, because each one passes
			// it as the sender filter, so only alerts raised by this page's own view model are
			// shown.
			BindingContext = ViewModel = vmFactory(this.Navigation);

			MessagingCenter.Subscribe<HomeViewModel>(this, "NoJobsFound", async (sender) =>
			{
				await DisplayAlert("No Jobs", "No Jobs Found", "Ok");
			}, ViewModel);

			MessagingCenter.Subscribe<HomeViewModel>(this, "NoJobInProgress", async (sender) =>
			{
				await DisplayAlert("Invalid Action", "No job in progress to assign a photo to", "Ok");
			}, ViewModel);

			MessagingCenter.Subscribe<HomeViewModel>(this, "NoCameraAvailable", async (sender) =>
			{
				await DisplayAlert("No Camera", "No camera available", "Ok");
			}, ViewModel);

			MessagingCenter.Subscribe<HomeViewModel>(this, "NotClockedIn", async (sender) =>
			{
				await DisplayAlert("Not Clocked In", "You must clock in to proceed", "Ok");
			}, ViewModel);

			// This subscription has no sender filter, so a message from any LoginViewModel
			// instance marks the user as logged in.
			MessagingCenter.Subscribe<LoginViewModel>(this, "LoginComplete", (sender) =>
			{
				LoginComplete();
			});
        }

		public HomeViewModel ViewModel { get; set; }

        public void LoginComplete()
        {
            ViewModel.IsLoggedIn = true;
        }
    }
}
