/*
 * Drives the Bluetooth connect screen. When the page appears, it subscribes to the Bluetooth
 * service's events, initialises the adapter and drops any existing connection. It then either
 * starts a 30-second discovery or waits for the adapter to turn on. Found and already-paired
 * devices are merged by address into Devices on the main thread. Connecting the selected device
 * stops discovery and pairs it first when needed; the paired handler then waits and connects, and
 * a Connected state publishes navigation to the device page. Leaving or destroying the page
 * detaches the handlers and disposes the discovery timer.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using DalroNia.Events;
using DalroNia.Models.Bluetooth;
using DalroNia.Resources;
using DalroNia.Services;
using DalroNia.ViewModels.Base;
using Xamarin.Forms;
using BluetoothAdapterState = DalroNia.Models.Bluetooth.AdapterState;
namespace DalroNia.ViewModels.Device
{
	public class ConnectPageViewModel : BaseViewModel
	{
		private readonly IBluetoothService _bluetoothService;
		public ObservableCollection<DeviceViewModel> Devices { get; } = new ObservableCollection<DeviceViewModel>();
		public DelegateCommand EnableCommand { get; }
		public DelegateCommand DiscoverCommand { get; }
		public DelegateCommand ConnectCommand { get; }
		private string _adapterState;
		/// <summary>
		/// Discovery length in milliseconds: 30 * 1000 gives 30 seconds, used as both the timer's
		/// first delay and its period.
		/// </summary>
		private const int DiscoveryPeriod = 30 * 1000;
		/// <summary>
		/// Set when initialisation finds the adapter not on, so that a later On adapter state
		/// starts discovery.
		/// </summary>
		private bool _discoverWhenOn = false;
		/// <summary>
		/// Milliseconds to wait after a pairing event before marking the row paired and connecting.
		/// </summary>
		private const int DevicePairedPeriod = 4000;
		private bool _isEnabling;
		private bool _isDiscovering;
		private bool _isPairing;
		private System.Threading.Timer _discoveryTimer;
		private DeviceViewModel _selectedDevice;
		/// <summary>
		/// Derived from the service's adapter state, so the AdapterState setter raises this
		/// property's change notification by hand.
		/// </summary>
		public bool IsEnableVisible
		{
			get
			{
				return (_bluetoothService?.AdapterState == BluetoothAdapterState.Off) ||
					(_bluetoothService.AdapterState == BluetoothAdapterState.TurningOff);
			}
		}
		public string AdapterState
		{
			get { return _adapterState; }
			set
			{
				if (_adapterState == value)
				{
					return;
				}
				_adapterState = value;
				RaisePropertyChanged(nameof(AdapterState));
				RaisePropertyChanged(nameof(IsEnableVisible));
			}
		}
		/// <summary>
		/// Gates EnableCommand, so Enable cannot run again until an adapter state change clears
		/// this flag.
		/// </summary>
		public bool IsEnabling
		{
			get { return _isEnabling; }
			set
			{
				if (_isEnabling == value)
				{
					return;
				}
				_isEnabling = value;
				RaisePropertyChanged(nameof(IsEnabling));
				EnableCommand.RaiseCanExecuteChanged();
			}
		}
		public bool IsNotDiscovering
		{
			get { return !_isDiscovering; }
		}
		public bool IsDiscovering
		{
			get { return _isDiscovering; }
			set
			{
				if (_isDiscovering == value)
				{
					return;
				}
				_isDiscovering = value;
				RaisePropertyChanged(nameof(IsDiscovering));
				RaisePropertyChanged(nameof(IsNotDiscovering));
				DiscoverCommand.RaiseCanExecuteChanged();
			}
		}
		public bool IsPairing
		{
			get { return _isPairing; }
			set
			{
				if (_isPairing == value)
				{
					return;
				}
				_isPairing = value;
				RaisePropertyChanged(nameof(IsPairing));
				RaisePropertyChanged(nameof(IsConnecting));
				ConnectCommand.RaiseCanExecuteChanged();
			}
		}
		public DeviceViewModel SelectedDevice
		{
			get { return _selectedDevice; }
			set
			{
				if (_selectedDevice == value)
				{
					return;
				}
				_selectedDevice = value;
				RaisePropertyChanged(nameof(SelectedDevice));
				ConnectCommand.RaiseCanExecuteChanged();
			}
		}
		/// <summary>
		/// Counts connecting, connected and mid-pairing as busy; because it is computed, the
		/// device-state and adapter-state handlers and the IsPairing setter raise its notification.
		/// </summary>
		public bool IsConnecting
		{
			get { return _bluetoothService.DeviceState == DeviceState.Connecting || _bluetoothService.DeviceState == DeviceState.Connected || IsPairing; }
		}
		public ConnectPageViewModel(INavigationService navigationService, IBluetoothService bluetoothService, IEventAggregator eventAggregator, IDeviceBannerService deviceBannerService, IOrientationService orientationService)
			: base(navigationService, deviceBannerService, eventAggregator, orientationService)
		{
			_bluetoothService = bluetoothService;
			EnableCommand = new DelegateCommand(() => { Enable(); }, () => !_isEnabling);
			// Connect is allowed only when no pairing is under way and the service is neither
			// connecting nor connected; since these inputs change outside this class, the state
			// handlers re-raise CanExecuteChanged.
			ConnectCommand = new DelegateCommand(async () => { await Connect(); }, () => !IsPairing && _bluetoothService != null && _bluetoothService.DeviceState != DeviceState.Connecting && _bluetoothService.DeviceState != DeviceState.Connected);
			DiscoverCommand = new DelegateCommand(async () => { await DiscoverDevices(); }, () => !IsDiscovering);
			Title = AppResources.ConnectPageTitle;
			BackToMenu = true;
		}
		public override void OnNavigatingTo()
		{
			base.OnNavigatingTo();
			// Runs initialisation off the UI thread; the bound-property updates inside it are
			// posted back with BeginInvokeOnMainThread.
			Task.Run(async () => { await InitialiseBluetooth(); });
		}
		public override void OnNavigatingFrom()
		{
			base.OnNavigatingFrom();
			// The handlers are attached again on every appearance, so they are detached here;
			// nulling the timer makes the next discovery create a fresh one.
			CleanupBluetooth();
			_discoveryTimer?.Dispose();
			_discoveryTimer = null;
		}
		public override void Destroy()
		{
			base.Destroy();
			CleanupBluetooth();
			_discoveryTimer?.Dispose();
			_discoveryTimer = null;
		}
		private async Task InitialiseBluetooth()
		{
			if (_bluetoothService == null)
			{
				return;
			}
			// Handlers are attached before the early returns below, so they stay attached until
			// CleanupBluetooth even when enabling is under way or initialisation fails.
			_bluetoothService.DeviceFound += _bluetoothService_DeviceFound;
			_bluetoothService.AdapterStateChanged += _bluetoothService_AdapterStateChanged;
			_bluetoothService.DevicePaired += _bluetoothService_DevicePaired;
			_bluetoothService.DeviceUnPaired += _bluetoothService_DeviceUnPaired;
			_bluetoothService.DeviceStateChanged += _bluetoothService_DeviceStateChanged;
			_bluetoothService.BluetoothDenied += _bluetoothService_BluetoothDenied;
			// If enabling is already in progress, the pending adapter-state event carries on from
			// here.
			if (IsEnabling)
			{
				return;
			}
			if (!_bluetoothService.Initialise())
			{
				return;
			}
			// Any connection is dropped first, because DiscoverDevices returns early while the
			// service reports Connected or Connecting.
			await _bluetoothService.Disconnect();
			Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
			{
				AdapterState = _bluetoothService.AdapterState?.ToString();
				if (_bluetoothService.AdapterState == BluetoothAdapterState.On)
				{
					await DiscoverDevices();
				}
				else
				{
					// The adapter is not on, so the page shows the enabling state and leaves
					// discovery to the AdapterStateChanged handler through _discoverWhenOn.
					IsEnabling = true;
					_discoverWhenOn = true;
				}
			});
		}
		private void _bluetoothService_BluetoothDenied(object sender, EventArgs e)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
			{
				// The leading slash makes this an absolute Prism navigation, which replaces the
				// stack with the menu page.
				await NavigationService.NavigateAsync("/MenuPage");
			});
		}
		private async Task DiscoverDevices()
		{
			if (_bluetoothService.DeviceState == DeviceState.Connected || _bluetoothService.DeviceState == DeviceState.Connecting)
			{
				return;
			}
			var canConnect = await _bluetoothService.CheckConnectPermission();
			if (!canConnect)
			{
				return;
			}
			// Clearing the selection also re-evaluates ConnectCommand through SelectedDevice's
			// setter.
			IsDiscovering = true;
			SelectedDevice = null;
			// The timer is reused across rounds, and Change restarts the countdown: a second
			// discovery started 10 s into a round moves the stop to 30 s after that second start.
			if (_discoveryTimer == null)
			{
				_discoveryTimer = new Timer(StopDiscovery, null, DiscoveryPeriod, DiscoveryPeriod);
			}
			else
			{
				_discoveryTimer.Change(DiscoveryPeriod, DiscoveryPeriod);
			}
			_bluetoothService.StartDiscovery();
			// Paired devices are listed alongside discovered ones; AddDevice merges by address, so
			// a device that is both found and paired shows as one row.
			LoadPairedDevices();
		}
		/// <summary>
		/// Runs on a timer thread when the period elapses, or directly from Connect with a null
		/// state.
		/// </summary>
		private void StopDiscovery(object state)
		{
			// Passing -1 (Timeout.Infinite) for both values pauses the timer, so it does not fire
			// again until the next discovery restarts it.
			_discoveryTimer?.Change(-1, -1);
			_bluetoothService.StopDiscovery();
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				IsDiscovering = false;
			});
		}
		private void Enable()
		{
			IsEnabling = true;
			_bluetoothService.Enable();
		}
		private void _bluetoothService_DeviceFound(object sender, BluetoothDevice e)
		{
			AddDevice(e);
		}
		private void _bluetoothService_DeviceStateChanged(object sender, DeviceState e)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				ConnectCommand.RaiseCanExecuteChanged();
				RaisePropertyChanged(nameof(IsConnecting));
				if (e == DeviceState.Connected)
				{
					_eventAggregator.GetEvent<MasterNavigateEvent>().Publish("NavigationPage/DevicePage");
				}
			});
		}
		private void _bluetoothService_AdapterStateChanged(object sender, AdapterState e)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
			{
				AdapterState = e.ToString();
				// Any adapter change ends the enabling state, which re-enables EnableCommand.
				IsEnabling = false;
				ConnectCommand.RaiseCanExecuteChanged();
				RaisePropertyChanged(nameof(IsConnecting));
				// The flag stays set once raised, so each later switch to On also starts
				// discovery.
				if (_discoverWhenOn && e == BluetoothAdapterState.On)
				{
					await DiscoverDevices();
				}
			});
		}
		private void _bluetoothService_DevicePaired(object sender, BluetoothDevice e)
		{
			// Only a pairing that this page started goes on to connect; pairing events at other
			// times change nothing here.
			if (IsPairing)
			{
				// The address is captured now because the handler returns before the delayed work
				// runs.
				var address = e.Address;
				Task.Run(async () =>
				{
					// The 4000 ms wait runs on a pool thread; the row update is posted to the main
					// thread, and Connect is awaited without waiting for that post to run.
					await Task.Delay(DevicePairedPeriod);
					Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
					{
						var selectedDevice = Devices.FirstOrDefault(d => d.Address == address);
						if (selectedDevice != null)
						{
							selectedDevice.Paired = true;
						}
						IsPairing = false;
					});
					// Connects using the address of the device that was paired.
					await _bluetoothService.Connect(address);
				});
			}
		}
		private void _bluetoothService_DeviceUnPaired(object sender, BluetoothDevice e)
		{
			// Clears the row's paired flag and ends any pairing in progress, which re-enables
			// ConnectCommand through the IsPairing setter.
			var device = Devices.FirstOrDefault(d => d.Address == e.Address);
			if (device != null)
			{
				device.Paired = false;
			}
			IsPairing = false;
		}
		private void LoadPairedDevices()
		{
			var devices = _bluetoothService.GetPairedDevices();
			foreach (var device in devices)
			{
				AddDevice(device);
			}
		}
		/// <summary>
		/// Merges by address: an existing row has only Paired and Rssi refreshed and keeps its name
		/// and type, while an unknown address appends a new row. The work is posted to the main
		/// thread because Devices is bound and callers include service events and the pool-thread
		/// initialisation.
		/// </summary>
		private void AddDevice(BluetoothDevice device)
		{
			if (device == null)
			{
				return;
			}
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				var itemDevice = Devices.FirstOrDefault(d => d.Address == device.Address);
				if (itemDevice != null)
				{
					itemDevice.Paired = device.Paired;
					itemDevice.Rssi = device.Rssi;
					return;
				}
				Devices.Add(new DeviceViewModel
				{
					Address = device.Address,
					Name = device.Name,
					Paired = device.Paired,
					Rssi = device.Rssi,
					Type = device.Type
				});
			});
		}
		/// <summary>
		/// Stops discovery first. An unpaired device is paired rather than connected, and the
		/// connection then comes from the DevicePaired handler; if Pair returns false, IsPairing is
		/// cleared at once so the command works again.
		/// </summary>
		private async Task Connect()
		{
			if (_selectedDevice == null)
			{
				return;
			}
			StopDiscovery(null);
			if (!_selectedDevice.Paired)
			{
				IsPairing = true;
				if (!_bluetoothService.Pair(_selectedDevice.Address))
				{
					IsPairing = false;
				}
			}
			else
			{
				await _bluetoothService.Connect(_selectedDevice.Address);
			}
		}
		/// <summary>
		/// Detaches the six handlers attached in InitialiseBluetooth and disposes the timer;
		/// OnNavigatingFrom and Destroy also set the field to null afterwards.
		/// </summary>
		private void CleanupBluetooth()
		{
			_bluetoothService.DeviceFound -= _bluetoothService_DeviceFound;
			_bluetoothService.AdapterStateChanged -= _bluetoothService_AdapterStateChanged;
			_bluetoothService.DevicePaired -= _bluetoothService_DevicePaired;
			_bluetoothService.DeviceUnPaired -= _bluetoothService_DeviceUnPaired;
			_bluetoothService.DeviceStateChanged -= _bluetoothService_DeviceStateChanged;
			_bluetoothService.BluetoothDenied -= _bluetoothService_BluetoothDenied;
			if (_discoveryTimer != null)
			{
				_discoveryTimer.Dispose();
			}
		}
	}
}
