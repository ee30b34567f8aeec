// Stand-in for Mono.Android (Android.Bluetooth): the adapter, remote devices, bonding and RFCOMM sockets, over the phone's simulated Bluetooth radio.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Android.Bluetooth
{
    public enum State
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3,
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13,
    }

    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12,
    }

    public enum BluetoothDeviceType
    {
        Unknown = 0,
        Classic = 1,
        Le = 2,
        Dual = 3,
    }

    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager()
        {
        }

        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        internal static readonly BluetoothStack Radio = new BluetoothStack();

        private BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public State State => Radio.State;

        public bool IsEnabled => Radio.State == State.On;

        public bool IsDiscovering => Radio.IsDiscovering;

        /// <summary>Empty unless the adapter is on, as on Android.</summary>
        public ICollection<BluetoothDevice> BondedDevices => Radio.BondedDevices();

        /// <summary>Starts the inquiry: ActionFound for each device in range, about a second apart, then discovery ends. False if the adapter is not on.</summary>
        public bool StartDiscovery() => Radio.StartDiscovery();

        public bool CancelDiscovery() => Radio.CancelDiscovery();

        /// <summary>A device object for any valid address ("00:11:22:AA:BB:CC", upper case), known or not.</summary>
        public BluetoothDevice GetRemoteDevice(string address) => new BluetoothDevice(Radio.Lookup(address));
    }

    public sealed class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ActionPairingRequest = "android.bluetooth.device.action.PAIRING_REQUEST";
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraRssi = "android.bluetooth.device.extra.RSSI";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
        public const string ExtraPreviousBondState = "android.bluetooth.device.extra.PREVIOUS_BOND_STATE";

        internal BluetoothDevice(BluetoothStack.Remote remote) => Remote = remote;

        internal BluetoothStack.Remote Remote { get; }

        /// <summary>Null for a device the phone has never seen.</summary>
        public string Name => Remote.Name;

        public string Address => Remote.Address;

        public Bond BondState => Remote.Bond;

        /// <summary>
        /// Any device the phone has seen reports Classic in this stub, never Le or Dual, unlike
        /// Android, which reports the type the device actually advertised.
        /// </summary>
        public BluetoothDeviceType Type => Remote.Name == null ? BluetoothDeviceType.Unknown : BluetoothDeviceType.Classic;

        /// <summary>Starts bonding: ActionBondStateChanged Bonding, then Bonded (None if the device is out of range). False if it cannot start.</summary>
        public bool CreateBond() => BluetoothAdapter.Radio.CreateBond(Remote);

        /// <summary>The services the device offers (the serial port profile); null for a device never seen.</summary>
        public ParcelUuid[] GetUuids() => Remote.Name == null ? null : new[] { new ParcelUuid(BluetoothStack.SerialPort) };

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(Remote, uuid);

        public override string ToString() => Address;
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly BluetoothStack.Remote _remote;
        private readonly SocketInput _input = new SocketInput();
        private readonly SocketOutput _output = new SocketOutput();
        private Stream _link;
        private int _closed;

        internal BluetoothSocket(BluetoothStack.Remote remote, Java.Util.UUID uuid)
        {
            _remote = remote;
            Uuid = uuid;
        }

        internal Java.Util.UUID Uuid { get; }

        public Stream InputStream => _input;

        public Stream OutputStream => _output;

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Opens the RFCOMM channel: the device's stream is opened, then ACL_CONNECTED is broadcast. An unbonded device is
        /// paired on the way (Bonding, ACL_CONNECTED, Bonded). Fails with IOException when the adapter is off, the device is
        /// out of range or does not offer the service.
        /// </summary>
        public Task ConnectAsync() => Task.Run(() => BluetoothAdapter.Radio.Connect(this, _remote));

        /// <summary>Closes the channel; the ACL link goes down (ACL_DISCONNECTED). Blocked reads fail with IOException.</summary>
        public void Close()
        {
            if (Interlocked.Exchange(ref _closed, 1) == 1) return;
            var wasConnected = IsConnected;
            IsConnected = false;
            _input.Close();
            _output.Close();
            try { _link?.Dispose(); } catch (Exception) { }
            if (wasConnected) BluetoothAdapter.Radio.LinkClosed(this, _remote);
        }

        internal bool IsClosed => Volatile.Read(ref _closed) == 1;

        internal void Open(Stream link)
        {
            _link = link;
            _output.Attach(link);
            IsConnected = true;
            BluetoothAdapter.Radio.LinkOpened(this);
            var pump = new Thread(() =>
            {
                var buffer = new byte[4096];
                try
                {
                    int n;
                    while ((n = link.Read(buffer, 0, buffer.Length)) > 0) _input.Add(buffer.AsSpan(0, n).ToArray());
                }
                catch (Exception)
                {
                }

                _input.Close();
                // The device went away on its own: the link drops.
                if (!IsClosed && Interlocked.Exchange(ref _closed, 1) == 0)
                {
                    IsConnected = false;
                    _output.Close();
                    BluetoothAdapter.Radio.LinkClosed(this, _remote);
                }
            }) { IsBackground = true, Name = "rfcomm " + _remote.Address };
            pump.Start();
        }

        private sealed class SocketInput : Stream
        {
            private readonly BlockingCollection<byte[]> _chunks = new BlockingCollection<byte[]>();
            private byte[] _current;
            private int _position;

            public void Add(byte[] chunk)
            {
                try { _chunks.Add(chunk); } catch (InvalidOperationException) { }
            }

            public new void Close() => _chunks.CompleteAdding();

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (count == 0) return 0;
                while (_current == null || _position >= _current.Length)
                {
                    if (!_chunks.TryTake(out _current, Timeout.Infinite)) throw new IOException("bt socket closed, read return: -1");
                    _position = 0;
                }

                var n = Math.Min(count, _current.Length - _position);
                Buffer.BlockCopy(_current, _position, buffer, offset, n);
                _position += n;
                return n;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }

        private sealed class SocketOutput : Stream
        {
            private Stream _link;
            private bool _closed;

            public void Attach(Stream link) => _link = link;

            public new void Close() => _closed = true;

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (_closed || _link == null) throw new IOException("Broken pipe");
                _link.Write(buffer, offset, count);
                _link.Flush();
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }

    /// <summary>The phone's Bluetooth radio and the devices around it.</summary>
    internal sealed class BluetoothStack
    {
        internal static readonly Java.Util.UUID SerialPort = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");
        private const string ExtraPreviousState = "android.bluetooth.adapter.extra.PREVIOUS_STATE";
        private const string ConnectFailed = "read failed, socket might closed or timeout, read ret: -1";
        private static readonly Regex AddressPattern = new Regex("^[0-9A-F]{2}(:[0-9A-F]{2}){5}$");

        private readonly object _gate = new object();
        private readonly Dictionary<string, Remote> _remotes = new Dictionary<string, Remote>();
        private readonly List<BluetoothSocket> _sockets = new List<BluetoothSocket>();
        private int _discovery;

        internal sealed class Remote
        {
            public string Address;
            public string Name;
            public volatile Bond Bond = Bond.None;
            public Func<Stream> Connect;
            public short Rssi;
            public int Links;
        }

        public State State { get; private set; } = State.Off;

        public bool IsDiscovering { get; private set; }

        public void AddDevice(string name, string address, bool bonded, Func<Stream> connect, short rssi)
        {
            var remote = Lookup(address?.ToUpperInvariant());
            remote.Name = name;
            remote.Connect = connect;
            remote.Rssi = rssi;
            remote.Bond = bonded ? Bond.Bonded : Bond.None;
        }

        public Remote Lookup(string address)
        {
            if (address == null || !AddressPattern.IsMatch(address)) throw new ArgumentException($"{address} is not a valid Bluetooth address");
            lock (_gate)
            {
                if (!_remotes.TryGetValue(address, out var remote)) _remotes[address] = remote = new Remote { Address = address };
                return remote;
            }
        }

        public ICollection<BluetoothDevice> BondedDevices()
        {
            lock (_gate)
            {
                if (State != State.On) return new List<BluetoothDevice>();
                return _remotes.Values.Where(r => r.Bond == Bond.Bonded).Select(r => new BluetoothDevice(r)).ToList();
            }
        }

        private static void Send(Intent intent) => Broadcasts.Send(intent);

        private static Intent DeviceIntent(string action, Remote remote) => new Intent(action).PutExtra(BluetoothDevice.ExtraDevice, new BluetoothDevice(remote));

        #region Power

        /// <summary>Sets the radio; with announce, goes through the intermediate state with STATE_CHANGED broadcasts.</summary>
        public void SetPower(bool on, bool announce)
        {
            if (!announce)
            {
                lock (_gate) State = on ? State.On : State.Off;
                return;
            }

            _ = on ? TurnOn() : TurnOff();
        }

        private void ChangeState(State next)
        {
            State previous;
            lock (_gate)
            {
                previous = State;
                State = next;
            }

            Send(new Intent(BluetoothAdapter.ActionStateChanged).PutExtra(BluetoothAdapter.ExtraState, (int)next).PutExtra(ExtraPreviousState, (int)previous));
        }

        private async Task TurnOn()
        {
            lock (_gate)
            {
                if (State != State.Off) return;
            }

            ChangeState(State.TurningOn);
            await Task.Delay(500);
            ChangeState(State.On);
        }

        private async Task TurnOff()
        {
            lock (_gate)
            {
                if (State != State.On) return;
            }

            CancelDiscovery();
            ChangeState(State.TurningOff);
            BluetoothSocket[] open;
            lock (_gate) open = _sockets.ToArray();
            foreach (var socket in open) socket.Close();
            await Task.Delay(500);
            ChangeState(State.Off);
        }

        /// <summary>The system's "turn on Bluetooth" request: Allow turns the radio on and answers Ok, Deny answers Canceled.</summary>
        public async void RequestEnable(Activity caller, int requestCode)
        {
            if (State == State.On)
            {
                caller.DeliverResult(requestCode, Result.Ok, null);
                return;
            }

            var answer = await PhoneSystem.Ask(string.Empty, $"{AppManifest.Label} wants to turn on Bluetooth", "Deny", "Allow");
            if (answer != "Allow")
            {
                caller.DeliverResult(requestCode, Result.Canceled, null);
                return;
            }

            await TurnOn();
            while (State == State.TurningOn) await Task.Delay(50);
            caller.DeliverResult(requestCode, State == State.On ? Result.Ok : Result.Canceled, null);
        }

        /// <summary>The app's process has ended: its discovery stops and its sockets close, with nobody left to tell.</summary>
        public void ProcessDied()
        {
            Interlocked.Increment(ref _discovery);
            IsDiscovering = false;
            BluetoothSocket[] open;
            lock (_gate) open = _sockets.ToArray();
            foreach (var socket in open) socket.Close();
        }

        #endregion

        #region Discovery and bonding

        public bool StartDiscovery()
        {
            int run;
            Remote[] inRange;
            lock (_gate)
            {
                if (State != State.On) return false;
                // Android broadcasts ACTION_DISCOVERY_STARTED and, at the end,
                // ACTION_DISCOVERY_FINISHED; this stub sends neither, so a receiver waiting for
                // the end of discovery never hears it and must poll IsDiscovering instead.
                run = Interlocked.Increment(ref _discovery);
                IsDiscovering = true;
                inRange = _remotes.Values.Where(r => r.Connect != null).ToArray();
            }

            Task.Run(async () =>
            {
                var started = DateTime.UtcNow;
                foreach (var remote in inRange)
                {
                    await Task.Delay(1000);
                    if (Volatile.Read(ref _discovery) != run) return;
                    // The found intent here carries only the device and RSSI extras, without the
                    // name and class extras Android adds, so a receiver reading the name must take
                    // it from the device.
                    Send(DeviceIntent(BluetoothDevice.ActionFound, remote).PutExtra(BluetoothDevice.ExtraRssi, remote.Rssi));
                }

                // Discovery ends about five seconds after it starts here, unless the devices in
                // range take longer, while an Android inquiry scan usually lasts about twelve
                // seconds.
                var left = TimeSpan.FromSeconds(5) - (DateTime.UtcNow - started);
                if (left > TimeSpan.Zero) await Task.Delay(left);
                lock (_gate)
                {
                    if (_discovery == run) IsDiscovering = false;
                }
            });
            return true;
        }

        public bool CancelDiscovery()
        {
            lock (_gate)
            {
                if (State != State.On) return false;
                Interlocked.Increment(ref _discovery);
                IsDiscovering = false;
                return true;
            }
        }

        private void SetBond(Remote remote, Bond next)
        {
            var previous = remote.Bond;
            remote.Bond = next;
            Send(DeviceIntent(BluetoothDevice.ActionBondStateChanged, remote)
                .PutExtra(BluetoothDevice.ExtraBondState, (int)next)
                .PutExtra(BluetoothDevice.ExtraPreviousBondState, (int)previous));
        }

        public bool CreateBond(Remote remote)
        {
            lock (_gate)
            {
                if (State != State.On || remote.Bond != Bond.None) return false;
                SetBond(remote, Bond.Bonding);
            }

            // Bonding completes here without any ActionPairingRequest broadcast or confirmation
            // from the user, unlike Android, which normally asks the user to confirm or enter a
            // PIN before the bond forms.
            Task.Run(async () =>
            {
                // A device out of range fails after the page timeout.
                await Task.Delay(remote.Connect != null ? 1000 : 5000);
                if (remote.Bond == Bond.Bonding) SetBond(remote, remote.Connect != null && State == State.On ? Bond.Bonded : Bond.None);
            });
            return true;
        }

        #endregion

        #region Connections

        public async Task Connect(BluetoothSocket socket, Remote remote)
        {
            if (socket.IsClosed) throw new IOException("socket closed");
            if (socket.IsConnected) throw new IOException("socket already connected");
            if (State != State.On) throw new IOException(ConnectFailed);
            if (remote.Connect == null || !SerialPort.Equals(socket.Uuid))
            {
                await Task.Delay(2000);
                throw new IOException(ConnectFailed);
            }

            // A secure socket to an unbonded device pairs it first.
            var pairing = false;
            // Pairing an unbonded device on connect is silent in this stub, with no pairing
            // request or user prompt as Android would show, and it always ends Bonded once the
            // link opens.
            lock (_gate)
            {
                if (remote.Bond == Bond.None)
                {
                    SetBond(remote, Bond.Bonding);
                    pairing = true;
                }
            }

            Stream link;
            try
            {
                link = remote.Connect();
            }
            catch (Exception e)
            {
                if (pairing) SetBond(remote, Bond.None);
                throw new IOException(ConnectFailed, e);
            }

            if (Interlocked.Increment(ref remote.Links) == 1) Send(DeviceIntent(BluetoothDevice.ActionAclConnected, remote));
            if (pairing)
            {
                await Task.Delay(1000);
                SetBond(remote, Bond.Bonded);
            }

            while (remote.Bond == Bond.Bonding) await Task.Delay(50);
            if (socket.IsClosed)
            {
                link.Dispose();
                if (Interlocked.Decrement(ref remote.Links) == 0) Send(DeviceIntent(BluetoothDevice.ActionAclDisconnected, remote));
                throw new IOException("socket closed");
            }

            socket.Open(link);
        }

        public void LinkOpened(BluetoothSocket socket)
        {
            lock (_gate) _sockets.Add(socket);
        }

        public void LinkClosed(BluetoothSocket socket, Remote remote)
        {
            lock (_gate) _sockets.Remove(socket);
            if (Interlocked.Decrement(ref remote.Links) == 0) Send(DeviceIntent(BluetoothDevice.ActionAclDisconnected, remote));
        }

        #endregion
    }
}
