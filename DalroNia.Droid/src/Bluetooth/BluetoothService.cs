/*
 * Drives one measuring device through the Android Bluetooth adapter: finding, pairing, connecting
 * over an RFCOMM socket and reading from it. The socket's streams go into the SocketStreams object
 * that the SADPminiDevice was built with, and that object performs every device call and keeps the
 * latest values read. Initialise chooses the adapter and registers this object for adapter and
 * device broadcasts. Listeners learn the connection state from Connect and Disconnect and from the
 * link-up and link-down handlers. Report requests are queued as ordered steps that the polling
 * loop runs one at a time through ProcessEvent, which then raises that report's read event or its
 * failed event.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using DalroNia.Common.Reports;
using DalroNia.Device;
using DalroNia.Droid.Permissions;
using DalroNia.Models.Bluetooth;
using static DalroNia.Models.Bluetooth.Enums;
using DalroNia.Services;
using Application = Android.App.Application;
using BluetoothDevice = Android.Bluetooth.BluetoothDevice;
using Permission = Xamarin.Essentials.Permissions;

namespace DalroNia.Droid.Bluetooth
{
    public partial class BluetoothService : BluetoothReceiver, IBluetoothService
    {
        /// <summary>
        /// Last address passed to Connect(string); the parameterless Connect reuses it.
        /// </summary>
        private string _address;
        private BluetoothDevice _device;
        private BluetoothSocket _socket;
        private readonly Android.App.Activity _activity;
        /// <summary>
        /// Keeps the most recent values read from the device; the properties and report events copy
        /// from it after a successful call.
        /// </summary>
        private readonly SADPminiDevice _dalroNia;
        /// <summary>
        /// Connect fills it with the socket's streams; because _dalroNia holds the same instance,
        /// its reads and writes go through them.
        /// </summary>
        private readonly SocketStreams _socketStreams;
        private readonly IPreferencesService _preferencesService;
        private readonly IDeviceBannerService _deviceBannerService;
        
        /// <summary>
        /// Steps of pending report requests; the polling loop takes one per pass and Disconnect
        /// clears them.
        /// </summary>
        private readonly ConcurrentQueue<QueueTask> _queuedEvents = new ConcurrentQueue<QueueTask>();

        /// <summary>
        /// Null until the first state change is raised.
        /// </summary>
        public DeviceState? DeviceState { get; set; }
        public PollData Reading { get; set; }

        public string DeviceName => _device?.Name;

        public bool IsPolling => _isPolling;

        public Settings Settings => _dalroNia.ConfigSettings;

        public CalCert CalCert => _dalroNia.CurrentCalCert;

        /// <summary>
        /// Receives one SensorMain value per successful routine poll while IsLogging is true.
        /// </summary>
        public List<double> Log { get; } = new List<double>();
        
        public bool IsLogging
        {
            get => _isLogging;
            set => _isLogging = value;
        }

        /// <summary>
        /// Timeouts in milliseconds, each used to build the token source for its operation's
        /// Task.Run; DeviceInfoTimeout also serves GetDeviceSettings.
        /// </summary>
        public int ConnectTimeout { get; set; } = 3000;
        public int CalCertTimeout { get; set; } = 3000;
        public int DisconnectTimeout { get; set; } = 3000;
        public int DeviceInfoTimeout { get; set; } = 3000;

        public event EventHandler<DeviceState> DeviceStateChanged;
        public event EventHandler<PollData> ReadingsChanged;
        public event EventHandler DeviceDetailsFailed;
        public event EventHandler<DeviceDetailsReportData> DeviceDetailsRead;
        public event EventHandler DeviceDataFailed;
        public event EventHandler<DeviceDataReportData> DeviceDataRead;
        /// <summary>
        /// Null while Initialise has not yet chosen an adapter.
        /// </summary>
        public AdapterState? AdapterState => (AdapterState?)_bluetoothAdapter?.State;
        private bool _isLogging;

        public BluetoothService(IPreferencesService preferencesService, IDeviceBannerService deviceBannerService, IDiagnosticsService diagnosticsService)
        {
            _preferencesService = preferencesService;
            _deviceBannerService = deviceBannerService;
            // The activity that is current at construction is kept and used for system services,
            // receiver registration and dialogs.
            _activity = Xamarin.Essentials.Platform.CurrentActivity;
            _socketStreams = new SocketStreams();
            _dalroNia = new SADPminiDevice(diagnosticsService, _socketStreams);
        }

        /// <summary>
        /// Reads the adapter's bonded set on each call, so Initialise must already have set the
        /// adapter.
        /// </summary>
        public List<Models.Bluetooth.BluetoothDevice> GetPairedDevices()
        {
            // Only bonded devices whose name starts with "dalronia" (any case) are listed; nameless
            // devices are skipped.
            return _bluetoothAdapter.BondedDevices.Where(d => d.Name != null && d.Name.StartsWith("dalronia", StringComparison.CurrentCultureIgnoreCase)).Select(d =>
                new Models.Bluetooth.BluetoothDevice
                {
                    Name = d.Name,
                    Address = d.Address,
                    Paired = true
                }).ToList();
        }

        /// <summary>
        /// On Android 12 (S) and later the adapter comes from the system BluetoothManager, earlier
        /// from the static default. Without an adapter it returns false, so no receivers are
        /// registered and no enable request is made.
        /// </summary>
        public bool Initialise()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            {
                var adapter = (_activity.GetSystemService(Context.BluetoothService) as BluetoothManager)?.Adapter;
                if (adapter == null) return false;
            
                _bluetoothAdapter = adapter;
            }
            else
            {
                if (BluetoothAdapter.DefaultAdapter == null) return false;

                _bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            }

            ApplyIntentFilters();
            // Enable asks the user only when the adapter is off; the answer returns as an activity
            // result under Constants.REQUEST_ENABLE_BT.
            Enable();
            return true;
        }

        public void Enable()
        {
            if (!_bluetoothAdapter.IsEnabled)
            {
                var intent = new Intent(BluetoothAdapter.ActionRequestEnable);
                _activity.StartActivityForResult(intent, Constants.REQUEST_ENABLE_BT);
            }
        }

        /// <summary>
        /// Each action gets its own filter on this same receiver; the single UnregisterReceiver in
        /// Cleanup removes all of these registrations.
        /// </summary>
        private void ApplyIntentFilters()
        {
            _activity.RegisterReceiver(this, new IntentFilter(BluetoothAdapter.ActionStateChanged));
            _activity.RegisterReceiver(this, new IntentFilter(BluetoothDevice.ActionFound));
            _activity.RegisterReceiver(this, new IntentFilter(BluetoothDevice.ActionBondStateChanged));
            _activity.RegisterReceiver(this, new IntentFilter(BluetoothDevice.ActionAclConnected));
            _activity.RegisterReceiver(this, new IntentFilter(BluetoothDevice.ActionAclDisconnected));
            _activity.RegisterReceiver(this, new IntentFilter(BluetoothDevice.ActionPairingRequest));
            _activity.RegisterReceiver(this, new IntentFilter(Constants.BluetoothEnabledResult));
        }

        /// <summary>
        /// Bonding is asynchronous: true means the bond request began, and its outcome arrives
        /// later as a bond-state broadcast.
        /// </summary>
        public bool Pair(string address)
        {
            var device = _bluetoothAdapter.GetRemoteDevice(address);
            if (device == null) return false;
            var success = device.CreateBond();

            device.Dispose();
            return success;
        }
        
        public void Cleanup()
        {
            StopDiscovery();
            _activity.UnregisterReceiver(this);
        }

        public void StartDiscovery()
        {
            // No scan while a connection is being made or held; a running scan is cancelled first,
            // so each call restarts it.
            if (DeviceState is Models.Bluetooth.DeviceState.Connecting or Models.Bluetooth.DeviceState.Connected) return;

            if (_bluetoothAdapter.IsDiscovering) _bluetoothAdapter.CancelDiscovery();

            _bluetoothAdapter.StartDiscovery();
        }

        public void StopDiscovery()
        {
            if (_bluetoothAdapter.IsDiscovering) _bluetoothAdapter.CancelDiscovery();
        }

        public async Task<bool> Connect()
        {
            // False when no earlier Connect(string) has stored an address.
            if (string.IsNullOrWhiteSpace(_address))
                return false;
            
            return await Connect(_address);
        }
        
        public async Task<bool> Connect(string address)
        {
            // Stored first, so a later parameterless Connect retries this address even if this
            // attempt fails.
            _address = address;

            // Closes any earlier link, which also stops polling and drops queued steps, before the
            // device object is replaced.
            await Disconnect();
            _device = _bluetoothAdapter.GetRemoteDevice(address);
            if (_device == null)
                return false;

            // Connected is not raised in this method; OnDeviceConnected raises it when the link
            // comes up.
            OnDeviceStateChange(Models.Bluetooth.DeviceState.Connecting);

            var tokenSource = new CancellationTokenSource(ConnectTimeout);
            var connected = false;

            await Task.Run(async () =>
            {
                try
                {
                    // GetUUID picks the first advertised UUID whose text contains "1101". If
                    // GetUuids yields null, FirstOrDefault throws and the catch below turns that
                    // into a failed attempt.
                    var uuid = GetUUID(_device);
                    _socket = _device.CreateRfcommSocketToServiceRecord(uuid);
                    await _socket.ConnectAsync();
                    // The streams are handed over only after ConnectAsync succeeds.
                    _socketStreams.mmInStream = _socket.InputStream;
                    _socketStreams.mmOutStream = _socket.OutputStream;

                    connected = true;
                }
                catch (Exception e)
                {
                    // The socket of a failed attempt is released here; Disconnect closes only an
                    // open one.
                    _socket?.Close();
                    _socket?.Dispose();
                    _socket = null;
                    OnDeviceStateChange(Models.Bluetooth.DeviceState.Disconnected);
                }
            }, tokenSource.Token);
            
            // Auto-disconnect is armed only for a successful link and a positive timeout
            // preference; zero or less keeps the link open.
            if (connected && _preferencesService.TimeoutSeconds > 0)
            { 
                AutoDisconnect();
            }

            return connected;
        }

        /// <summary>
        /// Each call cancels the previous timer, so only the newest one can disconnect. A cancelled
        /// timer still waits out its delay, then sees the request and does nothing. With
        /// TimeoutSeconds 30 the delay is 30 × 1000 = 30,000 ms.
        /// </summary>
        private void AutoDisconnect()
        {
            _autoDisconnectCancellationTokenSource?.Cancel();
            _autoDisconnectCancellationTokenSource = new CancellationTokenSource();

            var token = _autoDisconnectCancellationTokenSource.Token;
            Task.Run(async () =>
            {
                await Task.Delay(_preferencesService.TimeoutSeconds * PollRate);
                if (!token.IsCancellationRequested)
                {
                    await Disconnect();
                }
            }, token);
        }

        private Java.Util.UUID GetUUID(BluetoothDevice device)
        {
            var uuids = device.GetUuids();
            var uuid = uuids.FirstOrDefault(u => u.ToString().Contains("1101"));
            return uuid?.Uuid;
        }

        /// <summary>
        /// Queued steps are dropped first so no further report step is started, then polling stops
        /// before the socket is touched.
        /// </summary>
        public async Task<bool> Disconnect()
        {
            _queuedEvents.Clear();
            await StopPolling();

            // Without a device or an open socket there is nothing to close and no link-down
            // broadcast follows; Disconnected is raised anyway so listeners reach a settled state.
            if (_device == null || _socket?.IsConnected != true)
            {
                OnDeviceStateChange(Models.Bluetooth.DeviceState.Disconnected);
                return true;
            }

            // A successful close does not raise Disconnected here; OnDeviceDisconnected raises it
            // when the link goes down.
            OnDeviceStateChange(Models.Bluetooth.DeviceState.Disconnecting);

            var tokenSource = new CancellationTokenSource(DisconnectTimeout);
            var disconnected = false;

            await Task.Run(async () =>
            {
                try
                {
                    if (_socket != null && _socket.IsConnected)
                    {
                        // Exit is sent, then PollRate (1000 ms) passes before the socket is closed
                        // and released.
                        _dalroNia.Exit();
                        await Task.Delay(PollRate);
                        _socket.Close();
                        _socket.Dispose();
                        _socket = null;
                    }

                    // An exception in Exit or Close leaves this false, and the method returns
                    // false with no error passed on.
                    disconnected = true;
                }
                catch (Exception e)
                {
                }
            }, tokenSource.Token);
            
            return disconnected;
        }

        /// <summary>
        /// Null when not Connected and when the query fails or throws; otherwise the DeviceDetails
        /// that the query filled in.
        /// </summary>
        public async Task<DeviceInfo> GetDeviceInfo()
        {
            if (DeviceState != Models.Bluetooth.DeviceState.Connected) return null;
            
            var tokenSource = new CancellationTokenSource(DeviceInfoTimeout);
            DeviceInfo info = null;
            await Task.Run(async () =>
            {
                try
                {
                    if (await _dalroNia.QueryDevice() == COMMS_STATUS.COMMS_OK)
                    {
                        info = _dalroNia.DeviceDetails;
                    }
                }
                catch (Exception e)
                {
                }
            }, tokenSource.Token);
            return info;
        }

        /// <summary>
        /// Reads the on-connect information and returns ConfigSettings, the same object the
        /// Settings property exposes; null when not Connected or when the read fails or throws.
        /// </summary>
        public async Task<Settings> GetDeviceSettings()
        {
            if (DeviceState != Models.Bluetooth.DeviceState.Connected) return null;

            var tokenSource = new CancellationTokenSource(DeviceInfoTimeout);
            Settings settings = null;
            await Task.Run(async () =>
            {
                try
                {
                    if (await _dalroNia.ReadOnConnectInformation() == COMMS_STATUS.COMMS_OK)
                    {
                        settings = _dalroNia.ConfigSettings;
                    }
                }
                catch (Exception e)
                {
                }
            }, tokenSource.Token);
            return settings;
        }

        /// <summary>
        /// Null when not Connected or when the read fails or throws; otherwise the CurrentCalCert
        /// that the read filled in, also exposed by the CalCert property.
        /// </summary>
        public async Task<CalCert> GetCalCert()
        {
            if (DeviceState != Models.Bluetooth.DeviceState.Connected) return null;
            
            var tokenSource = new CancellationTokenSource(CalCertTimeout);
            CalCert calCert = null;
            await Task.Run(async () =>
            {
                try
                {
                    if (await _dalroNia.ReadCurrentCalCert() == COMMS_STATUS.COMMS_OK)
                    {
                        calCert = _dalroNia.CurrentCalCert;
                    }
                }
                catch (Exception e)
                {
                }
            }, tokenSource.Token);
            return calCert;
        }
        
        /// <summary>
        /// Runs one queued step per call and returns false only when nothing was dequeued, which
        /// lets the loop poll instead. A failed step drops the rest of its report and raises that
        /// report's failed event; a successful last step raises its read event. Example: if
        /// ReadCurrentCalCert in a details report fails, QueryDevice and PollDevice are removed,
        /// the loop stops at PollDevice's LastMessage, and DeviceDetailsFailed fires.
        /// </summary>
        private async Task<bool> ProcessEvent()
        {
            if (!_queuedEvents.Any()) return false;
            if (!_queuedEvents.TryDequeue(out var queueTask)) return false;

            var messageFailed = false;
            switch (queueTask.QueueMessage)
            {
                case QueueMessage.Exit:
                    // Exit is the one step here that is not awaited.
                    if (_dalroNia.Exit() != COMMS_STATUS.COMMS_OK) messageFailed = true;
                    break;
                case QueueMessage.PollDevice:
                    if (await _dalroNia.PollDevice() != COMMS_STATUS.COMMS_OK) messageFailed = true;
                    break;
                case QueueMessage.QueryDevice:
                    if (await _dalroNia.QueryDevice() != COMMS_STATUS.COMMS_OK) messageFailed = true;
                    break;
                case QueueMessage.ReadAutoCal:
                    if (await _dalroNia.ReadAutoCal() != COMMS_STATUS.COMMS_OK) messageFailed = true;
                    break;
                case QueueMessage.ReadCurrentCalCert:
                    if (await _dalroNia.ReadCurrentCalCert() != COMMS_STATUS.COMMS_OK) messageFailed = true;
                    break;
                case QueueMessage.ReadSettings:
                    if (await _dalroNia.ReadSettings() != COMMS_STATUS.COMMS_OK) messageFailed = true;
                    break;
            }

            if (messageFailed)
            {
                // A failed last step has no later steps of its own to drop, so the loop is
                // skipped.
                while (!queueTask.LastMessage && _queuedEvents.Any() && _queuedEvents.TryPeek(out var eventData))
                {
                    // Stops after this report's last step, or at the first step of another report,
                    // leaving later requests in place.
                    if (eventData.QueueCommand != queueTask.QueueCommand) break;
                    _queuedEvents.TryDequeue(out _);
                    if (eventData.LastMessage) break;
                }

                switch (queueTask.QueueCommand)
                {
                    case QueueCommand.DeviceDetailsReport:
                        OnDeviceDetailsFailed();
                        break;
                    case QueueCommand.DeviceDataReport:
                        OnDeviceDataFailed();
                        break;
                }
            }
            else if (queueTask.LastMessage)
            {
                switch (queueTask.QueueCommand)
                {
                    case QueueCommand.DeviceDetailsReport:
                        OnDeviceDetailsRead();
                        break;
                    case QueueCommand.DeviceDataReport:
                        OnDeviceDataRead();
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Queues four steps that run only while the polling loop is active. The PollDevice step
        /// marks the end, after which DeviceDetailsRead carries what these reads left in _dalroNia.
        /// Calling this twice queues two independent sets.
        /// </summary>
        public void GetDeviceDetailsReport()
        {
            _queuedEvents.Enqueue(new QueueTask { QueueCommand = QueueCommand.DeviceDetailsReport, QueueMessage = QueueMessage.ReadAutoCal });
            _queuedEvents.Enqueue(new QueueTask { QueueCommand = QueueCommand.DeviceDetailsReport, QueueMessage = QueueMessage.ReadCurrentCalCert });
            _queuedEvents.Enqueue(new QueueTask { QueueCommand = QueueCommand.DeviceDetailsReport, QueueMessage = QueueMessage.QueryDevice });
            _queuedEvents.Enqueue(new QueueTask { QueueCommand = QueueCommand.DeviceDetailsReport, QueueMessage = QueueMessage.PollDevice, LastMessage = true });
        }

        /// <summary>
        /// Three steps ending with ReadSettings; no poll is made, so readings are not part of this
        /// report.
        /// </summary>
        public void GetDeviceDataReport()
        {
            _queuedEvents.Enqueue(new QueueTask { QueueCommand = QueueCommand.DeviceDataReport, QueueMessage = QueueMessage.ReadAutoCal });
            _queuedEvents.Enqueue(new QueueTask { QueueCommand = QueueCommand.DeviceDataReport, QueueMessage = QueueMessage.ReadCurrentCalCert });
            _queuedEvents.Enqueue(new QueueTask { QueueCommand = QueueCommand.DeviceDataReport, QueueMessage = QueueMessage.ReadSettings, LastMessage = true });
        }

        private void OnDeviceDetailsFailed()
        {
            DeviceDetailsFailed?.Invoke(this, new EventArgs());
        }
        
        private void OnDeviceDetailsRead()
        {
            // ConfigSettings is not read by this report's steps, so it holds whatever the last
            // earlier read left.
            var reportData = new DeviceDetailsReportData
            {
                AutoCal = _dalroNia.AutoCalSettings,
                CalCert = _dalroNia.CurrentCalCert,
                DeviceInfo = _dalroNia.DeviceDetails,
                Readings = _dalroNia.Readings,
                StatusRegisters = _dalroNia.StatusRegs,
                Settings = _dalroNia.ConfigSettings
            };
            DeviceDetailsRead?.Invoke(this, reportData);
        }

        private void OnDeviceDataFailed()
        {
            DeviceDataFailed?.Invoke(this, new EventArgs());
        }

        private void OnDeviceDataRead()
        {
            // Readings and status registers are left out, matching the steps this report queues.
            var reportData = new DeviceDataReportData
            {
                AutoCal = _dalroNia.AutoCalSettings,
                CalCert = _dalroNia.CurrentCalCert,
                DeviceInfo = _dalroNia.DeviceDetails,
                Settings = _dalroNia.ConfigSettings
            };
            DeviceDataRead?.Invoke(this, reportData);
        }
        
        protected override void OnAdapterStateChanged(State state)
        {
            base.OnAdapterStateChanged(state);
        }

        /// <summary>
        /// The state is stored before handlers run, so a handler that reads DeviceState sees the
        /// new value.
        /// </summary>
        private void OnDeviceStateChange(Models.Bluetooth.DeviceState state)
        {
            DeviceState = state;
            DeviceStateChanged?.Invoke(this, state);
        }

        /// <summary>
        /// Called on the polling loop's thread. Reading is set before handlers run, then the banner
        /// gets the main sensor value, the first units setting and the battery status.
        /// </summary>
        private void OnReadingsChange(PollData reading)
        {
            Reading = reading;
            ReadingsChanged?.Invoke(this, reading);
            _deviceBannerService.Reading = reading.SensorMain;
            _deviceBannerService.Units = _dalroNia.ConfigSettings.Units1;
            _deviceBannerService.Battery = reading.BatteryStatus;

            if (_isLogging)
            {
                Log.Add(reading.SensorMain);
            }
        }

        /// <summary>
        /// Shows the device icon and ends the Connecting state that Connect set.
        /// </summary>
        protected override void OnDeviceConnected()
        {
            base.OnDeviceConnected();
            _deviceBannerService.IsDeviceIconVisible = true;
            OnDeviceStateChange(Models.Bluetooth.DeviceState.Connected);
        }

        /// <summary>
        /// Hides the device icon and raises Disconnected, completing a Disconnecting state set by
        /// Disconnect.
        /// </summary>
        protected override void OnDeviceDisconnected()
        {
            base.OnDeviceDisconnected();
            _deviceBannerService.IsDeviceIconVisible = false;
            OnDeviceStateChange(Models.Bluetooth.DeviceState.Disconnected);
        }

        /// <summary>
        /// Android 12 and later need the Bluetooth connect permission; earlier versions ask for
        /// location while in use. True only when the final request is granted; a status that is
        /// already granted, with no rationale due, skips the dialog and goes straight to
        /// RequestAsync.
        /// </summary>
        public async Task<bool> CheckConnectPermission()
        {
            Xamarin.Essentials.PermissionStatus status;
            bool shouldShowRationale;

            if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
            { 
                status = await Permission.CheckStatusAsync<BluetoothConnectPermission>();
                shouldShowRationale = Permission.ShouldShowRationale<BluetoothConnectPermission>();
            
                // Disabled returns at once, without a prompt or a fresh request. Android reports a
                // permission never asked for as Denied, so Denied is asked for below.
                if (status == Xamarin.Essentials.PermissionStatus.Disabled)
                {
                    return false;
                }
            
                if (shouldShowRationale ||
                    status == Xamarin.Essentials.PermissionStatus.Unknown ||
                    status == Xamarin.Essentials.PermissionStatus.Denied)
                {
                    // prompt the user
                    if (!await PromptUser())
                    {
                        return false;
                    }
                }

                status = await Permission.RequestAsync<BluetoothConnectPermission>();
                return status == Xamarin.Essentials.PermissionStatus.Granted;
            }
            
            // Same rules as above, applied to the location permission.
            status = await Permission.CheckStatusAsync<Permission.LocationWhenInUse>();
            shouldShowRationale = Permission.ShouldShowRationale<Permission.LocationWhenInUse>();
            
            if (status == Xamarin.Essentials.PermissionStatus.Disabled)
            {
                return false;
            }
            
            if (shouldShowRationale ||
                status == Xamarin.Essentials.PermissionStatus.Unknown ||
                status == Xamarin.Essentials.PermissionStatus.Denied)
            {
                // prompt the user
                if (!await PromptUser())
                {
                    return false;
                }
            }

            status = await Permission.RequestAsync<Permission.LocationWhenInUse>();
            return status == Xamarin.Essentials.PermissionStatus.Granted;
        }
        
        /// <summary>
        /// The returned task stays pending until a button or a cancellation answers, so callers
        /// awaiting it wait on the dialog.
        /// </summary>
        private Task<bool> PromptUser()
        {
            var completionSource = new TaskCompletionSource<bool>();

            var builder = new Android.App.AlertDialog.Builder(_activity);
            builder.SetTitle("Bluetooth Connect");
            builder.SetMessage("We need your permission to connect to your device. Do you want to proceed?");
            // Dismissing the dialog without pressing a button (back, or a tap outside) cancels it,
            // which answers No.
            builder.SetPositiveButton("Yes", (s, e) => { completionSource?.SetResult(true); });
            builder.SetNegativeButton("No", (s, e) => { completionSource?.SetResult(false); });

            // The cancel handler is attached to the dialog that Show returns.
            builder.Show().CancelEvent += (s, e) => { completionSource?.SetResult(false); };

            return completionSource.Task;
        }
    }
}
