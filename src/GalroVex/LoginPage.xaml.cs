/*
 * Hosts the login screen, with its view model built from a factory that takes the page's
 * navigation. The view model sends LoginError and ChangeServer messages, and the page answers them
 * with an alert or a server picker.
 */
using GalroVex.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalroVex.Core;

namespace GalroVex
{
    public partial class LoginPage : ContentPage
    {
        public delegate LoginPage Factory();

        public LoginPage(LoginViewModel.Factory vmFactory)
        {
            BindingContext = ViewModel = vmFactory(Navigation);
            InitializeComponent();

            MessagingCenter.Subscribe<LoginViewModel, string>(this, "LoginError", async (sender, message) => await DisplayAlert("Login Error", message, "Ok"));
            MessagingCenter.Subscribe<LoginViewModel>(this, "ChangeServer", async (sender) => await ChangeServer());
        }

        private LoginViewModel ViewModel { get; set; }

        /// <summary>
        /// Returning true marks the back press as handled, so the back button cannot leave the
        /// login screen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        private async Task ChangeServer()
        {
            // Awaits the text of the button the user taps in the action sheet.
            string server = await DisplayActionSheet("Server", "Cancel", "Staging", "Server A", "Server B", "Server C");
            string customServer = null;

            switch (server)
            {
                case "Staging":
                    customServer = Core.Settings.BaseURL;
                    break;
            }
        }
    }
}
