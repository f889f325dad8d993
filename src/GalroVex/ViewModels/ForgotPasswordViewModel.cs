/*
 * Backs a forgot-password screen: it holds the entered Email, exposes a lazily created command
 * that wraps ResetPassword, and raises change notifications for two flags that decide whether the
 * reset button or a progress indicator is shown.
 */
using GalroVex.Cloud;
using GalroVex.Mvvm;
using Xamarin.Forms;
using GalroVex.Core;
using System.Diagnostics.CodeAnalysis;

namespace GalroVex.ViewModels
{
    public partial class ForgotPasswordViewModel : ViewModel
    {
        public delegate ForgotPasswordViewModel Factory(Xamarin.Forms.INavigation nav);



        public ForgotPasswordViewModel(INavigation nav) : base(nav)
        {
            // Starts with the button shown and the indicator hidden.
            ResetPasswordButtonVisible = true;
            ShowResetPasswordIndicator = false;
        }

        public string Email { get; set; }

        private System.Windows.Input.ICommand resetPasswordCommand;

        public System.Windows.Input.ICommand ResetPasswordCommand
        {
            // The command is created on first read and then reused, and assigning the same
            // instance raises no notification.
            get { return resetPasswordCommand ?? (resetPasswordCommand = new Command(ResetPassword)); }
            set
            {
                if(resetPasswordCommand == value) return;
                resetPasswordCommand = value;
                OnPropertyChanged("ResetPasswordCommand");
            }
        }

        private bool _resetPasswordButtonVisible;
        public bool ResetPasswordButtonVisible
        {
            get { return _resetPasswordButtonVisible; }
            set
            {
                // There is no equality check here, so every assignment raises PropertyChanged,
                // even when the value is unchanged.
                _resetPasswordButtonVisible = value;
                OnPropertyChanged("ResetPasswordButtonVisible");
            }
        }

        private bool _showResetPasswordIndicator;
        public bool ShowResetPasswordIndicator
        {
            get { return _showResetPasswordIndicator; }
            set
            {
                _showResetPasswordIndicator = value;
                OnPropertyChanged("ShowResetPasswordIndicator");
            }
        }
    }
}
