// Stand-in for the Android system itself (the main looper, system dialogs, the launcher, the Bluetooth radio): the interface the phone program drives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;

namespace Android.Host
{
    /// <summary>A system dialog waiting for the user: a permission request, an AlertDialog, a Forms alert, the enable-Bluetooth request.</summary>
    public sealed class Prompt
    {
        private readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal Prompt(string title, string message, string[] buttons, bool cancelable = false)
        {
            Title = title ?? string.Empty;
            Message = message ?? string.Empty;
            Buttons = buttons;
            Cancelable = cancelable;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Back closes it without a button (an AlertDialog, cancelable unless its app says otherwise).</summary>
        public bool Cancelable { get; }
        internal Task<string> Task => _answer.Task;

        /// <summary>Presses a button (matched ignoring case); the prompt closes. Throws ArgumentException for a button it does not have.</summary>
        public void Answer(string button)
        {
            var chosen = Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"The prompt has no button '{button}'", nameof(button));
            if (PhoneSystem.RemovePrompt(this))
            {
                _answer.TrySetResult(chosen);
            }
        }

        /// <summary>Closes the prompt without a button; its answer is null.</summary>
        internal void Cancel()
        {
            if (PhoneSystem.RemovePrompt(this))
            {
                _answer.TrySetResult(null);
            }
        }

        public override string ToString() => $"{Title}: {Message} [{string.Join("] [", Buttons)}]";
    }

    public static class PhoneSystem
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static CancellationTokenSource ExitSource = new CancellationTokenSource();
        private static readonly object Gate = new object();
        private static readonly List<Prompt> PromptList = new List<Prompt>();
        private static readonly List<string> NoticeList = new List<string>();
        private static readonly List<Activity> Stack = new List<Activity>();
        private static int _mainThreadId = -1;

        #region Settings (set before Launch)

        /// <summary>The phone's data folder: app folders, preferences and permission answers live under it.</summary>
        public static string DataDir { get; set; } = Path.Combine(Path.GetTempPath(), "phone-data");

        /// <summary>The head's AndroidManifest.xml: package name, version, declared permissions and providers.</summary>
        public static string ManifestPath { get; set; }

        /// <summary>The folder that file:///android_asset/ maps to.</summary>
        public static string AssetsDir { get; set; }

        /// <summary>Build.VERSION.SdkInt.</summary>
        public static int SdkInt { get; set; } = 33;

        /// <summary>The barometer's reading; null means the phone has no barometer.</summary>
        public static double? BarometerHectopascals { get; set; }

        public static bool HasInternet { get; set; } = true;

        /// <summary>Screen size in dp (portrait); Device.Info swaps it in landscape.</summary>
        public static double ScreenWidth { get; set; } = 411;
        public static double ScreenHeight { get; set; } = 891;

        /// <summary>Build.MODEL and Build.MANUFACTURER.</summary>
        public static string Model { get; set; } = "sdk_gphone64_x86_64";
        public static string Manufacturer { get; set; } = "Google";

        /// <summary>The Bluetooth radio. Set before Launch it is the initial state; set later it is the user flipping the switch (state broadcasts follow).</summary>
        public static bool BluetoothOn
        {
            get => BluetoothAdapter.Radio.State == State.On;
            set => BluetoothAdapter.Radio.SetPower(value, announce: Stack.Count > 0);
        }

        #endregion

        #region Main thread

        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == _mainThreadId;

        /// <summary>Queues an action for the main thread. Dropped once the app has exited.</summary>
        public static void Post(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (HasExited) return;
            Queue.Add(action);
        }

