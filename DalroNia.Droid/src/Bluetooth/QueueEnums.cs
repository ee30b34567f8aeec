/*
 * Declares two plain enums, queue messages and queue commands, whose values follow declaration
 * order starting at zero.
 */
using Xamarin.Forms.Internals;
using Android.Bluetooth;
using Java.Util;
using Android.Provider;
using DalroNia.Models.Bluetooth;

namespace DalroNia.Droid.Bluetooth
{
    public enum QueueMessage { Exit, ReadAutoCal, ReadCurrentCalCert, QueryDevice, PollDevice, ReadSettings };
    public enum QueueCommand { None, Exit, DeviceDetailsReport, DeviceDataReport };
}
