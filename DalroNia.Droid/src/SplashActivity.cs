/*
 * Launcher activity drawn with the splash theme that starts MainActivity straight away. Because of
 * NoHistory it is dropped from the back stack, so pressing back from the main screen does not
 * return to it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace DalroNia.Droid
{
    [Activity(Label = "DalroNia", Icon = "@mipmap/ic_launcher_round", Theme = "@style/SplashTheme", MainLauncher = true, NoHistory = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : global::Android.App.Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
        }
    }
}
