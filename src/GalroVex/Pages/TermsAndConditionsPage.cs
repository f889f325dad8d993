/*
 * A page that loads its layout from XAML first, then binds to a view model built with the page's
 * Navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalroVex.ViewModels;

namespace GalroVex.Pages
{
	public class TermsAndConditionsPage : ContentPage
	{
		public TermsAndConditionsPage ()
		{
			InitializeComponent ();
			BindingContext = new TermsAndConditionsViewModel (Navigation);
		}

		void InitializeComponent ()
		{
			this.LoadFromXaml (typeof(TermsAndConditionsPage));
		}
	}
}
