// Stand-in for Xamarin.Forms on Android (Xamarin.Forms.Platform.Android.dll): Forms.Init puts headless platform services in place; the renderer attribute.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Looper = Android.OS.Looper;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The activity given to Init.</summary>
        internal static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            // This stub sets no flags. Xamarin.Forms passes on whatever flags were given to
            // Forms.SetFlags before Init.
            Device.SetFlags(new string[0]);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    /// <summary>A 1080 x 2340 pixel phone screen at 420 dpi, held upright.</summary>
    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public HeadlessDeviceInfo() => CurrentOrientation = DeviceOrientation.Portrait;

        public override Size PixelScreenSize => new Size(1080, 2340);

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>The Device.Styles the platform supplies, in the named sizes below.</summary>
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var styles = new ResourceDictionary();
            void Add(string key, NamedSize size) =>
                styles[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = HeadlessPlatformServices.FontSize(size) } } };
            Add(Device.Styles.TitleStyleKey, NamedSize.Title);
            Add(Device.Styles.SubtitleStyleKey, NamedSize.Subtitle);
            Add(Device.Styles.BodyStyleKey, NamedSize.Body);
            Add(Device.Styles.CaptionStyleKey, NamedSize.Caption);
            Add(Device.Styles.ListItemTextStyleKey, NamedSize.Default);
            Add(Device.Styles.ListItemDetailTextStyleKey, NamedSize.Small);
            return styles;
        }
    }

    /// <summary>Xamarin.Forms' view of the phone: the UI thread is Android.OS.Looper.MainLooper, and nothing is drawn or measured by a native view.</summary>
    sealed class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// This stub fixes the theme at Light. On Android, Xamarin.Forms follows the system's night
        /// mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) =>
            Looper.MainLooper.PostDelayed(() => { if (callback()) StartTimer(interval, callback); }, interval);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// This stub ignores the element type and useOldSizes and returns the same fixed size for
        /// every element. On Android, Xamarin.Forms uses useOldSizes to pick between its older and
        /// newer size tables.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => FontSize(size);

        /// <summary>Fixed text sizes, in the platform's units.</summary>
        internal static double FontSize(NamedSize size)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>No native view measures here: text takes half its font size a character, on one line.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var (text, fontSize) = view is Label label ? (label.Text, label.FontSize)
                : view is Button button ? (button.Text, button.FontSize)
                : view is Entry entry ? (entry.Text ?? entry.Placeholder, entry.FontSize)
                : (null, 0d);
            var size = new Size(Math.Min(widthConstraint, (text?.Length ?? 0) * fontSize / 2), Math.Min(heightConstraint, fontSize * 1.2));
            return new SizeRequest(size);
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(global::Android.Content.Context.DataDirectory, "isolated"));

        /// <summary>Opening a link starts the viewer for it, as on Android.</summary>
        public void OpenUriAction(Uri uri) =>
            (Forms.Context ?? global::Android.App.Application.Context).StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri)));

        public void QuitApplication() => (Forms.Context as global::Android.App.Activity)?.Finish();
    }

    /// <summary>The app's store: a folder of this device.</summary>
    sealed class FolderStore : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStore(string root) => this.root = Directory.CreateDirectory(root).FullName;

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>
    /// Animations are off on this device, as with the animator duration scale at 0: Xamarin.Forms then takes them
    /// straight to their end. Should anything tick anyway, it ticks every 16 ms on the UI thread.
    /// </summary>
    sealed class LooperTicker : Ticker
    {
        Timer timer;

        public override bool SystemEnabled => false;

        protected override void EnableTimer() =>
            timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals(-1)), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
