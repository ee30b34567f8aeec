// Stand-in for Android's package manager records: what the installed app's AndroidManifest.xml declares, and the runtime-permission answers the system keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;

namespace Android.Host
{
    internal static class AppManifest
    {
        private static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        private static XDocument _doc;
        private static string _loadedFrom;

        private static XElement Root
        {
            get
            {
                var path = PhoneSystem.ManifestPath ?? throw new InvalidOperationException("PhoneSystem.ManifestPath is not set");
                if (_doc == null || _loadedFrom != path)
                {
                    _doc = XDocument.Load(path);
                    _loadedFrom = path;
                }

                return _doc.Root;
            }
        }

        public static string PackageName => (string)Root.Attribute("package");

        public static string VersionName => (string)Root.Attribute(A + "versionName");

        public static long VersionCode => long.TryParse((string)Root.Attribute(A + "versionCode"), out var code) ? code : 0;

        /// <summary>The application label, or the package name when the label is a resource reference or absent.</summary>
        public static string Label
        {
            get
            {
                try
                {
                    var label = (string)Root.Element("application")?.Attribute(A + "label");
                    return string.IsNullOrEmpty(label) || label.StartsWith("@") ? PackageName : label;
                }
                catch (Exception)
                {
                    return "The app";
                }
            }
        }

        public static IEnumerable<string> UsesPermissions
            => Root.Elements("uses-permission").Select(e => (string)e.Attribute(A + "name")).Where(n => n != null);

        public static bool Declares(string permission) => UsesPermissions.Contains(permission);

        public static IEnumerable<string> ProviderAuthorities
            => Root.Descendants("provider").SelectMany(p => ((string)p.Attribute(A + "authorities") ?? string.Empty).Split(';'))
                .Select(a => a.Replace("${applicationId}", PackageName));
    }

    /// <summary>Runtime ("dangerous") permissions: granted only by the user, answers kept in the data folder.</summary>
    internal static class RuntimePermissions
    {
        private static readonly object Gate = new object();

        // Runtime permissions the platform knows, with the API level that introduced them and the group whose
        // question the dialog asks.
        private static readonly Dictionary<string, (int since, string question)> Known = new Dictionary<string, (int, string)>
        {
            ["android.permission.BLUETOOTH_SCAN"] = (31, "find, connect to, and determine the relative position of nearby devices"),
            ["android.permission.BLUETOOTH_CONNECT"] = (31, "find, connect to, and determine the relative position of nearby devices"),
            ["android.permission.ACCESS_FINE_LOCATION"] = (23, "access this device's location"),
            ["android.permission.ACCESS_COARSE_LOCATION"] = (23, "access this device's location"),
            ["android.permission.READ_EXTERNAL_STORAGE"] = (23, "access photos and media on your device"),
            ["android.permission.WRITE_EXTERNAL_STORAGE"] = (23, "access photos and media on your device"),
        };

        private static string StorePath => Path.Combine(PhoneSystem.SystemDir, "runtime-permissions.txt");

        /// <summary>permission → "granted" or the number of times the user denied it.</summary>
        private static Dictionary<string, string> Load()
        {
            if (!File.Exists(StorePath)) return new Dictionary<string, string>();
            return File.ReadAllLines(StorePath).Select(l => l.Split(' ')).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
        }

        private static void Save(Dictionary<string, string> answers)
        {
            Directory.CreateDirectory(PhoneSystem.SystemDir);
            File.WriteAllLines(StorePath, answers.Select(kv => kv.Key + " " + kv.Value));
        }

        private static bool IsRuntime(string permission) => Known.TryGetValue(permission, out var k) && PhoneSystem.SdkInt >= k.since;

        private static int Denials(Dictionary<string, string> answers, string permission)
            => answers.TryGetValue(permission, out var v) && int.TryParse(v, out var n) ? n : 0;

        public static Permission Check(string permission)
        {
            // A permission newer than the phone's Android, or not declared, is never granted.
            if (!AppManifest.Declares(permission) || (Known.TryGetValue(permission, out var k) && PhoneSystem.SdkInt < k.since)) return Permission.Denied;
            if (!IsRuntime(permission)) return Permission.Granted;
            lock (Gate) return Load().TryGetValue(permission, out var v) && v == "granted" ? Permission.Granted : Permission.Denied;
        }

        public static bool ShouldShowRationale(string permission)
        {
            if (!IsRuntime(permission) || Check(permission) == Permission.Granted) return false;
            // Rationale here is shown only after exactly one denial, at every SdkInt; on Android
            // below API level 30 it stays true after each denial until the user ticks "Don't ask
            // again".
            lock (Gate) return Denials(Load(), permission) == 1;
        }

        /// <summary>
        /// One dialog per question for the permissions still to grant; none for permissions already granted,
        /// undeclared, unknown to this Android version, or denied twice (Android then stops asking).
        /// </summary>
        public static async void Request(Activity activity, string[] permissions, int requestCode)
        {
            var label = AppManifest.Label;
            var asked = new HashSet<string>();
            foreach (var group in permissions.Where(p => IsRuntime(p) && AppManifest.Declares(p) && Check(p) != Permission.Granted).GroupBy(p => Known[p].question))
            {
                int denials;
                lock (Gate) denials = group.Max(p => Denials(Load(), p));
                // Two denials stop the dialog at every SdkInt in this stub, unlike Android below
                // API level 30, which keeps asking until the user ticks "Don't ask again".
                if (denials >= 2) continue;
                var answer = await PhoneSystem.Ask(string.Empty, $"Allow {label} to {group.Key}?", "Allow", "Don't allow");
                lock (Gate)
                {
                    var answers = Load();
                    foreach (var p in group)
                    {
                        answers[p] = answer == "Allow" ? "granted" : (Denials(answers, p) + 1).ToString();
                    }

                    Save(answers);
                }
            }

            activity.DeliverPermissionsResult(requestCode, permissions, permissions.Select(Check).ToArray());
        }
    }
}
