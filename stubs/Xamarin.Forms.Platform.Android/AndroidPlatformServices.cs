// Stand-in for the Xamarin.Forms Android platform services (Xamarin.Forms.Platform.Android): main-thread work, timers
// and the animation ticker run on the phone's main thread (Looper.MainLooper), URIs the app asks to open are recorded,
// streams come from files or HTTP, and the device reports a phone screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        readonly global::Android.Content.Context _context;

        /// <summary>Every URI the app asked the phone to open (Device.OpenUri), in order.</summary>
        public static readonly List<Uri> OpenedUris = new List<Uri>();

        public AndroidPlatformServices(global::Android.Content.Context context)
        {
            _context = context;
        }

        static readonly global::Android.OS.Handler MainThread = new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper);

        public bool IsInvokeRequired => !global::Android.OS.Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// Always Light here, whereas the Forms Android services read the phone's night-mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
            => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// useOldSizes and targetElementType are ignored here, whereas Forms Android returns a
        /// separate, older set of sizes when useOldSizes is true.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Header => 96,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => uri.IsFile ? File.OpenRead(uri.LocalPath) : await Http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

        public void OpenUriAction(Uri uri)
        {
            lock (OpenedUris)
                OpenedUris.Add(uri);
        }

        /// <summary>The callback runs on the main thread each interval after its last run, until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                    MainThread.PostDelayed(Tick, (long)interval.TotalMilliseconds);
            }
            MainThread.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }

        public void QuitApplication() => (_context as global::Android.App.Activity)?.Finish();

        /// <summary>No native view measures anything here, so a view's own size request is empty.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        /// <summary>Signals animations on the main thread every 16 ms while enabled.</summary>
        sealed class TimerTicker : Ticker
        {
            int _run;

            protected override void EnableTimer()
            {
                var run = Interlocked.Increment(ref _run);
                void Tick()
                {
                    if (run != Volatile.Read(ref _run))
                        return;
                    SendSignals(-1);
                    // A fixed 16 ms delay, not tied to screen frames as the Forms Android ticker
                    // is. Each enable takes a new run number, so ticks from an earlier run stop at
                    // their next check.
                    MainThread.PostDelayed(Tick, 16);
                }
                MainThread.Post(Tick);
            }

            protected override void DisableTimer() => Interlocked.Increment(ref _run);
        }

        /// <summary>The app's private storage: a folder in the app data folder (COMBINEDAPP_APPDATA).</summary>
        sealed class FolderStorage : IIsolatedStorageFile
        {
            readonly string _root = Path.Combine(
                Environment.GetEnvironmentVariable("COMBINEDAPP_APPDATA") is { Length: > 0 } appData
                    ? appData
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CombinedApp"),
                ".isolated");

            string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
                => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(_root);
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }

    /// <summary>A 1080 x 2340 phone screen at 2.75 pixels per unit, held upright.</summary>
    public sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            // Orientation and screen size never change here, unlike Forms Android, which follows
            // the phone's configuration changes.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => 2.75;
    }

    /// <summary>The phone's system styles (Device.Styles keys) for labels.</summary>
    public sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var services = Device.PlatformServices;
            var resources = new ResourceDictionary();
            void Add(string key, NamedSize size) => resources[key] = new Style(typeof(Label))
            {
                Setters = { new Setter { Property = Label.FontSizeProperty, Value = services.GetNamedSize(size, typeof(Label), false) } }
            };
            Add(Device.Styles.TitleStyleKey, NamedSize.Title);
            Add(Device.Styles.SubtitleStyleKey, NamedSize.Subtitle);
            Add(Device.Styles.BodyStyleKey, NamedSize.Body);
            Add(Device.Styles.CaptionStyleKey, NamedSize.Caption);
            // Sizes come from GetNamedSize above, where Default falls to 14, rather than from the
            // phone theme's text appearances as in Forms Android.
            Add(Device.Styles.ListItemTextStyleKey, NamedSize.Default);
            Add(Device.Styles.ListItemDetailTextStyleKey, NamedSize.Small);
            return resources;
        }
    }
}
