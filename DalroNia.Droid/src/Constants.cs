/*
 * Shared string keys for broadcast actions and intent extras, plus request codes for
 * StartActivityForResult.
 */
namespace DalroNia.Droid
{
    public static class Constants
    {
        public const string BluetoothEnabledResult = "com.pelrano.dalronia.BluetoothEnabledResult";

        public const string ResultCode = "com.pelrano.dalronia.ResultCode";

        public const string CreateFileResult = "com.pelrano.dalronia.CreateFileResult";
        
        public const string CreateFileUri = "com.pelrano.dalronia.CreateFileUri";

        public const int REQUEST_ENABLE_BT = 2;

        /// <summary>
        /// SaveFile passes this request code when it launches the create-document picker.
        /// </summary>
        public const int CREATE_FILE = 3;
    }
}
