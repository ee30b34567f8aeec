/*
 * Defines a Xamarin.Essentials permission that combines external storage read and write, both
 * runtime; FileService checks and requests it in CheckReadWritePermission.
 */
using System.Collections.Generic;

namespace DalroNia.Droid.Permissions
{
    public class ReadWriteStoragePermission : Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                // Both entries are marked as runtime, so the user is asked for them instead of
                // having them granted at install.
                var permissions = new List<(string androidPermission, bool isRuntime)>
                {
                    (global::Android.Manifest.Permission.ReadExternalStorage, true),
                    (global::Android.Manifest.Permission.WriteExternalStorage, true)
                };

                return permissions.ToArray();
            }
        }
    }
}
