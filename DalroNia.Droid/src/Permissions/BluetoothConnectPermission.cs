/*
 * Defines a Xamarin.Essentials permission that combines Bluetooth scan and Bluetooth connect, both
 * as runtime permissions, so a single check or request covers the pair.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

namespace DalroNia.Droid.Permissions
{
    internal class BluetoothConnectPermission : Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                var permissions = new List<(string androidPermission, bool isRuntime)>
                {
                    (global::Android.Manifest.Permission.BluetoothScan, true),
                    (global::Android.Manifest.Permission.BluetoothConnect, true)
                };

                // A new array is built each time the property is read.
                return permissions.ToArray();
            }
        }
    }
}
