// Stand-in for Mono.Android (Android.Content, Android.Content.PM): Context, broadcasts and receivers, Intent, ContentResolver, PackageManager.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";

        public string PackageName => AppManifest.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        /// <summary>Registers the receiver for broadcasts whose action the filter names; they arrive on the main thread.</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            // Android returns the current sticky broadcast that matches the filter, if there is
            // one; this stub always returns null, so a caller cannot read the adapter state from
            // the return value.
            Broadcasts.Register(this, receiver, filter);
            return null;
        }

        /// <summary>Removes every registration of the receiver; throws ArgumentException if it has none.</summary>
        public void UnregisterReceiver(BroadcastReceiver receiver) => Broadcasts.Unregister(receiver);

        public void SendBroadcast(Intent intent) => Broadcasts.Send(intent);

        /// <summary>Starts an activity of this app by type: it is created and its OnCreate runs on the main thread.</summary>
        public void StartActivity(Type type)
        {
            if (type == null || !typeof(Activity).IsAssignableFrom(type)) throw new ActivityNotFoundException($"Unable to find explicit activity class {type}");
            PhoneSystem.StartActivity(type, new Intent { Component = type }, this as Activity);
        }

        /// <summary>Starts another app's activity; what it would show appears on the phone as a notice.</summary>
        public void StartActivity(Intent intent)
        {
            // Only a view intent with data, given directly or inside a chooser, is handled; any
            // other intent throws ActivityNotFoundException where Android would start the matching
            // activity, and even a view intent only shows a notice instead of opening an app.
            var shown = intent.Action == Intent.ActionChooser ? intent.ChooserTarget : intent;
            if (shown?.Action != Intent.ActionView || shown.Data == null) throw new ActivityNotFoundException($"No Activity found to handle {intent}");
            var title = intent.Action == Intent.ActionChooser ? intent.GetStringExtra(Intent.ExtraTitle) : "View";
            PhoneSystem.Show($"{title}: {shown.Data} ({shown.Type})");
        }

        /// <summary>
        /// Any name but the Bluetooth service gives null in this stub, unlike Android, which
        /// returns a manager for each known system service name.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
            => name == BluetoothService ? new BluetoothManager() : null;

        /// <summary>The app's folder of the given type on the phone's shared storage, created if missing.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(PhoneSystem.ExternalDir, "Android", "data", PackageName, "files");
            if (!string.IsNullOrEmpty(type)) dir = Path.Combine(dir, type);
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public Permission CheckSelfPermission(string permission) => RuntimePermissions.Check(permission);
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        /// <summary>
        /// The filter holds a single action and nothing else here, whereas an Android IntentFilter
        /// can hold several actions plus categories, data types and schemes.
        /// </summary>
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        NoHistory = 0x40000000,
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        internal const string ActionChooser = "android.intent.action.CHOOSER";

        private readonly ConcurrentDictionary<string, object> _extras = new ConcurrentDictionary<string, object>();

        internal Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        internal string Type { get; private set; }
        internal string Package { get; private set; }
        internal Type Component { get; set; }
        internal Intent ChooserTarget { get; private set; }
        internal ActivityFlags Flags { get; private set; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser) { ChooserTarget = target };
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        /// <summary>
        /// The category is ignored in this stub; Android stores it on the intent and uses it when
        /// matching activities.
        /// </summary>
        public Intent AddCategory(string category) => this;

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        internal Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        /// <summary>Limits the broadcast to receivers of the given app.</summary>
        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, short value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        private Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        // As in Android, an extra of another type reads as the default.
        public int GetIntExtra(string name, int defaultValue) => _extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public short GetShortExtra(string name, short defaultValue) => _extras.TryGetValue(name, out var v) && v is short s ? s : defaultValue;

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var v) ? v as string : null;

        public IParcelable GetParcelableExtra(string name) => _extras.TryGetValue(name, out var v) ? v as IParcelable : null;

        public override string ToString() => $"Intent {{ act={Action}{(Data != null ? " dat=" + Data : "")}{(Type != null ? " typ=" + Type : "")} }}";
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal DialogClickEventArgs(int which) => Which = which;

        /// <summary>-1 for the positive button, -2 for the negative one.</summary>
        public int Which { get; }
    }

    /// <summary>Opens content:// and file:// URIs: files shared through a FileProvider and documents the picker created.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        private static readonly ConcurrentDictionary<string, string> Files = new ConcurrentDictionary<string, string>();

        internal static Android.Net.Uri Publish(string uri, string path)
        {
            Files[uri] = path;
            return Android.Net.Uri.Parse(uri);
        }

        /// <summary>mode "r", "w" (truncates), "wa" (appends) or "rw".</summary>
        public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
        {
            var text = uri?.ToString() ?? throw new ArgumentNullException(nameof(uri));
            string path;
            if (text.StartsWith("file://", StringComparison.Ordinal)) path = new System.Uri(text).LocalPath;
            else if (!Files.TryGetValue(text, out path)) throw new FileNotFoundException($"No content provider: {text}");

            // The "wt" and "rwt" modes Android accepts are rejected here with ArgumentException.
            var stream = mode switch
            {
                "r" => new FileStream(path, FileMode.Open, FileAccess.Read),
                "w" => new FileStream(path, FileMode.Create, FileAccess.Write),
                "wa" => new FileStream(path, FileMode.Append, FileAccess.Write),
                "rw" => new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite),
                _ => throw new ArgumentException($"Bad mode: {mode}", nameof(mode)),
            };
            return new ParcelFileDescriptor(new Java.IO.FileDescriptor(stream));
        }

        /// <summary>The system's save picker: the user confirms a name in the phone's Documents folder or cancels.</summary>
        internal static async void PickDocument(Activity caller, Intent intent, int requestCode)
        {
            var name = intent.GetStringExtra(Intent.ExtraTitle) ?? "untitled";
            var answer = await PhoneSystem.Ask("Save to Documents", name, "Cancel", "Save");
            if (answer != "Save")
            {
                caller.DeliverResult(requestCode, Result.Canceled, null);
                return;
            }

            var dir = Path.Combine(PhoneSystem.ExternalDir, "Documents");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            // An existing document of the same name is overwritten with an empty file, whereas
            // Android's picker gives the new document a unique name instead.
            File.WriteAllBytes(path, new byte[0]);
            var uri = Publish("content://com.android.externalstorage.documents/document/primary%3ADocuments%2F" + System.Uri.EscapeDataString(name), path);
            caller.DeliverResult(requestCode, Result.Ok, new Intent().SetData(uri));
        }
    }

    /// <summary>The registered receivers of the running app and delivery of broadcasts to them.</summary>
    internal static class Broadcasts
    {
        private static readonly List<(Context context, BroadcastReceiver receiver, string action)> Registrations = new List<(Context, BroadcastReceiver, string)>();

        /// <summary>A filter the receiver already has is not added again (Android logs "already registered").</summary>
        public static void Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Registrations)
            {
                if (!Registrations.Contains((context, receiver, filter.Action))) Registrations.Add((context, receiver, filter.Action));
            }
        }

        public static void Clear()
        {
            lock (Registrations) Registrations.Clear();
        }

        public static void Unregister(BroadcastReceiver receiver)
        {
            lock (Registrations)
            {
                if (Registrations.RemoveAll(r => r.receiver == receiver) == 0) throw new ArgumentException($"Receiver not registered: {receiver}");
            }
        }

        /// <summary>Each matching registration gets the intent once, on the main thread, if still registered then.</summary>
        public static void Send(Intent intent)
        {
            if (intent.Package != null && intent.Package != AppManifest.PackageName) return;
            List<(Context context, BroadcastReceiver receiver, string action)> matches;
            lock (Registrations) matches = Registrations.Where(r => r.action == intent.Action).ToList();
            foreach (var match in matches)
            {
                PhoneSystem.Post(() =>
                {
                    bool stillRegistered;
                    lock (Registrations) stillRegistered = Registrations.Contains(match);
                    if (stillRegistered) match.receiver.OnReceive(match.context, intent);
                });
            }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Locale = 0x4,
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Permissions = 0x1000,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }

        /// <summary>The uses-permission names of the manifest; filled when asked with PackageInfoFlags.Permissions.</summary>
        public IList<string> RequestedPermissions { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager()
        {
        }

        /// <summary>Only this app is installed on the phone; any other name throws NameNotFoundException.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // Only the app's own package is known in this stub, so asking about any other
            // installed app throws NameNotFoundException, where Android would return its details.
            if (packageName != AppManifest.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo
            {
                PackageName = AppManifest.PackageName,
                VersionName = AppManifest.VersionName,
                LongVersionCode = AppManifest.VersionCode,
                RequestedPermissions = (flags & PackageInfoFlags.Permissions) != 0 ? AppManifest.UsesPermissions.ToList() : null,
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}
