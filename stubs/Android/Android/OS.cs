// Stand-in for Mono.Android (Android.OS): Bundle, Build, Process, ParcelFileDescriptor, ParcelUuid, Environment.
using Android.Host;

namespace Android.OS
{
    /// <summary>A value that can travel in an Intent's extras.</summary>
    public interface IParcelable
    {
    }

    public sealed class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        SV2 = 32,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static string Model => PhoneSystem.Model;
        public static string Manufacturer => PhoneSystem.Manufacturer;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)PhoneSystem.SdkInt;

            /// <summary>The user-visible Android version of SdkInt.</summary>
            public static string Release => PhoneSystem.SdkInt switch
            {
                26 => "8.0.0",
                27 => "8.1.0",
                32 => "12",
                int sdk when sdk >= 33 => (sdk - 20).ToString(),
                int sdk when sdk >= 28 => (sdk - 19).ToString(),
                _ => "7.1.1",
            };
        }
    }

    public static class Process
    {
        private static readonly int Pid = System.Diagnostics.Process.GetCurrentProcess().Id;

        public static int MyPid() => Pid;

        /// <summary>Killing the app's own process ends the app (PhoneSystem.Exited); other ids are ignored, as Android does for other apps.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == Pid) PhoneSystem.Exit();
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
    }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(Java.IO.FileDescriptor fd) => FileDescriptor = fd;

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public void Close() => FileDescriptor.Close();
    }

    public sealed class ParcelUuid : Java.Lang.Object, IParcelable
    {
        internal ParcelUuid(Java.Util.UUID uuid) => Uuid = uuid;

        public Java.Util.UUID Uuid { get; }

        public override string ToString() => Uuid.ToString();
    }
}
