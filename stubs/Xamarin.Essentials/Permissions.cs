// Stand-in for Xamarin.Essentials (Permissions, Android): status checks against the manifest and the system's grants, requests through the current activity.
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4,
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// This stub defines only the LocationWhenInUse and NetworkState permissions, while
    /// Xamarin.Essentials has many more, such as Camera and StorageRead.
    /// </summary>
    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().ShouldShowRationale();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();

            public abstract Task<PermissionStatus> RequestAsync();

            public abstract void EnsureDeclared();

            public abstract bool ShouldShowRationale();
        }

        public class BasePlatformPermission : BasePermission
        {
            /// <summary>The Android permissions this one stands for, and whether each is asked at run time.</summary>
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];

            /// <summary>Throws PermissionException for a permission the manifest does not declare.</summary>
            public override void EnsureDeclared()
            {
                var context = Application.Context;
                var declared = context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.Permissions).RequestedPermissions;
                foreach (var (androidPermission, _) in RequiredPermissions)
                {
                    if (!declared.Contains(androidPermission))
                        throw new PermissionException($"You need to declare using the permission: `{androidPermission}` in your AndroidManifest.xml");
                }
            }

            /// <summary>Granted when every permission is granted, else Denied (Android answers Denied also before the user was ever asked).</summary>
            public override Task<PermissionStatus> CheckStatusAsync()
            {
                EnsureDeclared();
                var granted = RequiredPermissions.All(p => Application.Context.CheckSelfPermission(p.androidPermission) == Permission.Granted);
                return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            /// <summary>Asks the user for the runtime permissions not yet granted; completes once the activity forwards the answer to Platform.OnRequestPermissionsResult.</summary>
            public override async Task<PermissionStatus> RequestAsync()
            {
                if (await CheckStatusAsync() == PermissionStatus.Granted) return PermissionStatus.Granted;
                var activity = Platform.CurrentActivity
                    ?? throw new NullReferenceException("The current Activity can not be detected. Ensure that you have called Init in your Activity or Application class.");
                var runtime = RequiredPermissions.Where(p => p.isRuntime).Select(p => p.androidPermission).ToArray();
                var results = await Platform.RequestPermissions(activity, runtime);
                return results.Length > 0 && results.All(r => r == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }

            public override bool ShouldShowRationale()
            {
                var activity = Platform.CurrentActivity;
                return activity != null && RequiredPermissions.Where(p => p.isRuntime).Any(p => activity.ShouldShowRequestPermissionRationale(p.androidPermission));
            }
        }

        public class LocationWhenInUse : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.ACCESS_COARSE_LOCATION", true),
                ("android.permission.ACCESS_FINE_LOCATION", true),
            };
        }

        /// <summary>
        /// NetworkState is internal in this stub but public in Xamarin.Essentials, so app code
        /// cannot name it here.
        /// </summary>
        internal class NetworkState : BasePlatformPermission
        {
            public override (string androidPermission, bool isRuntime)[] RequiredPermissions => new[]
            {
                ("android.permission.ACCESS_NETWORK_STATE", false),
            };
        }
    }
}
