/*
 * Hosts a signature pad bound to a SignItViewModel. Page appearance and disappearance are
 * forwarded to the view model's OnEnter and OnLeave, and UpdateImage moves the pad's PNG image
 * into the view model before running its save command.
 */
using System.Diagnostics.CodeAnalysis;
using GalroVex.ViewModels;
using Xamarin.Forms;

namespace GalroVex
{
    public partial class SignItPage : ContentPage
    {
        public SignItPage(SignItViewModel vm)
        {
            InitializeComponent();
            BindingContext = ViewModel = vm;
        }

        private SignItViewModel ViewModel { get; set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.OnEnter();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ViewModel.OnLeave();
        }
            /// <summary>
            /// The save command runs only when it reports it can execute, and it sees the Image set
            /// just before.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Exception handled internally")]
        private void UpdateImage(object sender, System.EventArgs e)
        {
            ViewModel.Image = Pad.GetImage(Acr.XamForms.SignaturePad.ImageFormatType.Png);
			if (ViewModel.SaveSignatureCommand.CanExecute (null)) {
				ViewModel.SaveSignatureCommand.Execute (null);
			}
        }
    }
}
