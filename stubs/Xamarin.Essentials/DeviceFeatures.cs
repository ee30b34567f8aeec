// Stand-in for Xamarin.Essentials (Connectivity, DeviceInfo, Barometer, FeatureNotSupportedException, Android): read from the phone the host simulates.
using System;
using System.Threading;
using Android.Host;
using Android.OS;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4,
    }

    public static class Connectivity
    {
        /// <summary>Needs ACCESS_NETWORK_STATE in the manifest (PermissionException otherwise).</summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                new Permissions.NetworkState().EnsureDeclared();
                // This stub reports only Internet or None, taken from the host's HasInternet flag,
                // while Xamarin.Essentials can also report Unknown, Local or ConstrainedInternet.
                return PhoneSystem.HasInternet ? NetworkAccess.Internet : NetworkAccess.None;
            }
        }
    }

    /// <summary>
    /// Only Android is defined in this stub, while Xamarin.Essentials also has iOS, UWP and other
    /// platforms, a Create method and the == and != operators.
    /// </summary>
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => _name == other._name;

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => _name?.GetHashCode() ?? 0;

        public override string ToString() => _name ?? string.Empty;
    }

    public static class DeviceInfo
    {
        public static string Model => Build.Model;

        public static string Manufacturer => Build.Manufacturer;

        public static string VersionString => Build.VERSION.Release;

        /// <summary>
        /// A version string that is neither a version nor a whole number makes int.Parse throw in
        /// this stub, while Xamarin.Essentials gives Version 0.0 in that case.
        /// </summary>
        public static Version Version => Version.TryParse(VersionString, out var v) ? v : new Version(int.Parse(VersionString), 0);

        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public enum SensorSpeed
    {
        Default = 0,
        UI = 1,
        Game = 2,
        Fastest = 3,
    }

    public readonly struct BarometerData
    {
        public BarometerData(double pressure) => PressureInHectopascals = pressure;

        public double PressureInHectopascals { get; }
    }

    public sealed class BarometerChangedEventArgs : EventArgs
    {
        public BarometerChangedEventArgs(BarometerData reading) => Reading = reading;

        public BarometerData Reading { get; }
    }

    /// <summary>The phone's pressure sensor: present when the host gives PhoneSystem.BarometerHectopascals; readings arrive on a sensor thread.</summary>
    public static class Barometer
    {
        private static readonly object Gate = new object();
        private static Timer _timer;

        public static event EventHandler<BarometerChangedEventArgs> ReadingChanged;

        public static bool IsSupported => PhoneSystem.BarometerHectopascals.HasValue;

        public static bool IsMonitoring { get; private set; }

        public static void Start(SensorSpeed sensorSpeed)
        {
            if (!IsSupported) throw new FeatureNotSupportedException("Barometer is not supported on this device.");
            lock (Gate)
            {
                if (IsMonitoring) throw new InvalidOperationException("Barometer has already been started.");
                IsMonitoring = true;
                // Android's sensor delays: normal 200 ms, UI 60 ms, game and fastest 20 ms.
                var period = sensorSpeed == SensorSpeed.Default ? 200 : sensorSpeed == SensorSpeed.UI ? 60 : 20;
                _timer = new Timer(_ =>
                {
                    var pressure = PhoneSystem.BarometerHectopascals;
                    if (pressure.HasValue && IsMonitoring) ReadingChanged?.Invoke(null, new BarometerChangedEventArgs(new BarometerData(pressure.Value)));
                }, null, period, period);
            }
        }

        public static void Stop()
        {
            if (!IsSupported) throw new FeatureNotSupportedException("Barometer is not supported on this device.");
            lock (Gate)
            {
                if (!IsMonitoring) return;
                IsMonitoring = false;
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
