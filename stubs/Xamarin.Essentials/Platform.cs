// Stand-in for Xamarin.Essentials (Platform, Android): the current activity and the hand-back of permission answers.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Host;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        private static readonly Dictionary<int, TaskCompletionSource<Permission[]>> Pending = new Dictionary<int, TaskCompletionSource<Permission[]>>();
        private static Activity _initActivity;
        private static int _nextRequestCode = 1000;

        /// <summary>Starts tracking the app's activities; without it CurrentActivity stays null.</summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            _initActivity = activity;
        }

        /// <summary>The activity on top once Init has run; null before.</summary>
        public static Activity CurrentActivity => _initActivity == null ? null : PhoneSystem.CurrentActivity ?? (_initActivity.IsFinishing ? null : _initActivity);

        /// <summary>Called by the activity's OnRequestPermissionsResult; completes the matching Permissions.RequestAsync.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            TaskCompletionSource<Permission[]> pending;
            lock (Pending)
            {
                if (!Pending.TryGetValue(requestCode, out pending)) return;
                Pending.Remove(requestCode);
            }

            pending.TrySetResult(grantResults);
        }

        internal static Task<Permission[]> RequestPermissions(Activity activity, string[] permissions)
        {
            var code = Interlocked.Increment(ref _nextRequestCode);
            var pending = new TaskCompletionSource<Permission[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (Pending) Pending[code] = pending;
            activity.RequestPermissions(permissions, code);
            return pending.Task;
        }
    }
}
