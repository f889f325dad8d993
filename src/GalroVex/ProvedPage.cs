/*
 * A page bound to the WorkItViewModel passed in, shown without a navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GalroVex.ViewModels;

namespace GalroVex
{
	public partial class ProvedPage : ContentPage
	{
		public ProvedPage (WorkItViewModel vm)
		{
			InitializeComponent ();

			NavigationPage.SetHasNavigationBar (this, false);

			BindingContext = ViewModel = vm;
		}

		WorkItViewModel ViewModel { get; set; }
	}
}
