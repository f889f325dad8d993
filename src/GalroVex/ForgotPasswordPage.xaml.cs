/*
 * Shows the forgot-password screen. It builds its view model from a factory that takes the page's
 * navigation. It then waits for that view model to publish a PasswordReset result, reports the
 * result in an alert and closes the modal page.
 */
using System;
using GalroVex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalroVex
{
    public partial class ForgotPasswordPage : ContentPage
    {
        public ForgotPasswordPage(ForgotPasswordViewModel.Factory vmFactory)
        {
            BindingContext = ViewModel = vmFactory(Navigation);
            InitializeComponent();

            // Passing ViewModel as the source limits the subscription to messages from this page's
            // own view model.
            MessagingCenter.Subscribe<ForgotPasswordViewModel, bool>(this, "PasswordReset", PasswordReset, ViewModel);
        }

        private ForgotPasswordViewModel ViewModel { get; set; }

        private async void PasswordReset(ForgotPasswordViewModel viewModel, bool success)
        {
            string message = success ? "A link to reset your password has been sent to your email address." : "Unable to reset password, please contact your administrator.";
            await DisplayAlert("Reset Password", message, "Ok");
            await Navigation.PopModalAsync();
        }
    }
}
