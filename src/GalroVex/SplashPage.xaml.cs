/*
 * A Xamarin.Forms page with no logic beyond loading its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalroVex {
    public partial class SplashPage : ContentPage {
        public SplashPage ()
        {
            InitializeComponent ();
        }
    }
}
