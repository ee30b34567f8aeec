/*
 * Reads the installed package's version name and its numeric version code from the Android package
 * manager, exposing both through IAppVersion.
 */
using Android.Content.PM;
using DalroNia.Services;

namespace DalroNia.Droid
{
    public class AppVersion : IAppVersion
    {
        public string GetVersion()
        {
            var context = global::Android.App.Application.Context;
            var pInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);

            return pInfo.VersionName;
        }

        public int GetBuild()
        {
            var context = global::Android.App.Application.Context;
            var pInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);

            // LongVersionCode is a long, and the cast keeps only its low 32 bits.
            return (int)pInfo.LongVersionCode;
        }
    }
}