        /// <summary>
        /// Runs the main looper on the calling thread until the token is cancelled or the app exits. Installs a
        /// SynchronizationContext, so awaits on the main thread continue there. An exception escaping a queued
        /// action crashes the app, as on Android: a notice "... has stopped" and Exited.
        /// </summary>
        public static void RunMainLoop(CancellationToken token)
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            try
            {
                using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, ExitSource.Token);
                while (!linked.IsCancellationRequested)
                {
                    Action action;
                    try
                    {
                        action = Queue.Take(linked.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }

                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Crash(e);
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => PhoneSystem.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }

                using var done = new ManualResetEventSlim();
                Exception error = null;
                PhoneSystem.Post(() =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait(ExitSource.Token);
                if (error != null) throw error;
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Runs on the main thread now if already there, else queues it.</summary>
        internal static void RunOnMain(Action action)
        {
            if (IsMainThread) action();
            else Post(action);
        }

        #endregion

        #region Prompts and notices

        /// <summary>Raised (on any thread) whenever a prompt, a notice or the current activity changes.</summary>
        public static event Action Changed;

        /// <summary>Shows a system dialog and completes with the text of the button the user presses.</summary>
        public static Task<string> Ask(string title, string message, params string[] buttons) => Ask(title, message, false, buttons);

        /// <summary>Like Ask; a cancelable prompt that back closes completes with null.</summary>
        internal static Task<string> Ask(string title, string message, bool cancelable, string[] buttons)
        {
            if (buttons == null || buttons.Length == 0) throw new ArgumentException("A prompt needs at least one button", nameof(buttons));
            var prompt = new Prompt(title, message, buttons.ToArray(), cancelable);
            lock (Gate) PromptList.Add(prompt);
            RaiseChanged();
            return prompt.Task;
        }

        /// <summary>Open prompts, oldest first.</summary>
        public static IReadOnlyList<Prompt> Prompts
        {
            get { lock (Gate) return PromptList.ToArray(); }
        }

        internal static bool RemovePrompt(Prompt prompt)
        {
            bool removed;
            lock (Gate) removed = PromptList.Remove(prompt);
            if (removed) RaiseChanged();
            return removed;
        }

        /// <summary>Puts a line on the phone's screen: what another app (browser, dialler, mail, viewer, share sheet) or a WebView shows.</summary>
        public static void Show(string text)
        {
            lock (Gate) NoticeList.Add(text);
            RaiseChanged();
        }

        public static IReadOnlyList<string> Notices
        {
            get { lock (Gate) return NoticeList.ToArray(); }
        }

        public static void ClearNotices()
        {
            lock (Gate) NoticeList.Clear();
            RaiseChanged();
        }

        internal static void RaiseChanged() => Changed?.Invoke();

        #endregion

        #region App lifecycle

        /// <summary>
        /// Starts the head's launcher activity (the one with [Activity(MainLauncher = true)]) on the main thread. After the
        /// app has exited, this starts a new process of it: no activities, receivers, prompts or notices remain, and
        /// RunMainLoop must be run again.
        /// </summary>
        public static void Launch(Assembly head)
        {
            if (HasExited) NewProcess();
            // As on Android, the app's documents folder (SpecialFolder.MyDocuments) is its internal files folder.
            var files = Path.Combine(PackageDataDir, "files");
            Directory.CreateDirectory(files);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            var type = head.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException($"{head.GetName().Name} has no activity with MainLauncher = true");
            StartActivity(type, new Intent("android.intent.action.MAIN"), null);
        }

        /// <summary>The activity on top of the app's task; null before launch and once the task is empty.</summary>
        public static Activity CurrentActivity
        {
            get { lock (Gate) return Stack.Count == 0 ? null : Stack[Stack.Count - 1]; }
        }

        /// <summary>The hardware back button: closes the newest prompt if it is cancelable, else the current activity's OnBackPressed, on the main thread.</summary>
        public static void Back()
        {
            var prompt = Prompts.LastOrDefault();
            if (prompt != null && prompt.Cancelable) prompt.Cancel();
            else Post(() => CurrentActivity?.PerformBackPressed());
        }

        /// <summary>Raised once when the app's process ends (Process.KillProcess or a crash).</summary>
        public static event Action Exited;

        public static bool HasExited { get; private set; }

        internal static void StartActivity(Type type, Intent intent, Activity caller)
        {
            Post(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                Activity leaving;
                lock (Gate)
                {
                    leaving = Stack.Count == 0 ? null : Stack[Stack.Count - 1];
                    Stack.Add(activity);
                }

                RaiseChanged();
                activity.PerformCreate(null);
                // An activity marked NoHistory is finished as soon as the user leaves it.
                if (leaving != null && !leaving.IsFinishing && leaving.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    leaving.Finish();
                }
            });
        }

        internal static void FinishActivity(Activity activity)
        {
            bool removed;
            lock (Gate) removed = Stack.Remove(activity);
            if (removed) RaiseChanged();
        }

        internal static void Exit()
        {
            lock (Gate)
            {
                if (HasExited) return;
                HasExited = true;
            }

            ExitSource.Cancel();
            BluetoothAdapter.Radio.ProcessDied();
            RaiseChanged();
            Exited?.Invoke();
        }

        private static void NewProcess()
        {
            while (Queue.TryTake(out _))
            {
            }

            lock (Gate)
            {
                Stack.Clear();
                PromptList.Clear();
                NoticeList.Clear();
                ExitSource = new CancellationTokenSource();
                HasExited = false;
            }

            Broadcasts.Clear();
        }

        private static void Crash(Exception e)
        {
            Console.Error.WriteLine(e);
            Show($"{AppManifest.Label} has stopped: {e.GetType().Name}: {e.Message}");
            Exit();
        }

        #endregion

        #region Bluetooth

        /// <summary>
        /// Puts a Bluetooth device in range. connect is called when the app opens an RFCOMM socket to it and returns a
        /// duplex stream to the device: what the app writes goes to the device, reads return the device's replies.
        /// Addresses are "XX:XX:XX:XX:XX:XX".
        /// </summary>
        public static void AddBluetoothDevice(string name, string address, bool bonded, Func<Stream> connect, short rssi = -60)
            => BluetoothAdapter.Radio.AddDevice(name, address, bonded, connect, rssi);

        #endregion

        internal static string PackageDataDir => Path.Combine(DataDir, "data", Application.Context.PackageName);

        internal static string ExternalDir => Path.Combine(DataDir, "storage", "emulated", "0");

        internal static string SystemDir => Path.Combine(DataDir, "system");
    }
}
