using Xamarin.Forms.Internals;
using Android.Bluetooth;
using Java.Util;
using DalroNia.Common.Extensions;
using DalroNia.Models.Devices;
using static Android.Os.Build;
using DalroNia.Common.Models.SQLite;
using DalroNia.Common.Constants;
using Android.Icu.Lang;
using DalroNia.Definitions;
using Android.Provider;
using Android.Icu.Text;
using static DalroNia.Common.Constants.ApplicationConstants;
using DalroNia.Models.Bluetooth;

namespace DalroNia.Droid.Bluetooth
{
    /// <summary>
    /// Messages posted to a socket worker queue; Exit ends the worker.
    /// </summary>
    public enum QueueMessage { Exit, ReadAutoCal, ReadCurrentCalCert, QueryDevice, PollDevice, ReadSettings };
    /// <summary>
    /// None is first, so a default QueueCommand value means no command.
    /// </summary>
    public enum QueueCommand { None, Exit, DeviceDetailsReport, DeviceDataReport };
}
