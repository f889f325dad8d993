/*
 * Holds a notification's text and loads its attachment's local file as a bindable image.
 */
using System;
using PCLStorage;
using GalroVex.Mvvm;
using GalroVex.Models.Old;
using Xamarin.Forms;

namespace GalroVex.ViewModels
{
	public class NotificationViewModel : ViewModel
	{

		/// <summary>
		/// Callers supply the navigation, the attachment and the text, and the container fills in
		/// IFileSystem.
		/// </summary>
		public delegate NotificationViewModel Factory(INavigation nav, Attachment image, string text);

		public NotificationViewModel(INavigation nav, Attachment image, string text, IFileSystem fileSystem) : base (nav) 
		{
			Src = image.LocalUrl;
			this.Text = text;
			this.FileSystem = fileSystem;

			Init ();
		}

		private string Src { get; set; }

		private ImageSource image;
		private string text;

		public ImageSource Image {
			get { return image; }
			set {
				image = value;
				OnPropertyChanged ("Image");
			}
		}

		public string Text {
			get { return text; }
			set {
				text = value;
				OnPropertyChanged ("Text");
			}
		}

		private IFileSystem FileSystem { get; set; }

		/// <summary>
		/// The constructor starts this load without awaiting it, so Image stays null until
		/// FromLocal completes and raises PropertyChanged. A null Src leaves it null.
		/// </summary>
		async void Init(){

			if (Src != null)
				Image = await ImageExtensions.FromLocal (Src, FileSystem);
		}
	}
}
