// Stand-in for Android's activity, application, bundle and screen metrics (the phone host): the
// host program plays Android's part and runs an activity's lifecycle through the Perform* methods.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// A screen of the app. Android creates it and calls its lifecycle methods in order; here the
    /// host does, through the Perform* methods.
    /// </summary>
    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        /// <summary>
        /// What Android does to create the activity: calls OnCreate.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            OnStart();
        }

        public void PerformResume()
        {
            OnResume();
        }

        public void PerformPause()
        {
            OnPause();
        }

        public void PerformStop()
        {
            OnStop();
        }
    }

    /// <summary>
    /// The running app.
    /// </summary>
    public class Application : Context
    {
        /// <summary>
        /// The application's context, the one context that lives as long as the process.
        /// </summary>
        public static Context Context { get; } = new Application();
    }

    /// <summary>
    /// The manifest entry of an activity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }
}

namespace Android.Content.PM
{
    /// <summary>
    /// Configuration changes an activity handles itself instead of being recreated.
    /// </summary>
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }
}

namespace Android.OS
{
    /// <summary>
    /// The state saved for a recreated activity; the host starts activities afresh, with none.
    /// </summary>
    public class Bundle
    {
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    /// <summary>
    /// The screen of the phone played by the host: 1080 by 1920 pixels at density 3 (360 by 640
    /// density-independent units).
    /// </summary>
    public class DisplayMetrics
    {
        public int WidthPixels { get { return 1080; } }
        public int HeightPixels { get { return 1920; } }
        public float Density { get { return 3; } }
    }
}
