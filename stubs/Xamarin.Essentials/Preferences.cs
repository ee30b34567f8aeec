// Stand-in for Xamarin.Essentials (Preferences, Android): the app's shared preferences, kept in an XML file in the phone's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Host;

namespace Xamarin.Essentials
{
    /// <summary>
    /// This stub has only the Get and Set overloads for bool, string, int, long and double, while
    /// Xamarin.Essentials also has float and DateTime overloads, shared-name variants, ContainsKey,
    /// Remove and Clear.
    /// </summary>
    public static class Preferences
    {
        private static readonly object Gate = new object();

        /// <summary>DataDir/data/PACKAGE/shared_prefs/PACKAGE.xamarinessentials.xml</summary>
        private static string FilePath
        {
            get
            {
                var package = Android.App.Application.Context.PackageName;
                return Path.Combine(PhoneSystem.DataDir, "data", package, "shared_prefs", package + ".xamarinessentials.xml");
            }
        }

        public static bool Get(string key, bool defaultValue) => Read(key, "boolean", defaultValue, v => bool.Parse(v));
        public static string Get(string key, string defaultValue) => Read(key, "string", defaultValue, v => v);
        public static int Get(string key, int defaultValue) => Read(key, "int", defaultValue, v => int.Parse(v, CultureInfo.InvariantCulture));
        public static long Get(string key, long defaultValue) => Read(key, "long", defaultValue, v => long.Parse(v, CultureInfo.InvariantCulture));
        public static double Get(string key, double defaultValue) => Read(key, "double", defaultValue, v => double.Parse(v, CultureInfo.InvariantCulture));

        public static void Set(string key, bool value) => Write(key, "boolean", value ? "true" : "false");
        /// <summary>A null value removes the key.</summary>
        public static void Set(string key, string value) => Write(key, "string", value);
        public static void Set(string key, int value) => Write(key, "int", value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, long value) => Write(key, "long", value.ToString(CultureInfo.InvariantCulture));
        /// <summary>
        /// This stub writes a double as a "double" element, while Xamarin.Essentials on Android
        /// stores it as an invariant-culture string. So a double saved by the real library is read
        /// back here as the default, because the stored type "string" does not match "double".
        /// </summary>
        public static void Set(string key, double value) => Write(key, "double", value.ToString("R", CultureInfo.InvariantCulture));

        private static Dictionary<string, (string type, string value)> Load()
        {
            if (!File.Exists(FilePath)) return new Dictionary<string, (string, string)>();
            return XDocument.Load(FilePath).Root.Elements()
                .ToDictionary(e => (string)e.Attribute("name"), e => (e.Name.LocalName, e.Name.LocalName == "string" ? e.Value : (string)e.Attribute("value")));
        }

        /// <summary>The stored value, or the default when the key is missing or holds another type.</summary>
        private static T Read<T>(string key, string type, T defaultValue, Func<string, T> parse)
        {
            lock (Gate)
            {
                return Load().TryGetValue(key, out var entry) && entry.type == type ? parse(entry.value) : defaultValue;
            }
        }

        private static void Write(string key, string type, string value)
        {
            lock (Gate)
            {
                var entries = Load();
                if (value == null) entries.Remove(key);
                else entries[key] = (type, value);
                var root = new XElement("map", entries.Select(kv => kv.Value.type == "string"
                    ? new XElement("string", new XAttribute("name", kv.Key), kv.Value.value)
                    : new XElement(kv.Value.type, new XAttribute("name", kv.Key), new XAttribute("value", kv.Value.value))));
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                new XDocument(root).Save(FilePath);
            }
        }
    }
}
