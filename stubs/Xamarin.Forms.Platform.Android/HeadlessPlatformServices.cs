// Stand-in for the Android platform services of Xamarin.Forms.Platform.Android (Device.PlatformServices,
// Device.Info, the ticker and the system resources), without a screen: the main thread is the
// Android.OS main looper, the display is the stand-in phone's (1080 x 2340 pixels, density 3)
// or a desktop host's window (1280 x 800 pixels, density 1, see Forms.SetDesktop), and sizes are measured from text length and font size.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient s_http = new HttpClient();

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// Always Light here; on Android, Xamarin.Forms reports Dark when the system night mode is
        /// on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>
        /// Reports macOS on a desktop host, where the Android platform always reports Android.
        /// </summary>
        public string RuntimePlatform => Forms.IsDesktop ? Device.macOS : Device.Android;

        public void BeginInvokeOnMainThread(Action action) => new Handler(Looper.MainLooper).Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>Android's sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) || typeof(SearchBar).IsAssignableFrom(targetElementType))
                        return 18;
                    return 14;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        /// <summary>Android has no named system colours for Xamarin.Forms to look up.</summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new FolderStorage(Path.Combine(global::Android.App.Application.Context.FilesDir.AbsolutePath, "IsolatedStorage"));

        public void OpenUriAction(Uri uri) =>
            (Forms.Context ?? global::Android.App.Application.Context).StartActivity(
                new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString())));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var handler = new Handler(Looper.MainLooper);
            var delay = (long)interval.TotalMilliseconds;
            Action tick = null;
            tick = () =>
            {
                if (callback())
                    handler.PostDelayed(tick, delay);
            };
            handler.PostDelayed(tick, delay);
        }

        public void QuitApplication() => Console.WriteLine("[forms] QuitApplication: the Android platform does not quit an app");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            NativeMeasure.Measure(view, widthConstraint, heightConstraint);

        /// <summary>Xamarin.Forms' file cache in a folder of the app's private storage.</summary>
        sealed class FolderStorage : IIsolatedStorageFile
        {
            readonly string _root;

            public FolderStorage(string root)
            {
                _root = root;
                Directory.CreateDirectory(root);
            }

            string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>The stand-in phone's display, upright, or the desktop window.</summary>
    internal sealed class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Stays Portrait here; on a phone it follows the rotation.
        /// </summary>
        public HeadlessDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;

        public override Size PixelScreenSize => Forms.IsDesktop ? new Size(1280, 800) : new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => Forms.IsDesktop ? 1 : 3;
    }

    /// <summary>Animation frames: while enabled, a frame signal every 16 ms on the main looper.</summary>
    internal sealed class HeadlessTicker : Ticker
    {
        readonly object _lock = new object();
        Timer _timer;
        bool _posted;

        protected override void EnableTimer()
        {
            lock (_lock)
                _timer ??= new Timer(_ => Tick(), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        void Tick()
        {
            lock (_lock)
            {
                if (_posted)
                    return;
                _posted = true;
            }
            new Handler(Looper.MainLooper).Post(() =>
            {
                lock (_lock)
                    _posted = false;
                SendSignals(-1);
            });
        }
    }

    /// <summary>The Device.Styles text styles, with Android's text sizes.</summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = TextStyle(22);
            resources[Device.Styles.SubtitleStyleKey] = TextStyle(18);
            resources[Device.Styles.BodyStyleKey] = TextStyle(14);
            resources[Device.Styles.CaptionStyleKey] = TextStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = TextStyle(18);
            resources[Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14);
            return resources;
        }

        static Style TextStyle(double fontSize) =>
            new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
    }
}
