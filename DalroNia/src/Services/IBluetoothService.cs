/*
 * Declares the contract for a Bluetooth device service: callers discover, pair, connect, read
 * device info, settings and calibration data, poll readings and request reports, while results and
 * state changes come back through events. The report methods return void, so their outcomes can be
 * observed only through the matching Read and Failed events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalroNia.Common.Reports;
using DalroNia.Models.Bluetooth;

namespace DalroNia.Services
{
    public interface IBluetoothService
    {
        event EventHandler<BluetoothDevice> DeviceFound;
        event EventHandler<AdapterState> AdapterStateChanged;
        event EventHandler<DeviceState> DeviceStateChanged;
        event EventHandler<BluetoothDevice> DevicePaired;
        event EventHandler<BluetoothDevice> DeviceUnPaired;
        /// <summary>
        /// Carries PollData, matching the StartPolling and StopPolling pair.
        /// </summary>
        event EventHandler<PollData> ReadingsChanged;
        event EventHandler DeviceDetailsFailed;
        event EventHandler<DeviceDetailsReportData> DeviceDetailsRead;
        event EventHandler DeviceDataFailed;
        event EventHandler<DeviceDataReportData> DeviceDataRead;
        event EventHandler BluetoothDenied;

        Settings Settings { get; }
        CalCert CalCert { get; }

        bool IsPolling { get; }
        bool IsLogging { get; set; }

        public AdapterState? AdapterState { get; }
        DeviceState? DeviceState { get; }
        string DeviceName { get; }

        /// <summary>
        /// The three timeouts are plain ints; the contract sets no unit.
        /// </summary>
        int ConnectTimeout { get; set; }
        int DisconnectTimeout { get; set; }
        int DeviceInfoTimeout { get; set; }

        List<double> Log { get; }

        bool Initialise();
        void StartDiscovery();
        void StopDiscovery();

        List<BluetoothDevice> GetPairedDevices();
        void Enable();
        bool Pair(string address);

        /// <summary>
        /// The overload without a parameter takes no address.
        /// </summary>
        Task<bool> Connect(string address);
        Task<bool> Connect();
        Task<bool> Disconnect();

        Task<DeviceInfo> GetDeviceInfo();
        Task<Settings> GetDeviceSettings();
        Task<CalCert> GetCalCert();

        void StartPolling();
        /// <summary>
        /// Returns a Task, unlike StartPolling, so callers can await stopping.
        /// </summary>
        Task StopPolling();

        Task ShutDown();
        void GetDeviceDetailsReport();
        void GetDeviceDataReport();
        Task<bool> CheckConnectPermission();
    }
}
