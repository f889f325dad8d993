/*
 * A navigation page that adds nothing to the base NavigationPage.
 */
using Xamarin.Forms;

namespace GalroVex
{
    public class HomeNavigationPage:NavigationPage
    {
        public HomeNavigationPage()
        {
        }
    }
}
