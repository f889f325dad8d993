// Stand-in for XLabs' Android activity and device (the phone host): the activity is Forms' one,
// and the device is the phone the host plays.
using Xamarin.Forms.Platform.Android;

namespace XLabs.Forms
{
    public class XFormsApplicationDroid : FormsApplicationActivity
    {
    }
}

namespace XLabs.Platform.Device
{
    public interface IDevice
    {
        string Name { get; }
        string Manufacturer { get; }
    }

    public class AndroidDevice : IDevice
    {
        AndroidDevice()
        {
        }

        /// <summary>
        /// The phone the app runs on.
        /// </summary>
        public static IDevice CurrentDevice { get; } = new AndroidDevice();

        public string Name { get { return "Android"; } }
        public string Manufacturer { get { return "GalroVex host"; } }
    }
}
