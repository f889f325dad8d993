// Stand-in for the Android platform assembly of Xamarin.Forms: Forms.Init installs a headless
// Forms platform (a main-thread queue, timers, named sizes, OpenUri written to the console) that
// reports Android and the phone idiom, as the phone this app was built for.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The activity the app runs in, as Init was given it.
        /// </summary>
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(params object[] platformArguments)
        {
            if (platformArguments.Length > 0 && platformArguments[0] is global::Android.Content.Context context)
                Context = context;
            if (IsInitialized)
                return;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            DependencyService.Register<ISystemResourcesProvider, HeadlessResourcesProvider>();
            DependencyService.Register<IDeserializer, HeadlessDeserializer>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The UI thread: work posted to it, and timers, run when the thread that owns it pumps.
    /// Awaits on that thread come back to it.
    /// </summary>
    public static class MainThread
    {
        static readonly Queue<Action> Work = new Queue<Action>();
        static readonly List<Tuple<TimeSpan, TimeSpan, Func<bool>>> Timers = new List<Tuple<TimeSpan, TimeSpan, Func<bool>>>();
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static readonly AutoResetEvent Posted = new AutoResetEvent(false);

        /// <summary>
        /// The UI thread's id, once a thread has attached.
        /// </summary>
        public static int? ThreadId { get; private set; }

        class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainThread.Post(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        /// <summary>
        /// Makes the calling thread the UI thread, with nothing queued on it yet.
        /// </summary>
        public static void Attach()
        {
            lock (Work)
            {
                Work.Clear();
                Timers.Clear();
            }
            ThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new Context());
        }

        public static void Post(Action action)
        {
            lock (Work)
                Work.Enqueue(action);
            Posted.Set();
        }

        public static void AddTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (Work)
                Timers.Add(Tuple.Create(Clock.Elapsed + interval, interval, callback));
        }

        /// <summary>
        /// Runs what is queued and the timers that are due; answers how many ran.
        /// </summary>
        public static int Pump()
        {
            int ran = 0;
            while (true)
            {
                Action action = null;
                lock (Work)
                {
                    if (Work.Count > 0)
                        action = Work.Dequeue();
                    else
                    {
                        var due = Timers.Where(t => t.Item1 <= Clock.Elapsed).OrderBy(t => t.Item1).FirstOrDefault();
                        if (due != null)
                        {
                            Timers.Remove(due);
                            action = () =>
                            {
                                if (due.Item3())
                                    AddTimer(due.Item2, due.Item3);
                            };
                        }
                    }
                }
                if (action == null)
                    return ran;
                action();
                ran++;
            }
        }

        /// <summary>
        /// Pumps until the condition holds or the time is up; answers the condition.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = Clock.Elapsed + timeout;
            while (true)
            {
                Pump();
                if (condition())
                    return true;
                if (Clock.Elapsed > end)
                    return false;
                Posted.WaitOne(10);
            }
        }
    }

    public class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired { get { return MainThread.ThreadId.HasValue && MainThread.ThreadId != Environment.CurrentManagedThreadId; } }
        /// <summary>
        /// Always Light, where Android reports dark when the system is in night mode.
        /// </summary>
        public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }
        public string RuntimePlatform { get { return Device.Android; } }

        /// <summary>
        /// Every address the app asked the phone to open.
        /// </summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        /// <summary>
        /// On Android the looper runs posted work by itself; here posted work and timers run only
        /// when the attached thread calls Pump or PumpUntil.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) { MainThread.Post(action); }
        public Ticker CreateTicker() { return new HeadlessTicker(); }
        public Assembly[] GetAssemblies() { return AppDomain.CurrentDomain.GetAssemblies(); }
        public string GetHash(string input) { return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant(); }
        public string GetMD5Hash(string input) { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant(); }
        public Color GetNamedColor(string name) { return Color.Default; }
        /// <summary>
        /// Gives an empty stream without fetching anything, where Forms downloads the content at
        /// the address.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { return Task.FromResult<Stream>(new MemoryStream()); }
        public IIsolatedStorageFile GetUserStoreForApplication() { return new HeadlessStorage(); }
        public void StartTimer(TimeSpan interval, Func<bool> callback) { MainThread.AddTimer(interval, callback); }
        public void QuitApplication() { }

        /// <summary>
        /// Android's sizes in scaled pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        /// <summary>
        /// Android opens the address through a view intent; here nothing is launched.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            lock (OpenedUris)
                OpenedUris.Add(uri);
            Console.WriteLine("[open] " + uri);
        }

        /// <summary>
        /// Text is measured at 8 pixels a character and 20 a line.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text;
            double width = Math.Max(40, (text?.Length ?? 5) * 8), height = 20;
            if (!double.IsPositiveInfinity(widthConstraint) && width > widthConstraint && widthConstraint > 0)
            {
                height *= Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, height));
        }
    }

    class HeadlessTicker : Ticker
    {
        bool enabled;

        protected override void EnableTimer()
        {
            enabled = true;
            Tick();
        }

        /// <summary>
        /// Each tick claims 1000 ms, not the real time between frames, so a Forms animation of up
        /// to a second finishes in one pumped tick.
        /// </summary>
        void Tick()
        {
            if (enabled)
                MainThread.Post(() => { if (enabled) { SendSignals(1000); Tick(); } });
        }

        protected override void DisableTimer()
        {
            enabled = false;
        }
    }

    public class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Fixed sizes and scale, where Android reads them from the device's display.
        /// </summary>
        public override Size PixelScreenSize { get { return new Size(1080, 1920); } }
        public override Size ScaledScreenSize { get { return new Size(360, 640); } }
        public override double ScalingFactor { get { return 3; } }
    }

    class HeadlessStorage : IIsolatedStorageFile
    {
        /// <summary>
        /// Files live under the system temp folder, shared by every run, not in the app's private
        /// storage.
        /// </summary>
        static string Full(string path) { return Path.Combine(Path.GetTempPath(), "galrovex-forms-store", path); }
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) { return Task.FromResult(Directory.Exists(Full(path))); }
        public Task<bool> GetFileExistsAsync(string path) { return Task.FromResult(File.Exists(Full(path))); }
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) { return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path)))); }
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) { return OpenFileAsync(path, mode, access, FileShare.Read); }
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }
    }

    class HeadlessResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            // Each style is an empty Label style, without the font sizes and colors Android's text
            // appearances supply.
            foreach (var key in new[] { Device.Styles.BodyStyleKey, Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                resources[key] = new Style(typeof(Label));
            return resources;
        }
    }

    class HeadlessDeserializer : IDeserializer
    {
        /// <summary>
        /// Application properties are kept in memory only, so unlike Forms' file-backed store they
        /// are lost when the process ends.
        /// </summary>
        IDictionary<string, object> properties = new Dictionary<string, object>();
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() { return Task.FromResult(properties); }
        public Task SerializePropertiesAsync(IDictionary<string, object> values) { properties = new Dictionary<string, object>(values); return Task.CompletedTask; }
    }
}
