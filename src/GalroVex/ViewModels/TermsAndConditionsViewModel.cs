/*
 * View model for a modal terms screen whose close command pops the modal page.
 */
using System;
using System.Windows.Input;
using GalroVex.Mvvm;
using Xamarin.Forms;

namespace GalroVex.ViewModels
{
	public class TermsAndConditionsViewModel : ViewModel
	{
        public TermsAndConditionsViewModel(INavigation nav)
		    :base(nav)
		{ }

        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            // Created on first read, so every later read returns the same Command; the setter
            // notifies only when it gets a different instance.
            get { return this.closeCommand ?? (this.closeCommand = new Command(Close)); }
            set
            {
                if (this.closeCommand == value) return;
                this.closeCommand = value;
                OnPropertyChanged("CloseCommand");
            }
        }
        /// <summary>
        /// Pops the top modal page, which presumes this view model's page was pushed modally.
        /// </summary>
        private async void Close()
        {
            await Navigation.PopModalAsync();
        }
	}
}
