// Stand-in for the phone: the handset itself. Sets up the Android stand-in, starts the head's launcher activity, runs the main thread and carries out the user's commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Android.Host;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace Phone
{
    /// <summary>A command the phone could not carry out (no such button, no such field...).</summary>
    public sealed class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    /// <summary>
    /// The phone. <see cref="Start"/> it once per process (the Android stand-in is static), then give it the
    /// user's commands with <see cref="Run"/>; <see cref="Screen"/> is what it shows, as text.
    /// </summary>
    public sealed class Device : IDisposable
    {
        /// <summary>Pixels per dp (a 420 dpi phone).</summary>
        public const double Density = 2.625;

        private readonly PhoneOptions _options;
        private readonly ScreenReader _reader;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly object _shownLock = new object();
        private Thread _mainThread;
        private string _lastShown;

        private Device(PhoneOptions options)
        {
            _options = options;
            _reader = new ScreenReader(options.ScreenWidth, options.ScreenHeight, Density);
        }

        /// <summary>The head assembly that was launched.</summary>
        public Assembly Head { get; private set; }

        public bool HasExited => PhoneSystem.HasExited;

        /// <summary>Switches the phone on, starts the head's launcher activity and waits for the app to settle.</summary>
        public static Device Start(PhoneOptions options)
        {
            var device = new Device(options ?? new PhoneOptions());
            device.Boot();
            return device;
        }

        private void Boot()
        {
            Head = LoadHead(_options.Head);
            if (_options.DataDir != null) PhoneSystem.DataDir = Path.GetFullPath(_options.DataDir);
            Directory.CreateDirectory(PhoneSystem.DataDir);
            PhoneSystem.ManifestPath = _options.Manifest ?? FindNear(Head, "AndroidManifest.xml", "Properties/AndroidManifest.xml");
            PhoneSystem.AssetsDir = _options.Assets ?? FindNear(Head, "Assets");
            PhoneSystem.BarometerHectopascals = _options.Barometer;
            PhoneSystem.HasInternet = _options.Internet;
            PhoneSystem.ScreenWidth = _options.ScreenWidth / Density;
            PhoneSystem.ScreenHeight = _options.ScreenHeight / Density;
            PhoneSystem.BluetoothOn = _options.Bluetooth;
            foreach (var file in _options.Meters)
            {
                var meter = SADPmini.Meter.Load(file);
                PhoneSystem.AddBluetoothDevice(meter.Name, meter.Address, meter.Paired, meter.Connect);
            }

            _mainThread = new Thread(() => PhoneSystem.RunMainLoop(_stop.Token)) { IsBackground = true, Name = "main" };
            _mainThread.Start();
            PhoneSystem.Launch(Head);
            Settle();
        }

        #region Screen

        /// <summary>What the phone shows now, as an "=== screen ===" block of indented lines.</summary>
        public string Screen => Look().Text;

        /// <summary>The screen if it differs from the one last returned by Run, Poll or Start; else null.</summary>
        public string Poll()
        {
            var text = Screen;
            lock (_shownLock)
            {
                if (text == _lastShown) return null;
                _lastShown = text;
                return text;
            }
        }

        private ScreenShot Look()
        {
            if (PhoneSystem.HasExited) return _reader.Read();
            return OnMain(() => _reader.Read());
        }

        /// <summary>Waits until the main thread has been idle and the screen unchanged for ~300 ms (at most 15 s).</summary>
        public void Settle()
        {
            var clock = Stopwatch.StartNew();
            var quietSince = TimeSpan.Zero;
            string last = null;
            while (!PhoneSystem.HasExited && clock.Elapsed < TimeSpan.FromSeconds(15))
            {
                var before = clock.Elapsed;
                string text;
                try { text = Screen; }
                catch (PhoneException) { text = null; }
                bool busy = clock.Elapsed - before > TimeSpan.FromMilliseconds(100);
                if (busy || text == null || text != last)
                {
                    last = text;
                    quietSince = clock.Elapsed;
                }
                else if (clock.Elapsed - quietSince >= TimeSpan.FromMilliseconds(300))
                {
                    break;
                }
                Thread.Sleep(50);
            }
        }

        #endregion

        #region Commands

        /// <summary>Carries out one command line, lets the app settle and returns the screen. Throws PhoneException when it cannot.</summary>
        public string Run(string command)
        {
            var words = Tokenize(command);
            if (words.Count == 0) return Shown(Screen);
            var verb = words[0].ToLowerInvariant();
            var rest = words.Skip(1).ToList();
            if (PhoneSystem.HasExited && verb != "wait" && verb != "quit")
                throw new PhoneException("the app has closed");
            // Notices are shown like toasts: with the screen after the command that brought them, gone at the next action.
            if (verb != "wait") PhoneSystem.ClearNotices();
            switch (verb)
            {
                case "tap": Tap(string.Join(" ", rest)); break;
                case "type": Type(rest); break;
                case "pick": Pick(rest); break;
                case "toggle": Toggle(string.Join(" ", rest)); break;
                case "touch": Touch(rest); break;
                case "swipe": Swipe(string.Join(" ", rest)); break;
                case "png": Png(string.Join(" ", rest)); break;
                case "back": PhoneSystem.Back(); break;
                case "wait":
                    if (rest.Count != 1 || !double.TryParse(rest[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                        throw new PhoneException("usage: wait SECONDS");
                    // The screen is drawn on while the user waits, so a page put on it meanwhile appears then.
                    for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromSeconds(seconds); Thread.Sleep(100))
                    {
                        try { Look(); }
                        catch (PhoneException) { }
                    }
                    break;
                case "quit": Dispose(); return "";
                default: throw new PhoneException("unknown command '" + verb + "'");
            }
            Settle();
            return Shown(Screen);
        }

        private string Shown(string text)
        {
            lock (_shownLock) _lastShown = text;
            return text;
        }

        private void Tap(string text)
        {
            if (text.Length == 0) throw new PhoneException("usage: tap TEXT");
            var shown = Look().Reachable.Where(t => t.Tap != null || t.Kind == "Label").ToList();
            var n = Norm(text);
            var target = shown.FirstOrDefault(t => Norm(t.Text) == n)
                ?? shown.FirstOrDefault(t => t.Tap != null && Norm(t.Text).Contains(n))
                ?? throw new PhoneException("nothing to tap shows '" + text + "'");
            if (target.Tap == null) throw new PhoneException("'" + target.Text + "' does not respond to a tap");
            if (!target.Enabled) throw new PhoneException("'" + target.Text + "' is disabled");
            RunApp(target.Tap);
        }

        private void Type(List<string> words)
        {
            var (target, text) = Split(words, "type FIELD TEXT", "Entry", "Editor");
            RunApp(() =>
            {
                var input = (InputView)target.Element;
                if (input.MaxLength >= 0 && text.Length > input.MaxLength) text = text.Substring(0, input.MaxLength);
                SetFocused(input, true);
                input.Text = text;
                SetFocused(input, false);
            });
        }

        private void Pick(List<string> words)
        {
            var (target, item) = Split(words, "pick PICKER ITEM", "Picker");
            var picker = (Picker)target.Element;
            int index = OnMain(() =>
            {
                var items = picker.Items.ToList();
                int i = items.FindIndex(x => Norm(x) == Norm(item));
                if (i < 0) i = items.FindIndex(x => Norm(x).Contains(Norm(item)));
                return i;
            });
            if (index < 0) throw new PhoneException("the picker has no item '" + item + "'");
            RunApp(() => picker.SelectedIndex = index);
        }

        private void Toggle(string name)
        {
            var switches = Look().Reachable.Where(t => t.Kind == "Switch" || t.Kind == "CheckBox").ToList();
            var target = name.Length == 0 && switches.Count == 1
                ? switches[0]
                : FindOrNull(switches, name, FieldNames) ?? Find(switches, name, t => new[] { t.After }, "switch");
            if (!target.Enabled) throw new PhoneException("the switch '" + name + "' is disabled");
            RunApp(() =>
            {
                if (target.Element is Xamarin.Forms.Switch sw) sw.IsToggled = !sw.IsToggled;
                else if (target.Element is CheckBox box) box.IsChecked = !box.IsChecked;
            });
        }

        private void Touch(List<string> words)
        {
            if (words.Count != 2 || !float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                throw new PhoneException("usage: touch X Y");
            var (canvas, width, height) = TopCanvas();
            if (x < 0 || y < 0 || x >= width || y >= height)
                throw new PhoneException($"({x}, {y}) is outside the canvas ({width}x{height})");
            RunApp(() =>
            {
                canvas.SendTouch(SKTouchAction.Pressed, new SKPoint(x, y), 0, true);
                canvas.SendTouch(SKTouchAction.Released, new SKPoint(x, y), 0, false);
            });
        }

        /// <summary>A swipe across the top tab view: left shows the next tab, right the previous one.</summary>
        private void Swipe(string direction)
        {
            var step = direction == "left" ? 1 : direction == "right" ? -1 : 0;
            if (step == 0) throw new PhoneException("usage: swipe left|right");
            var shot = Look();
            if (shot.TabViews.Count == 0) throw new PhoneException("there is nothing to swipe on the screen");
            var top = shot.TabViews.Max(t => t.Layer);
            var tabs = shot.TabViews.First(t => t.Layer == top).View;
            var swiped = false;
            RunApp(() => swiped = tabs.Swipe(step));
            if (!swiped) throw new PhoneException("the view does not swipe " + direction);
        }

        private void Png(string file)
        {
            if (file.Length == 0) throw new PhoneException("usage: png FILE");
            var (canvas, width, height) = TopCanvas();
            var png = OnMain(() =>
            {
                using (var image = canvas.Paint(width, height))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    return data.ToArray();
            });
            var full = Path.GetFullPath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, png);
        }

        private (SKCanvasView, int, int) TopCanvas()
        {
            var shot = Look();
            if (shot.Canvases.Count == 0) throw new PhoneException("there is no canvas on the screen");
            var top = shot.Canvases.Max(c => c.Layer);
            var c0 = shot.Canvases.First(c => c.Layer == top);
            return (c0.View, c0.Width, c0.Height);
        }

        /// <summary>Splits "FIELD TEXT" where FIELD may be several words: the shortest leading words naming a field of one of the kinds.</summary>
        private (Target, string) Split(List<string> words, string usage, params string[] kinds)
        {
            if (words.Count < 1) throw new PhoneException("usage: " + usage);
            var fields = Look().Reachable.Where(t => kinds.Contains(t.Kind)).ToList();
            // Exact names before partial ones; the placeholder, the label before and the binding before the label after.
            foreach (bool loose in new[] { false, true })
            {
                foreach (var names in new Func<Target, IEnumerable<string>>[] { FieldNames, t => new[] { t.After } })
                {
                    for (int k = 1; k <= words.Count; k++)
                    {
                        var name = Norm(string.Join(" ", words.Take(k)));
                        var found = fields.FirstOrDefault(t => names(t).Any(n => loose ? Norm(n).Contains(name) : Norm(n) == name));
                        if (found == null) continue;
                        if (!found.Enabled) throw new PhoneException("'" + name + "' is disabled");
                        return (found, string.Join(" ", words.Skip(k)));
                    }
                }
            }
            throw new PhoneException("no " + string.Join("/", kinds) + " named '" + words[0] + "...' on the screen");
        }

        private static IEnumerable<string> FieldNames(Target t)
        {
            yield return t.Placeholder;
            yield return t.Before;
            yield return t.Binding;
            yield return t.Binding?.Split('.').Last();
        }

        private static Target Find(IEnumerable<Target> targets, string text, Func<Target, IEnumerable<string>> names, string what)
            => FindOrNull(targets, text, names) ?? throw new PhoneException("no " + what + " '" + text + "' on the screen");

        /// <summary>The first target with a name equal to text (ignoring case, spaces and a trailing ':' or '*'), else the first whose name contains it.</summary>
        private static Target FindOrNull(IEnumerable<Target> targets, string text, Func<Target, IEnumerable<string>> names)
        {
            var list = targets.ToList();
            var n = Norm(text);
            return list.FirstOrDefault(t => names(t).Any(x => Norm(x) == n))
                ?? list.FirstOrDefault(t => names(t).Any(x => x != null && Norm(x).Contains(n)));
        }

        private static string Norm(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return "\0";
            return string.Join(" ", s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Trim().TrimEnd(':', '*').Trim().ToLowerInvariant();
        }

        private static List<string> Tokenize(string line)
        {
            var words = new List<string>();
            if (line == null) return words;
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var ch in line.Trim())
            {
                if (ch == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (any) words.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else { current.Append(ch); any = true; }
            }
            if (any) words.Add(current.ToString());
            return words;
        }

        private static readonly FieldInfo IsFocusedKey = typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>Focus as the platform reports it (Focused/Unfocused events), the way a renderer sets it.</summary>
        private static void SetFocused(VisualElement element, bool focused)
        {
            if (IsFocusedKey?.GetValue(null) is BindablePropertyKey key)
                ((IElementController)element).SetValueFromRenderer(key, focused);
        }

        #endregion

        #region Main thread

        /// <summary>Runs f on the phone's main thread and waits for it; errors come back to the caller.</summary>
        private T OnMain<T>(Func<T> f)
        {
            if (PhoneSystem.IsMainThread) return f();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                PhoneSystem.Post(() =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                Wait(done);
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>Runs the user's action on the main thread as a touch would: an exception in app code crashes the app.</summary>
        private void RunApp(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                PhoneSystem.Post(() =>
                {
                    try { action(); }
                    finally { done.Set(); }
                });
                Wait(done);
            }
        }

        private static void Wait(ManualResetEventSlim done)
        {
            var clock = Stopwatch.StartNew();
            while (!done.Wait(50))
            {
                if (PhoneSystem.HasExited) throw new PhoneException("the app has closed");
                if (clock.Elapsed > TimeSpan.FromSeconds(20)) throw new PhoneException("the app is not responding (main thread busy for 20 s)");
            }
        }

        #endregion

        #region Head

        /// <summary>The head: the given .dll, or the assembly beside the phone that has an activity marked MainLauncher.</summary>
        private static Assembly LoadHead(string path)
        {
            if (path != null) return Assembly.LoadFrom(Path.GetFullPath(path));
            var self = typeof(Device).Assembly.Location;
            foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    var name = AssemblyName.GetAssemblyName(dll);
                    if (name.Name == "Mono.Android" || dll == self) continue;
                    var assembly = Assembly.Load(name);
                    if (!assembly.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android")) continue;
                    if (assembly.GetTypes().Any(t => typeof(Android.App.Activity).IsAssignableFrom(t)
                        && t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true))
                        return assembly;
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is ReflectionTypeLoadException || e is FileNotFoundException)
                {
                }
            }
            throw new PhoneException("no head beside the phone (an assembly with [Activity(MainLauncher = true)]); give one with --head");
        }

        /// <summary>A file or folder in the head project's own build output, beside the loaded head, or in the head's project folder.</summary>
        private static string FindNear(Assembly head, params string[] names)
        {
            var name = head.GetName().Name;
            var project = ProjectDir(name);
            var built = project == null || !Directory.Exists(Path.Combine(project, "bin")) ? null
                : Directory.EnumerateFiles(Path.Combine(project, "bin"), name + ".dll", SearchOption.AllDirectories)
                    .OrderByDescending(File.GetLastWriteTimeUtc).Select(Path.GetDirectoryName).FirstOrDefault();
            foreach (var dir in new[] { built, Path.GetDirectoryName(head.Location), project }.Where(d => d != null))
            {
                foreach (var file in names)
                {
                    var candidate = Path.Combine(dir, file);
                    if (File.Exists(candidate) || Directory.Exists(candidate)) return candidate;
                }
            }
            return null;
        }

        /// <summary>The folder of NAME.csproj, looked for under the first folder above the phone that holds a solution.</summary>
        private static string ProjectDir(string name)
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                if (d.GetFiles("*.sln").Length == 0) continue;
                // The solution's projects sit one or two folders down.
                return Directory.GetDirectories(d.FullName).SelectMany(sub => new[] { sub }.Concat(Directory.GetDirectories(sub)))
                    .FirstOrDefault(dir => File.Exists(Path.Combine(dir, name + ".csproj")));
            }
            return null;
        }

        #endregion

        public void Dispose()
        {
            _stop.Cancel();
        }
    }
}
