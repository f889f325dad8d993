/*
 * Defines the Notifications page, whose constructor only calls InitializeComponent to build the
 * page from its generated partial class.
 */
using GalroVex.Core;
using GalroVex.ViewModels;
using GalroVex.Cloud;
using Xamarin.Forms;
using Autofac;

namespace GalroVex
{
    public partial class NotificationsPage : ContentPage
    {
        #region Constructors

        public NotificationsPage()
        {
            InitializeComponent();
        }
        #endregion
    }
}
