// Stand-in for AndroidX (Core: ContextCompat, FileProvider; DrawerLayout): the members the head uses.
using System;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Views;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public const int ReceiverNotExported = 4;

        /// <summary>Registers as Context.RegisterReceiver does; the export flag only matters to other apps' broadcasts.</summary>
        public static Intent RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter, int flags)
            => context.RegisterReceiver(receiver, filter);
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>A content:// URI for the file, for an authority the manifest declares a provider for (else ArgumentException).</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!AppManifest.ProviderAuthorities.Contains(authority))
                throw new ArgumentException($"Couldn't find meta-data for provider with authority {authority}");
            var path = file.AbsolutePath;
            return ContentResolver.Publish($"content://{authority}/files/{Uri.EscapeDataString(System.IO.Path.GetFileName(path))}", path);
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : Android.Views.ViewGroup
    {
        public DrawerLayout(Context context) : base(context)
        {
        }

        /// <summary>Closes any open drawer.</summary>
        public virtual void CloseDrawers() => DrawersClosed();

        /// <summary>The layout takes the touches that reach it.</summary>
        public override bool OnTouchEvent(MotionEvent e) => true;

        private protected virtual void DrawersClosed()
        {
        }
    }
}
