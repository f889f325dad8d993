// Stand-in for the Android initialisation of Xamarin.Forms.Maps (the phone host): there is no map
// renderer or Google Play service to set up; maps are the stand-in in stubs/GalroVex.Stubs/Maps.
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>
        /// Does nothing: the stand-in map needs no renderer.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
