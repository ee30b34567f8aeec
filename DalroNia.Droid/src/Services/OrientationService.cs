/*
 * Locks the current activity's screen to landscape or to portrait by setting its requested
 * orientation; each call replaces the previous setting.
 */
using DalroNia.Services;
using Xamarin.Essentials;

namespace DalroNia.Droid.Services
{
    public class OrientationService : IOrientationService
    {
        public void Landscape()
        {
            Platform.CurrentActivity.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Landscape;
        }

        public void Portrait()
        {
            Platform.CurrentActivity.RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
        }
    }
}
