// Stand-in for Xamarin.Forms.Maps: Xamarin.FormsMaps.Init, the Android head's maps start-up call.
using System;

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>True once Init has been called.</summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>Called as Xamarin.FormsMaps.Init(activity, bundle); the activity must be given.</summary>
        public static void Init(object activity, object bundle)
        {
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));
            IsInitialized = true;
        }
    }
}
