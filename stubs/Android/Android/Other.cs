// Stand-in for Mono.Android (Android.Manifest, Android.Net, Android.Provider, Android.Views, Android.Graphics, Android.Webkit, Android.Runtime): the few members the head uses.
using System;
using System.IO;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Android
{
    public sealed class Manifest
    {
        private Manifest()
        {
        }

        public sealed class Permission
        {
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";

            private Permission()
            {
            }
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        private readonly string _text;

        private Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class DocumentsContract
    {
        public const string ExtraInitialUri = "android.provider.extra.INITIAL_URI";
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Resource ids are final in the head's own Resource class; nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb) => _argb = argb;

        public static Color Transparent => new Color(0);

        public int ToArgb() => _argb;
    }
}

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        /// <summary>
        /// Keeps only the action and position. The times and meta state passed to Obtain are
        /// dropped here, unlike Android's MotionEvent, which stores them.
        /// </summary>
        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            X = x;
            Y = y;
        }

        public MotionEventActions Action { get; }

        internal float X { get; }
        internal float Y { get; }

        /// <summary>A touch event, as the phone's screen would deliver it.</summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
            => new MotionEvent(action, x, y);
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// Does nothing in this stub, whereas Android's View sets the color as its background.
        /// </summary>
        public virtual void SetBackgroundColor(Android.Graphics.Color color)
        {
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        /// <summary>
        /// Only stored in this stub and nothing reads it, whereas Android's WebView applies it to
        /// JavaScript running from file URLs.
        /// </summary>
        public bool AllowUniversalAccessFromFileURLs { get; set; }
    }

    /// <summary>Shows what it loads as a notice on the phone; file:///android_asset/ is the host's AssetsDir.</summary>
    public class WebView : Android.Views.ViewGroup
    {
        private const string AssetPrefix = "file:///android_asset/";

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public void LoadUrl(string url)
        {
            Url = url;
            if (url.StartsWith(AssetPrefix, StringComparison.Ordinal))
            {
                var relative = url.Substring(AssetPrefix.Length).Split('?', '#')[0];
                var path = PhoneSystem.AssetsDir == null ? null : Path.Combine(PhoneSystem.AssetsDir, System.Uri.UnescapeDataString(relative));
                if (path == null || !File.Exists(path))
                {
                    PhoneSystem.Show($"WebView: Webpage not available: {url} (net::ERR_FILE_NOT_FOUND)");
                    return;
                }
            }

            PhoneSystem.Show($"WebView: {url}");
        }
    }
}
