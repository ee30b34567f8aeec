/*
 * Hosts the Xamarin.Forms app on Android. OnCreate sets up the platform libraries, then loads App
 * with AndroidInitializer, which registers the Android service implementations in Prism's
 * container. Permission results go to Xamarin.Essentials, and back presses go to the popup
 * library. Results of the system screens for enabling Bluetooth or creating a file are sent back
 * out as broadcasts, with the result code as a string.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using DalroNia.Droid.Bluetooth;
using DalroNia.Droid.Files;
using DalroNia.Droid.Services;
using DalroNia.Services;
using Prism;
using Prism.Ioc;

namespace DalroNia.Droid
{
    [Activity(Label = "DalroNia", Icon = "@mipmap/ic_launcher_round", Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // These library setups run before LoadApplication so that App and its pages can use
            // them once they are built.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            LoadApplication(new App(new AndroidInitializer()));
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Essentials sees the result first so its pending permission requests can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnBackPressed()
        {
            // The popup library gets the press first and is given base.OnBackPressed as the
            // fallback, so the activity's normal back handling is not called directly here.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }

        /// <summary>
        /// Hands the system's answers to the receivers that wait for them as broadcasts.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == Constants.REQUEST_ENABLE_BT)
            {
                // The enum's name is sent rather than its number (for example "Ok" or "Canceled"),
                // so receivers must compare strings.
                SendBroadcast(new Intent(Constants.BluetoothEnabledResult).PutExtra(Constants.ResultCode, resultCode.ToString()));
            }
            else if (requestCode == Constants.CREATE_FILE)
            {
                // data can be null, for example on a cancelled result; the ?. prevents a throw,
                // and the Uri extra is then null.
                SendBroadcast(new Intent(Constants.CreateFileResult).PutExtra(Constants.ResultCode, resultCode.ToString()).PutExtra(Constants.CreateFileUri, data?.Data));
            }
        }
    }

    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The Bluetooth and file services are singletons, so one instance and its state is
            // shared app-wide; the services below get a new instance on each resolve.
            containerRegistry.RegisterSingleton<IBluetoothService, BluetoothService>();
            containerRegistry.RegisterSingleton<IFileService, FileService>();
            containerRegistry.Register<IAppService, AppService>();
            containerRegistry.Register<IOrientationService, OrientationService>();
            containerRegistry.Register<IAppVersion, AppVersion>();
        }
    }
}
