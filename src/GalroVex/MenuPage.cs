/*
 * A menu page bound to a view model from its constructor that, while on screen, re-initialises
 * after login and asks before logging out with a job in progress. Subscriptions made in
 * OnAppearing are removed in OnDisappearing.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalroVex.ViewModels;

namespace GalroVex
{
	public partial class MenuPage : ContentPage
	{
		public delegate MenuPage Factory();

		public MenuViewModel ViewModel { get; set; }

		public MenuPage (MenuViewModel vm)
		{
			InitializeComponent ();

			BindingContext = ViewModel = vm;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Runs on every appearance and is not awaited.
			ViewModel.InitAsync ();

			MessagingCenter.Subscribe<LoginViewModel>(this, "LoginComplete", async (sender) => 
				{
					await ViewModel.InitAsync();
				});

			MessagingCenter.Subscribe<MenuViewModel, string>(this, "LogoutWithJobInProgress",  RequestShouldLogout);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			MessagingCenter.Unsubscribe<LoginViewModel>(this, "LoginComplete");
			MessagingCenter.Unsubscribe<MenuViewModel, string>(this, "LogoutWithJobInProgress");
		}

		async void RequestShouldLogout (MenuViewModel viewModel, string message)
		{
			// Only the Logout button leads to PerformLogout; Cancel leaves the session as is.
			var answer = await DisplayAlert ("Logout?", message, "Logout", "Cancel");

			if (answer)
				await ViewModel.PerformLogout ();
		}
	}
}
