// Stand-in for Xamarin.Forms.Platform.Android (Forms.Init): Xamarin.Forms' platform services on the phone's main thread, screen and dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static readonly object Subscriber = new object();
        private static PhoneDeviceInfo _info;
        private static bool _alertsHooked;

        public static bool IsInitialized { get; private set; }

        internal static Context Context { get; private set; }

        /// <summary>
        /// Sets Xamarin.Forms' platform services (main thread, timers, ticker, named sizes, assemblies), Device.Info (the
        /// phone's screen), the system styles, registers the [ExportRenderer]s of the loaded assemblies, and answers
        /// DisplayAlert with a prompt on the phone.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            // Always Phone in this stub, whereas Xamarin.Forms on Android picks Tablet when the
            // screen's smallest width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = _info ??= new PhoneDeviceInfo();
            if (activity is Android.App.Activity a) OnOrientationChanged(a);
            DependencyService.Register<ISystemResourcesProvider, PhoneSystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            if (!_alertsHooked)
            {
                _alertsHooked = true;
                MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, OnAlert);
            }

            IsInitialized = true;
        }

        private static async void OnAlert(Page sender, AlertArguments arguments)
        {
            // Android's dialog puts the negative (cancel) button before the positive (accept) one.
            var buttons = new[] { arguments.Cancel, arguments.Accept }.Where(b => b != null).ToArray();
            var answer = await PhoneSystem.Ask(arguments.Title, arguments.Message, buttons.Length == 0 ? new[] { "OK" } : buttons);
            PhoneSystem.Post(() => arguments.SetResult(arguments.Accept != null && answer == arguments.Accept));
        }

        internal static void OnOrientationChanged(Android.App.Activity activity)
        {
            if (_info == null || activity != PhoneSystem.CurrentActivity && PhoneSystem.CurrentActivity != null) return;
            _info.CurrentOrientation = activity.RequestedOrientation == ScreenOrientation.Landscape ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            _info.Refresh();
        }

        private sealed class PhoneDeviceInfo : DeviceInfo
        {
            private bool Landscape => CurrentOrientation == DeviceOrientation.Landscape;

            /// <summary>
            /// Pixels equal scaled units here because ScalingFactor is fixed at 1, whereas
            /// Xamarin.Forms on Android multiplies by the display density.
            /// </summary>
            public override Size PixelScreenSize => ScaledScreenSize;

            public override Size ScaledScreenSize => Landscape
                ? new Size(PhoneSystem.ScreenHeight, PhoneSystem.ScreenWidth)
                : new Size(PhoneSystem.ScreenWidth, PhoneSystem.ScreenHeight);

            public override double ScalingFactor => 1;

            public void Refresh()
            {
                OnPropertyChanged(nameof(ScaledScreenSize));
                OnPropertyChanged(nameof(PixelScreenSize));
            }
        }
    }

    /// <summary>The device styles (Device.Styles) as Android sizes them.</summary>
    internal sealed class PhoneSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style LabelStyle(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(24),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                [Device.Styles.BodyStyleKey] = LabelStyle(14),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
            };
        }
    }

    internal sealed class PhonePlatformServices : IPlatformServices
    {
        private static readonly HashSet<Timer> Timers = new HashSet<Timer>();
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !PhoneSystem.IsMainThread;

        /// <summary>
        /// Always Light in this stub, whereas Xamarin.Forms on Android reports Dark while the
        /// system's night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => PhoneSystem.Post(action);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using var md5 = MD5.Create();
            return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's text sizes in sp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 14,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => targetElementType == typeof(Button) ? 14 : targetElementType == typeof(Entry) || targetElementType == typeof(Editor) ? 18 : 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (!PhoneSystem.HasInternet && !uri.IsLoopback) throw new HttpRequestException("Unable to resolve host: no network");
            var response = await Http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppFiles(Path.Combine(PhoneSystem.PackageDataDir, "files"));

        /// <summary>
        /// Only shows a notice in this stub, whereas Xamarin.Forms on Android starts an activity to
        /// view the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => PhoneSystem.Show($"Browser: {uri}");

        /// <summary>Calls back on the main thread after each interval until the callback returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => PhoneSystem.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                {
                    lock (Timers) Timers.Remove(timer);
                    timer.Dispose();
                }
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (Timers) Timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Android.OS.Process.KillProcess(Android.OS.Process.MyPid());

        /// <summary>What a native view would measure: text views by their text and font size, touch targets at least 48 dp high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = view switch
            {
                Label l => l.FormattedText?.ToString() ?? l.Text,
                Button b => b.Text,
                Entry e => string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text,
                Editor e => e.Text,
                Picker p => p.SelectedItem?.ToString() ?? p.Title,
                _ => null,
            };
            if (view is Switch) return new SizeRequest(new Size(52, 32));
            if (text == null && !(view is InputView) && !(view is Button) && !(view is Picker)) return new SizeRequest(new Size(0, 0));

            // This is an estimate, not a native measurement. For a Button reading "Hello" at size
            // 14, a character is 7.7 wide, so the text is 38.5 wide on one row 16.8 high. With
            // padding the Button asks for 70.5 by 48.
            var fontSize = view.GetType().GetProperty("FontSize")?.GetValue(view) as double? ?? 14;
            var charWidth = fontSize * 0.55;
            var lineHeight = fontSize * 1.2;
            var lines = (text ?? string.Empty).Split('\n');
            var widest = lines.Max(l => l.Length) * charWidth;
            var width = double.IsInfinity(widthConstraint) ? widest : Math.Min(widest, widthConstraint);
            var rows = width <= 0 ? lines.Length : lines.Sum(l => Math.Max(1, (int)Math.Ceiling(l.Length * charWidth / width)));
            var height = rows * lineHeight;
            if (!(view is Label))
            {
                width += 32;
                height = Math.Max(48, height + 16);
            }

            return new SizeRequest(new Size(width, height));
        }

        private sealed class PhoneTicker : Ticker
        {
            private Timer _timer;
            private int _pending;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ =>
                {
                    // One frame at a time: a slow main thread skips frames rather than queueing them.
                    if (Interlocked.Exchange(ref _pending, 1) == 0) PhoneSystem.Post(() => { _pending = 0; SendSignals(); });
                }, null, 0, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>The app's private files folder.</summary>
        private sealed class AppFiles : IIsolatedStorageFile
        {
            private readonly string _root;

            public AppFiles(string root) => _root = root;

            private string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(_root);
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }
}
