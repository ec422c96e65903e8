// Stands in for Xamarin.Forms.Platform.Android (what Forms.Init does on a phone): the platform
// services Xamarin.Forms asks for, a phone's device info, the system resources, timers and an
// animation ticker, all on the UI loop.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Zalraria.Platform
{
    public static class FormsPlatform
    {
        /// <summary>Forms.Init's part; call on the UI loop.</summary>
        public static void Init(UiLoop loop)
        {
            Device.PlatformServices = new PlatformServices(loop);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            // As Forms.Init: the loaded assemblies' [Dependency] services (Xamarin.Forms.Xaml's
            // resource loader, for <ResourceDictionary Source>) and style sheets.
            GC.KeepAlive(typeof(Xamarin.Forms.Xaml.Extensions));
            Registrar.RegisterAll(new Type[0]);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly UiLoop _loop;
        public PlatformServices(UiLoop loop) => _loop = loop;

        public bool IsInvokeRequired => !_loop.IsLoopThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => _loop.Post(_ => action(), null);
        public Ticker CreateTicker() => new InstantTicker(_loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public Color GetNamedColor(string name) => Color.Default;
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        // Android's sizes (sp) for the named font sizes, in NamedSize's order.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            new double[] { 14, 10, 12, 16, 20, 14, 24, 22, 18, 12 }[(int)size];

        // A native view's size: a line of text, or a 40-high box, within the constraints.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 200), Math.Min(heightConstraint, view is Label ? 20 : 40)));

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Post(__ =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore();
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException("no image downloads here");
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[abrir] {uri}");
        public void QuitApplication() => Console.WriteLine("[la app se cerraría]");
    }

    // Animations end at once: each signal moves them to their end. A repeating one runs a round per
    // tick, a tick every half second, so it never keeps the loop busy.
    class InstantTicker : Ticker
    {
        readonly UiLoop _loop;
        bool _enabled;
        Timer _timer;

        public InstantTicker(UiLoop loop) => _loop = loop;
        protected override void EnableTimer() { _enabled = true; _loop.Post(_ => Tick(), null); }
        protected override void DisableTimer() => _enabled = false;

        void Tick()
        {
            for (int i = 0; i < 10 && _enabled; i++) SendSignals(1_000_000L);
            _timer?.Dispose();
            if (_enabled) _timer = new Timer(_ => _loop.Post(__ => { if (_enabled) Tick(); }, null), null, 500, Timeout.Infinite);
        }
    }

    class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2160);
        public override Size ScaledScreenSize => new Size(Screen.Width, Screen.Height);
        public override double ScalingFactor => 1080 / Screen.Width;
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // The app's isolated storage: the folder "forms" in the app's data folder (ZALRARIA_DATA, as the other stand-ins).
    class FolderStore : IIsolatedStorageFile
    {
        static readonly string Root = Path.Combine(Environment.GetEnvironmentVariable("ZALRARIA_DATA") is string d && d != ""
            ? d : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalraria"), "forms");

        static string Full(string path) => Path.Combine(Root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
