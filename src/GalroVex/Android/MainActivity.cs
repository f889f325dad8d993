/*
 * Starts the Android app: sets up Insights analytics once, initializes Xamarin.Forms and Forms
 * Maps, opens the SQLite file in the personal folder, and builds App with a connection factory,
 * the screen metrics and a container-registration callback. BuilderRegistrations adds
 * Android-specific services to the Autofac builder that App supplies. The queue registration
 * rebuilds its items from JSON saved in Settings.Queue, reading type names so that subclasses of
 * QueueItem come back as their concrete types.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Android.OS;

using SQLite.Net;
using SQLite.Net.Platform.XamarinAndroid;

using PCLStorage;

using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using Autofac;

using GalroVex.Core;
using Newtonsoft.Json;

using XLabs.Platform.Device;
using XLabs.Platform.Services.Geolocation;
using GalroVex.Cloud;
using GalroVex.Interface;
using GalroVex.Controls;
using Java.IO;

namespace GalroVex.Android
{
    [Activity(Label = "GalroVex Pro",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
		ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : XLabs.Forms.XFormsApplicationDroid
    {
        public MainActivity()
        {
        }

        protected override void OnCreate (Bundle bundle)
        {
            // The base call must run before Forms.Init and LoadApplication use the activity.
            base.OnCreate (bundle);

            // Guards against a second initialization and identify call when the activity is
            // created again in the same process.
            if (!Xamarin.Insights.IsInitialized)
            {
                Xamarin.Insights.Initialize("YOUR_INSIGHTS_API_KEY", global::Android.App.Application.Context, false);
                Xamarin.Insights.Identify(GalroVex.Core.Settings.UserID.ToString(), null);
            }
            global::Xamarin.Forms.Forms.Init (this, bundle);
			global::Xamarin.FormsMaps.Init(this, bundle);

			var sqliteFilename = "galrovex.db";
			string documentsPath = System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal); // Documents folder
			var path = System.IO.Path.Combine (documentsPath, sqliteFilename);

			// Only one connection is opened here, and SQLiteConnectionWithLock serializes access
			// to it. DateTime values are not stored as ticks.
			var conn = new SQLiteConnectionWithLock(new SQLitePlatformAndroid(), new SQLiteConnectionString(path, storeDateTimeAsTicks: false));

			// The factory returns this same connection on every call rather than opening a new
			// one, so all callers share it.
			Func<SQLiteConnectionWithLock> conexion = () =>
			{
				return conn;
			};

			var widthPixels = this.Resources.DisplayMetrics.WidthPixels;
			var heightPixels = this.Resources.DisplayMetrics.HeightPixels;
			var density = this.Resources.DisplayMetrics.Density;
			// Sizes are raw pixels, and density converts them to dp. For example, 1080 px at
			// density 3.0 is 360 dp.
			var app = new App(conexion, BuilderRegistrations, widthPixels, heightPixels, density);

			LoadApplication(app);
		}

        /// <summary>
        /// App calls this with its container builder, so these Android implementations satisfy the
        /// interfaces shared code resolves.
        /// </summary>
        static void BuilderRegistrations(ContainerBuilder builder)
        {
            builder.Register<IDevice>(x => XLabs.Platform.Device.AndroidDevice.CurrentDevice);

            // SingleInstance means the queue is deserialized from settings once, on first resolve,
            // and then shared.
            builder.Register(RegisterConcurrentQueue)
                .As<IConcurrentQueue<QueueItem>>()
                .SingleInstance();
            builder.Register(x => { return new FileType(); }).As<IFileType>().SingleInstance();
			// Geolocator is registered with the Forms DependencyService, not Autofac, so it is
			// obtained through DependencyService.
			DependencyService.Register<Geolocator>();

        }

        static SharedConcurrentQueue<QueueItem> RegisterConcurrentQueue(IComponentContext context)
        {
            var stringQueue = GalroVex.Core.Settings.Queue;
            // TypeNameHandling.Auto reads the $type entries, so derived QueueItem types are
            // restored.
            var settings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto };
            var items = JsonConvert.DeserializeObject<List<QueueItem>>(stringQueue, settings);
            var queue = new SharedConcurrentQueue<QueueItem>(items);

            return queue;
        }


    }
}
