/*
 * Turns Android Bluetooth broadcasts into .NET events. OnReceive switches on the intent action and
 * reads the device and state extras. It filters them, then calls protected virtual raisers that
 * build model devices and invoke the matching event. The _isRebondingOnConnect flag links the
 * ACL-connected and bond-state-changed cases: a connection that arrives while bonding is reported
 * as DeviceConnected once bonding finishes, not as DevicePaired. OnDeviceFound reads
 * _bluetoothAdapter's bonded devices, so the field must hold an adapter before any discovery
 * result arrives.
 */
using Android.Bluetooth;
using Android.Content;
using DalroNia.Models.Bluetooth;
using System;
using System.Linq;
using System.Threading;
using BluetoothDevice = Android.Bluetooth.BluetoothDevice;

namespace DalroNia.Droid.Bluetooth
{
    /// <summary>
    /// Actions not listed in OnReceive's switch fall through without effect; subclasses can
    /// override any raiser to change or extend what is reported.
    /// </summary>
    public abstract class BluetoothReceiver : BroadcastReceiver
    {
        #region Events
        
        public event EventHandler<Models.Bluetooth.BluetoothDevice> DeviceFound;
        public event EventHandler<AdapterState> AdapterStateChanged;
        public event EventHandler<Models.Bluetooth.BluetoothDevice> DevicePaired;
        public event EventHandler<Models.Bluetooth.BluetoothDevice> DeviceUnPaired;
        public event EventHandler DeviceConnected;
        public event EventHandler DeviceDisconnected;
        public event EventHandler BluetoothDenied;

        #endregion

        #region Members

        protected BluetoothAdapter _bluetoothAdapter;
        /// <summary>
        /// Set when an ACL connection arrives while the device is still bonding; cleared when that
        /// connection is finally reported, either after the wait below or on the Bonding to Bonded
        /// transition.
        /// </summary>
        private bool _isRebondingOnConnect;

        #endregion

        #region Method(s)

        public override void OnReceive(Context context, Intent intent)
        {
            switch (intent.Action)
            {
                case BluetoothAdapter.ActionStateChanged:
                    // A missing extra yields int.MinValue, which is cast and passed on as an
                    // unnamed State value.
                    var adapterState = (State)intent.GetIntExtra(BluetoothAdapter.ExtraState, int.MinValue);
                    OnAdapterStateChanged(adapterState);
                    break;
                case Constants.BluetoothEnabledResult:
                    // Only a result code equal to "canceled", in any letter case, raises
                    // BluetoothDenied; other results raise nothing.
                    if (intent.GetStringExtra(Constants.ResultCode).ToLower() == "canceled")
                    {
                        OnBluetoothDenied();
                    }
                    break;
                case BluetoothDevice.ActionAclConnected:
                    var connectedDevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    if (connectedDevice.BondState == Bond.Bonding)
                    {
                        _isRebondingOnConnect = true;
                    }
                    // Waits 3 s so the bond state can settle, then checks it again. Example: the
                    // device is Bonding at connect, so the flag is set; it is still Bonding after
                    // 3 s, so the method returns; a later Bonding to Bonded broadcast then raises
                    // DeviceConnected.
                    Thread.Sleep(3000);

                    // A device that was never bonding and is still unbonded returns here with the
                    // flag unchanged.
                    if (connectedDevice.BondState != Bond.Bonded)
                    {
                        return;
                    }

                    _isRebondingOnConnect = false;
                    OnDeviceConnected();
                    break;

                case BluetoothDevice.ActionAclDisconnected:
                    var disconnectedDevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    // Disconnects of devices that are not bonded are ignored.
                    if (disconnectedDevice.BondState != Bond.Bonded)
                    {
                        return;
                    }

                    OnDeviceDisconnected();
                    break;

                // Pairing requests are accepted but trigger nothing.
                case BluetoothDevice.ActionPairingRequest:
                    break;

                case BluetoothDevice.ActionFound:
                    var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    // Only devices whose name starts with "dalronia", any case, are reported;
                    // nameless devices are skipped.
                    if (device != null && device.Name != null && device.Name.StartsWith("dalronia", StringComparison.OrdinalIgnoreCase))
                    {
                        // short.MinValue stands in when the broadcast carries no RSSI.
                        var rssi = intent.GetShortExtra(BluetoothDevice.ExtraRssi, short.MinValue);
                        OnDeviceFound(device, rssi);
                    }
                    break;
                case BluetoothDevice.ActionBondStateChanged:
                    var bondChangedDevice = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    var bondState = (Bond)intent.GetIntExtra(BluetoothDevice.ExtraBondState, int.MinValue);
                    var prevBondState = (Bond)intent.GetIntExtra(BluetoothDevice.ExtraPreviousBondState, int.MinValue);
                    // Only Bonding to Bonded and Bonded to None raise events; other transitions,
                    // such as Bonding to None, are ignored.
                    if (bondState == Bond.Bonded && prevBondState == Bond.Bonding)
                    {
                        if (_isRebondingOnConnect)
                        {
                            _isRebondingOnConnect = false;
                            OnDeviceConnected();
                        }
                        else
                        {
                            OnPaired(bondChangedDevice);
                        }
                    }
                    else if (bondState == Bond.None && prevBondState == Bond.Bonded)
                    {
                        OnUnPaired(bondChangedDevice);
                    }
                    break;
            }
        }

        protected virtual void OnBluetoothDenied()
        {
            BluetoothDenied?.Invoke(this, new EventArgs());
        }

        protected virtual void OnDeviceFound(BluetoothDevice device, short rssi)
        {
            // Paired is worked out by matching this address against the adapter's bonded set at
            // the moment of discovery.
            DeviceFound?.Invoke(this, new Models.Bluetooth.BluetoothDevice()
            {
                Name = device.Name,
                Address = device.Address,
                Type = device.Type.ToString(),
                Rssi = rssi,
                Paired = _bluetoothAdapter.BondedDevices.Any(bd => bd.Address == device.Address),
            });
        }

        protected virtual void OnPaired(BluetoothDevice device)
        {
            DevicePaired?.Invoke(this, new Models.Bluetooth.BluetoothDevice()
            {
                Name = device.Name,
                Address = device.Address,
                Type = device.Type.ToString(),
                Paired = true
            });
        }

        protected virtual void OnUnPaired(BluetoothDevice device)
        {
            DeviceUnPaired?.Invoke(this, new Models.Bluetooth.BluetoothDevice()
            {
                Name = device.Name,
                Address = device.Address,
                Type = device.Type.ToString(),
                Paired = false
            });
        }

        protected virtual void OnAdapterStateChanged(State state)
        {
            // The enums are converted by numeric value, so AdapterState members must carry the
            // same numbers as Android's State.
            AdapterStateChanged?.Invoke(this, (AdapterState)state);
        }

        protected virtual void OnDeviceConnected()
        {
            DeviceConnected?.Invoke(this, new EventArgs());
        }

        protected virtual void OnDeviceDisconnected()
        {
            DeviceDisconnected?.Invoke(this, new EventArgs());
        }

        #endregion
    }
}
