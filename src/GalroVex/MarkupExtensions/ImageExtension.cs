/*
 * Lets XAML name an image by file name alone, resolving it to a file image source under the Images
 * folder, so "a.png" becomes "Images/a.png".
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalroVex.MarkupExtensions
{
	[ContentProperty ("Source")]
	public class ImageExtension : IMarkupExtension
	{
		public ImageExtension ()
		{

		}

		public string Source { get; set; }

		public object ProvideValue (System.IServiceProvider serviceProvider)
		{
			if (Source == null)
				return null;
				
			return ImageSource.FromFile ("Images/" + Source);
		}
	}
}
