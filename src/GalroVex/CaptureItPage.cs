/*
 * Defines the CaptureIt page, whose constructor only calls InitializeComponent to build the page
 * from its generated partial class.
 */
using Xamarin.Forms;
using GalroVex.ViewModels;
using Autofac;
using GalroVex.Cloud;


namespace GalroVex
{
    /// <summary>
    /// The CaptureIt page.
    /// </summary>
	public partial class CaptureItPage : ContentPage
	{
        #region Constructors

		public CaptureItPage ()
		{
            this.InitializeComponent ();
		}

        #endregion
	}
}
