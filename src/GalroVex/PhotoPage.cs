/*
 * Shows one photo's view model and, while the page is visible, listens for that view model's
 * delete requests, asks the user to confirm, deletes the photo and then runs the caller's refresh
 * callback.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalroVex.ViewModels;

namespace GalroVex
{
	public class PhotoPage : ContentPage
	{
		System.Action _updatePhotos;
		public PhotoPage (PhotoViewModel vm, System.Action updatePhotos)
		{
			InitializeComponent ();
			BindingContext = ViewModel = vm;
			_updatePhotos = updatePhotos;
		}

		PhotoViewModel ViewModel { get; set; }

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// The last argument limits messages to this page's own view model, so other
			// PhotoViewModel senders are ignored.
			MessagingCenter.Subscribe<PhotoViewModel, ImageSource> (this, "RequestDeletePhoto", async (sender, source) => await RequestDeletePhoto(source), ViewModel);
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			MessagingCenter.Unsubscribe<PhotoViewModel, ImageSource> (this, "RequestDeletePhoto");
		}

		async Task RequestDeletePhoto(ImageSource source)
		{
			var res = await DisplayActionSheet ("Are you sure you want to delete this photo?", "Cancel", "Delete");
			if (res == "Delete") {
				await ViewModel.DeletePhoto (source);
				_updatePhotos?.Invoke ();
			}
		}

		void InitializeComponent ()
		{
			this.LoadFromXaml (typeof(PhotoPage));
		}
	}
}
