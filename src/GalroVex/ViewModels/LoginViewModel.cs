/*
 * Backs a login screen with bindable state and commands that are each created on first read of
 * their property, so the view's bindings trigger their creation. Forgot-password builds a new view
 * model through the injected factory and pushes it as a modal page. Change-server only broadcasts
 * a message, so whoever subscribes decides the reaction. The two link commands hand fixed
 * addresses to the platform to open outside the app.
 */
using System;
using GalroVex.Mvvm;
using Xamarin.Forms;
using System.Windows.Input;

namespace GalroVex.ViewModels {
    public partial class LoginViewModel : ViewModel {
        /// <summary>
        /// Delegate that builds this view model from a navigation object alone, the same shape as
        /// the forgot-password factory taken by the constructor.
        /// </summary>
        public delegate LoginViewModel Factory(INavigation nav);

        /// <summary>
        /// Read by LoginCommand's can-execute check; while true the command reports it cannot run.
        /// </summary>
        private bool isLoggingIn;

        Command loginCommand;
        bool _showLoginIndicator;
        bool _loginButtonVisible;
        ICommand forgotPasswordCommand;
        Command changeServerCommand, tsapLinkCommand, signUpLinkCommand;

        public LoginViewModel(INavigation nav, ForgotPasswordViewModel.Factory forgotPasswordViewModelFactory)
            : base(nav) {
            // Kept so each ForgotPassword call can create a fresh view model tied to this screen's
            // Navigation.
            ForgotPasswordViewModelFactory = forgotPasswordViewModelFactory;

            // Assigned through the properties so bound views get the starting state: indicator
            // hidden, button shown.
            ShowLoginIndicator = false;
            LoginButtonVisible = true;
        }

        ForgotPasswordViewModel.Factory ForgotPasswordViewModelFactory { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string LoginErrorMessage { get; set; }

        public Command LoginCommand {
            // Xamarin's Command re-queries the predicate only after ChangeCanExecute is called, so
            // changing isLoggingIn alone does not refresh a bound button.
            get { return loginCommand ?? (loginCommand = new Command(Login, () => !isLoggingIn)); }
            set {
                // Same-instance check skips a redundant change notice.
                if (loginCommand == value) {
                    return;
                }

                loginCommand = value;
                OnPropertyChanged("LoginCommand");
            }
        }

        public bool ExtraLinkVisibility {
            get {
                // Computed on every read and never announced through a change notice, since the
                // platform is fixed for the app's lifetime.
                return Device.OS == TargetPlatform.Android;
            }
        }

        public bool ShowLoginIndicator {
            get {
                return _showLoginIndicator;
            }
            set {
                _showLoginIndicator = value;
                OnPropertyChanged("ShowLoginIndicator");
            }
        }

        public bool LoginButtonVisible {
            get {
                return _loginButtonVisible;
            }
            set {
                _loginButtonVisible = value;
                OnPropertyChanged("LoginButtonVisible");
            }
        }

        public ICommand ForgotPasswordCommand {
            get { return forgotPasswordCommand ?? (forgotPasswordCommand = new Command(ForgotPassword)); }
            set {
                if (forgotPasswordCommand == value) {
                    return;
                }

                forgotPasswordCommand = value;
                OnPropertyChanged("ForgotPasswordCommand");
            }
        }

        /// <summary>
        /// Declared async void because it runs as a Command action, so no caller awaits the push.
        /// </summary>
        public async void ForgotPassword() {
            // A new view model per call, so each tap pushes its own modal page.
            var vm = ForgotPasswordViewModelFactory(Navigation);
            await Navigation.PushModalAsync(App.BuildPage<ForgotPasswordPage>(vm));
        }

        public Command ChangeServerCommand {
            get { return changeServerCommand ?? (changeServerCommand = new Command(ChangeServer)); }
            set {
                if (changeServerCommand == value) {
                    return;
                }
                changeServerCommand = value;
                OnPropertyChanged("ChangeServerCommand");
            }
        }

        public Command TSAPLinkCommand {
            get
            {
                return tsapLinkCommand ?? (tsapLinkCommand = new Command(LinkToTSAP));
            }
            set
            {
                if (tsapLinkCommand == value)
                {
                    return;
                }
                tsapLinkCommand = value;

            }
        }

        private void LinkToTSAP()
        {
            // Device.OpenUri passes the address to the platform, which opens it outside the app.
            Device.OpenUri(new Uri("http://www.evidence-app.example/legal.php"));
        }

        public Command SignUpLinkCommand
        {
            get
            {
                return signUpLinkCommand ?? (signUpLinkCommand = new Command(LinkToSignUp));
            }
            set
            {
                if (signUpLinkCommand == value)
                {
                    return;
                }
                signUpLinkCommand = value;

            }
        }

        private void LinkToSignUp()
        {
            Device.OpenUri(new Uri("http://www.evidence-app.example/register.php"));
        }

        private void ChangeServer() {
            // Carries no payload beyond this instance as sender; only subscribers registered for
            // LoginViewModel and this message name receive it.
            MessagingCenter.Send<LoginViewModel>(this, "ChangeServer");
        }
    }
}
